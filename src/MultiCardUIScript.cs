/*
 * Builds and animates a horizontal, overlapping row of card views: a source card plus every card
 * its abilities reference, directly or through other referenced cards. LoadCard destroys the
 * previous views, creates the source card, attaches its UUID lists, and then RecursiveLoadCardRef
 * walks ability cardRef values, using Contains to skip set IDs already in the row. Spacing follows
 * offset, which is negative to overlap the cards while closed and 0 while focused; Update eases
 * the layout spacing toward it and keeps the cards faded unless opened. FocusCard opens the row,
 * and ResetSortOrder, reached through DefocusCard or OnCancelEvent, closes it again and restores
 * scroll and scale.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class MultiCardUIScript : MonoBehaviour
{
    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc;

    //Initializer
    public bool init;
    public bool forceOpen;
    public bool fadeBG = true;
    public bool opened;
    public MODULE module;

    //Prefab References
    public GameObject bgFade;

    //Card reference
    public GameObject cardsParent;
    /// <summary>
    /// Every card view created by CreateCard, in creation order, so index 0 is the source card
    /// after LoadCard.
    /// </summary>
    public List<CardUIScript> cards;
    public GameObject cardUIPrefab;
    public HelpScript helpView;
    public Vector3 scaleGoal = Vector3.one;

    public HorizontalLayoutGroup layoutGroup;
    public float offset;

    //Variables
    public CardUIScript originalCard;
    public uint originalSetId;
    public uint originalId;

    public Canvas canvasObject;
    public GraphicRaycaster raycaster;
    public int sortingOrder;
    public bool faded;

    /// <summary>
    /// Linear scan on cardSetID; it keeps the recursion from adding the same card twice.
    /// </summary>
    public bool Contains(uint id)
    {
        for (int i = 0; i < cards.Count; i++)
        {
            if (cards[i].cardSetID == id)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns false only when the source card cannot be created; u, s and b are the owned, selling
    /// and buying UUID lists given to the source card.
    /// </summary>
    public bool LoadCard(GameControllerScript gcs, MODULE mod, CardInfo ci, int level, List<string> u = null, List<string> s = null, List<string> b = null, bool showQty = true)
    {
        //Flush Cards
        if (cards != null)
        {
            for (int i = cards.Count - 1; i >= 0; i--)
            {
                DestroyImmediate(cards[i].gameObject);
            }
            cards.Clear();
        }
        cards = new List<CardUIScript>();

        gc = gcs;
        module = mod;
        originalSetId = ci.sourceSet.setID;
        originalId = ci.setCardID;

        //Turn it off so that the scroll bar doesnt go crazy when updating
        ScrollRect scrollRect = GetComponent<ScrollRect>();
        // The scroll rect stays disabled until every card has been added.
        scrollRect.enabled = false;

        // 180 is the width of the actual source card
        if (forceOpen)
        {
            offset = 0;
        }
        else if (cards.Count > 1)
        {
            offset = -180f + (20f / (cards.Count - 1));
        }
        else
        {
            offset = -180 + 20f;
        }

        // Layout is disabled while the cards are instantiated and re-enabled after the referenced
        // cards are loaded.
        layoutGroup.enabled = false;
        layoutGroup.spacing = offset;

        bgFade.SetActive(false);
        opened = false;

        // Create the first card
        CardUIScript product = CreateCard(ci, level, u, showQty);
        if (product == null)
        {
            return false;
        }
        originalCard = product;

        //Load other information
        product.UUIDs = u;
        product.sellingUUIDs = s;
        product.buyingUUIDs = b;

        // The shared marker appears only outside EDIT and GAME, for a level 0 shared card of which
        // the player holds no UUIDs.
        if ((module != MODULE.EDIT) && (module != MODULE.GAME) && product.cardInfo.shared && (level == 0))
        {
            if ((product.UUIDs == null) || (product.UUIDs.Count == 0))
            {
                product.cardShared.SetActive(true);
            }
            else
            {
                product.cardShared.SetActive(false);
            }
        }
        else
        {
            product.cardShared.SetActive(false);
        }
        // Referenced cards are created with showQty false whatever was passed for the source card.
        RecursiveLoadCardRef(product.cardInfo, level, false);

        // Turn it back on
        layoutGroup.enabled = true;
        if ((module == MODULE.DECKBUILDER) || (module == MODULE.COLLECTION))
        {
            // Deck builder and collection centre the row at 0.5; other modules start at the left
            // edge.
            scrollRect.horizontalNormalizedPosition = 0.5f;
        }
        else
        {
            scrollRect.horizontalNormalizedPosition = 0f;
        }
        scrollRect.enabled = true;

        // The help view is rebuilt on every load and is left open only when forceOpen is set.
        helpView.Reset();
        helpView.Init();

        if (forceOpen)
        {
            helpView.Show();
        }
        else
        {
            helpView.Hide();
        }

        faded = false;
        int uCount = 0;
        if (u != null)
        {
            uCount = u.Count;
        }
        // In the deck builder a card without owned copies is faded unless it is shared; in the
        // collection any card without owned copies is faded.
        if ((module == MODULE.DECKBUILDER) && (uCount == 0) && (!cards[0].cardInfo.shared))
        {
            faded = true;
        }
        else if ((module == MODULE.COLLECTION) && (uCount == 0))
        {
            faded = true;
        }
        
        //fade the cards
        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].cardFade.SetActive(faded);
        }

        return true;
    }

    /// <summary>
    /// Depth-first walk. Each new card is added to cards inside CreateCard before its own
    /// references are followed, so a reference cycle stops at the Contains check.
    /// </summary>
    public void RecursiveLoadCardRef(CardInfo cardInfo, int level, bool showQty)
    {
        if (cardInfo == null)
        {
            return;
        }

        for (int i = 0; i < cardInfo.abilities.Count; i++)
        {
            ABILITYLIST ab = cardInfo.abilities[i];
            if ((ab.cardRef != 0) && !Contains(ab.cardRef))
            {
                //Create referenced card
                CardInfo card = gc.LoadCardID(ab.cardRef);
                // CreateCard returns null for an unknown ID; such a reference is skipped.
                CardUIScript product = CreateCard(card, level, null, showQty);
                if (product == null)
                {
                    continue;
                }

                product.cardShared.SetActive(false);
                RecursiveLoadCardRef(product.cardInfo, level, showQty);
            }
        }
    }

    /// <summary>
    /// Returns null for a null card, a setCardID of 0 or an ID absent from gc.cardDefinitions, and
    /// creates no object in those cases.
    /// </summary>
    public CardUIScript CreateCard(CardInfo ci, int level, List<string> u, bool showQty)
    {
        if (ci == null)
        {
            return null;
        }

        if (ci.setCardID == 0)
        {
            return null;
        }

        if (!gc.cardDefinitions.ContainsKey(ci.setCardID))
        {
            return null;
        }

        // Create the card as the child of cardsPanel
        GameObject obj = Instantiate(cardUIPrefab, cardsParent.transform);
        // Every new card is moved to sibling index 1, so each later card sits before the earlier
        // ones, after child 0.
        obj.transform.SetSiblingIndex(1);
        CardUIScript product = obj.GetComponent<CardUIScript>();
        product.LoadCardInfo(gc, ci, level, u, null, null);
        product.module = module;
        product.originalId = originalId;
        product.showQty = showQty;
        // Links the card's FixScrollRect to this panel's ScrollRect and to the card view.
        FixScrollRect fsr = obj.GetComponent<FixScrollRect>();
        fsr.parentScrollRect = gameObject.GetComponent<ScrollRect>();
        fsr.parentCardUIItem = product;

        // Set the desired scale
        product.scaleGoal = Vector3.one;
        product.transform.localScale = Vector3.one;

        cards.Add(product);
        return product;
    }

    public void Update()
    {
        // lerp panel spacing
        layoutGroup.spacing = Mathf.Lerp(layoutGroup.spacing, offset, Time.deltaTime * 10f);
        // While the spacing is still moving, the scroll position follows the panel's screen x,
        // e.g. a panel at half the screen width gives 0.5 - 0.33 = 0.17, clamped to 0..1.
        if (Mathf.Abs(layoutGroup.spacing - offset) > 0.01f)
        {
            // lerp panel position
            gameObject.GetComponent<ScrollRect>().horizontalNormalizedPosition = Mathf.Clamp01((gc.game.gameCamera.WorldToScreenPoint(transform.position).x / Screen.width) - 0.33f);
        }
        else
        {
            // Once the spacing has settled and the background fade is off, deck builder and
            // collection rows are recentred.
            if (!bgFade.activeSelf && fadeBG)
            {
                if ((module == MODULE.DECKBUILDER) || (module == MODULE.COLLECTION))
                {
                    gameObject.GetComponent<ScrollRect>().horizontalNormalizedPosition = 0.5f;
                }
            }
        }

        if ((module == MODULE.DECKBUILDER) || (module == MODULE.COLLECTION))
        {
            // Scale eases toward scaleGoal, which FocusCard and ResetSortOrder set.
            transform.localScale = Vector3.Lerp(transform.localScale, scaleGoal, Time.deltaTime * 10f);
        }

        // An opened row is never faded, whatever faded says.
        bool showFade = faded;
        if (opened)
        {
            showFade = false;
        }

        //fade the cards
        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].cardFade.SetActive(showFade);
        }
    }

    /// <summary>
    /// Setting offset to 0 lets Update spread the cards side by side.
    /// </summary>
    public void FocusCard()
    {
        //remove offset when hover on card
        offset = 0;
        // The override Canvas is added once, outside the ACTION module, and sorts on layer "3DMG"
        // at sortingOrder + 8; the GraphicRaycaster lets that canvas take clicks.
        if ((canvasObject == null) && (module != MODULE.ACTION))
        {
            canvasObject = gameObject.AddComponent<Canvas>();
            canvasObject.overrideSorting = true;
            canvasObject.sortingLayerName = "3DMG";
            canvasObject.sortingOrder = sortingOrder + 8;
            raycaster = gameObject.AddComponent<GraphicRaycaster>();
        }

        if ((module == MODULE.DECKBUILDER) || (module == MODULE.COLLECTION))
        {
            if (fadeBG)
            {
                bgFade.SetActive(true);
            }
            opened = true;
            scaleGoal = Vector3.one;
        }

        if (module == MODULE.COLLECTION)
        {
            // Focusing a card in the collection clears the collection's current pack selection.
            gc.collectionScreen.GetComponent<CollectionScript>().currentPackSelection = null;
        }

        helpView.Show();
    }

    public void DefocusCard()
    {
        ResetSortOrder();
    }

    public void ResetSortOrder()
    {
        if (forceOpen)
        {
            offset = 0;
        }
        else if (cards.Count > 1)
        {
            // Example: three cards give -180 + 20 / 2 = -170 of spacing; a single card takes the
            // next branch, -180 + 20 = -160.
            offset = -180f + (20f / (cards.Count - 1));
        }
        else
        {
            offset = -180 + 20f;
        }
        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].DefocusCard();
        }

        helpView.Hide();
        helpView.DefocusCard();
        if (canvasObject != null)
        {
            // GraphicRaycaster requires a Canvas, so the raycaster is removed before the canvas.
            Destroy(raycaster);
            raycaster = null;
            Destroy(canvasObject);
            canvasObject = null;
        }

        // Inactive children are included, so every nested scroll is reset.
        NestedScrollRectScript[] nrects = GetComponentsInChildren<NestedScrollRectScript>(true);
        for (int i = 0; i < nrects.Length; i++)
        {
            if (nrects[i] != null)
            {
                nrects[i].ResetScroll();
            }
        }

        ScrollRect scrollRect = GetComponent<ScrollRect>();

        if ((module == MODULE.DECKBUILDER) || (module == MODULE.COLLECTION))
        {
            scrollRect.horizontalNormalizedPosition = 0.5f;
        }
        else
        {
            scrollRect.horizontalNormalizedPosition = 0f;
        }

        bgFade.SetActive(false);
        opened = false;

        if (module == MODULE.COLLECTION)
        {
            CollectionScript scrn = gc.collectionScreen.GetComponent<CollectionScript>();
            // Closed rows return to the scale chosen on the screen's slider.
            scaleGoal = Vector3.one * scrn.scaleSlider.value;
        }
        else if (module == MODULE.DECKBUILDER)
        {
            DeckBuilderScript scrn = gc.deckBuilderScreen.GetComponent<DeckBuilderScript>();
            scaleGoal = Vector3.one * scrn.scaleSlider.value;
        }
    }

    public void OnCancelEvent()
    {
        // Clears the screen's current selection before closing the row.
        if (module == MODULE.COLLECTION)
        {
            CollectionScript scrn = gc.collectionScreen.GetComponent<CollectionScript>();
            scrn.currentCardSelection = null;
        }
        else if (module == MODULE.DECKBUILDER)
        {
            DeckBuilderScript scrn = gc.deckBuilderScreen.GetComponent<DeckBuilderScript>();
            scrn.currentSelection = null;
        }
        DefocusCard();
    }
}

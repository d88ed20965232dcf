/*
 * Builds one row of the deck builder's card list. Each frame the row shows a card's count, name
 * and cost, and tints its buttons by comparing the count with the number of UUIDs and the deck
 * limits. Clicks on the count or name buttons are routed to IncreaseCount or DecreaseCount, but a
 * click only focuses the row if the row is not hovered yet. Focus makes the row dbs.currentItem,
 * opens the card popup and adds an override-sorting Canvas so the row draws above its neighbours.
 * Defocus removes that Canvas and, once the count has dropped below one, removes the row from
 * dbs.deckList and destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using TMPro;

public class DeckCardItemScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc;
    public DeckBuilderScript dbs;
    public Button cardCounterButton;
    public Text cardCounterText;
    public Button cardNameButton;
    public Text cardNameText;
    public TextMeshProUGUI cardCostText;
    public bool dragging = false;
    public bool hovering = false;
    public uint cardID;
    public List<string> UUIDs;
    public int level;
    public bool isReaper;
    public uint cardCount;
    public uint maxDeck;
    public string cardName;
    public string cardCost;
    public int convertedCost;
    public List<RESSOURCELIST> fullCost;
    public Color creationColor;
    public Color targetColor;
    public void Init()
    {
        dragging = false;
        hovering = false;
        ignoreFirstClick = false;
        CardInfo cardInfo = gc.LoadCardID(cardID);
        // The row is marked black when there are no UUIDs for a non-shared card, no UUIDs for a
        // shared card counted more than once, or more copies counted than UUIDs listed. For
        // example, 2 UUIDs with cardCount 3 gives black, and 3 UUIDs with cardCount 2 gives blue.
        if ((UUIDs.Count == 0 && !cardInfo.shared) || (UUIDs.Count == 0 && cardInfo.shared && cardCount > 1) || (UUIDs.Count > 0 && cardCount > UUIDs.Count))
        {
            creationColor = Color.black;
            if (isReaper)
            {
                targetColor = new Color(1.0f, 0.3f, 0.3f);
            }
            else
            {
                targetColor = new Color(1.0f, 0.5f, 0.5f);
            }
        }
        else
        {
            creationColor = Color.blue;
            if (isReaper)
            {
                targetColor = Color.yellow;
            }
            else
            {
                targetColor = Color.gray;
            }
        }
        // Only the starting colour is applied here; Update fades it toward targetColor.
        ColorBlock colorBlock = cardNameButton.colors;
        colorBlock.normalColor = creationColor;
        cardNameButton.colors = colorBlock;
    }
    // Update is called once per frame
    public Canvas canvasObject;
    public GraphicRaycaster raycaster;
    public void Update()
    {
        cardCounterText.text = cardCount.ToString();
        cardNameText.text = cardName;

        if (cardCostText.text != cardCost)
        {
            cardCostText.text = cardCost;
        }

        CardInfo cardInfo = gc.LoadCardID(cardID);
        // This repeats the Init test every frame so the colours follow count changes, but unlike
        // Init it uses the same red target for reaper and non-reaper cards.
        if ((UUIDs.Count == 0 && !cardInfo.shared) || (UUIDs.Count == 0 && cardInfo.shared && cardCount > 1) || (UUIDs.Count > 0 && cardCount > UUIDs.Count))
        {
            creationColor = Color.black;
            targetColor = new Color(1.0f, 0.5f, 0.5f);
        }
        else
        {
            creationColor = Color.blue;
            if (isReaper)
            {
                targetColor = Color.yellow;
            }
            else
            {
                targetColor = new Color(0.8f, 0.8f, 0.8f);
            }
        }

        ColorBlock colorBlock = cardCounterButton.colors;
        // At zero the count button keeps its highlighted colour as its normal colour, which marks
        // the row as empty.
        if (cardCount == 0)
        {
            colorBlock.normalColor = colorBlock.highlightedColor;
        }
        else
        {
            colorBlock.normalColor = Color.white;
        }
        cardCounterButton.colors = colorBlock;

        colorBlock = cardNameButton.colors;

        // The fade moves part of the way each frame. At 60 fps, t is about 0.17, so each frame
        // closes roughly a sixth of the gap left between the current colour and targetColor.
        colorBlock.normalColor = Color.Lerp(colorBlock.normalColor, targetColor, Time.deltaTime * 10);
        colorBlock.highlightedColor = new Color(0.45f, 0.68f, 1.0f, 1.0f);
        // The hover highlight turns red when the UUID or shared-card test is met, or once
        // cardCount has reached the maxDeck field.
        if ((UUIDs.Count == 0 && !cardInfo.shared) || (UUIDs.Count == 0 && cardInfo.shared && cardCount >= 1) || (UUIDs.Count <= cardCount && UUIDs.Count > 0) || cardCount >= maxDeck)
        {
            colorBlock.highlightedColor = new Color(1.0f, 0.5f, 0.5f);
        }
        cardNameButton.colors = colorBlock;

        // When another row or card has taken focus, a row that still thinks it is hovered lets go
        // here.
        if (dbs.currentItem != this)
        {
            if (hovering)
            {
                Defocus();
            }
        }
    }
    /// <summary>
    /// Resetting normalColor to creationColor restarts the fade that Update performs.
    /// </summary>
    public void Changed()
    {
        ColorBlock colorBlock = cardNameButton.colors;
        colorBlock.normalColor = creationColor;
        cardNameButton.colors = colorBlock;
    }
    public bool ignoreFirstClick = false;
    public void DecreaseCount()
    {
        // The click that arrives together with pointer entry is consumed here, so entering the row
        // never changes the count.
        if(ignoreFirstClick)
        {
            ignoreFirstClick = false;
            return;
        }
        if (!hovering)
        {
            Focus();
            return;
        }
        if (dragging == true)
        {
            return;
        }
        // The guard keeps the unsigned count from wrapping past zero.
        if (cardCount > 0)
        {
            cardCount--;
        }
    }
    public void IncreaseCount()
    {
        if (ignoreFirstClick)
        {
            ignoreFirstClick = false;
            return;
        }
        if (!hovering)
        {
            Focus();
            return;
        }
        if (dragging == true)
        {
            return;
        }
        CardInfo cardInfo = gc.LoadCardID(cardID);
        // The count is clamped to cardInfo.maxDeckCards; with a limit of 3, a count of 3 becomes 4
        // and is set back to 3.
        cardCount++;
        if (cardCount > cardInfo.maxDeckCards)
        {
            cardCount = cardInfo.maxDeckCards;
        }
    }
    public void Focus()
    {
        hovering = true;
        // Only one card or row may be focused, so any previous selection and the previous row are
        // defocused before this row is registered.
        if (dbs.currentSelection != null)
        {
            dbs.currentSelection.DefocusCard();
        }
        if (dbs.currentItem != this && dbs.currentItem != null)
        {
            dbs.currentItem.Defocus();
        }
        dbs.currentSelection = null;
        dbs.currentItem = this;
        dbs.PopUpCardDeck(cardID, level, UUIDs);

        // The Canvas and raycaster are added once per focus and removed again in Defocus.
        if (canvasObject == null)
        {
            canvasObject = this.gameObject.AddComponent<Canvas>();

            canvasObject.overrideSorting = true;
            canvasObject.sortingLayerName = "3DMG";
            canvasObject.sortingOrder = 9;
            raycaster = this.gameObject.AddComponent<GraphicRaycaster>();
        }
    }

    public void Defocus()
    {
        hovering = false;
        if(canvasObject != null)
        {
            UnityEngine.Object.Destroy(raycaster);
            raycaster = null;
            UnityEngine.Object.Destroy(canvasObject);
            canvasObject = null;
            // The coroutine needs the row's object to still be active.
            StartCoroutine(MaskBugCoroutine());
        } 
        // This runs whether or not a Canvas was present, so a row left at zero is removed on any
        // defocus.
        ExitDeckItem();
    }
    public IEnumerator MaskBugCoroutine() // The fix for the 1 frame missing glyph bug follows:
    {
        // Every child of the cost text is expected to carry a TMP_SubMeshUI. Masking is switched
        // off on each one for a single frame and then switched back on.
        for (int i = 0; i < cardCostText.transform.childCount; i++)
        {
            cardCostText.transform.GetChild(i).gameObject.GetComponent<TMP_SubMeshUI>().maskable = false;
        }

        yield return null;

        for (int i = 0; i < cardCostText.transform.childCount; i++)
        {
            cardCostText.transform.GetChild(i).gameObject.GetComponent<TMP_SubMeshUI>().maskable = true;
        }
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (dbs.currentItem != this)
        {
            Focus();
            // This flag makes the next count click only finish the focus. WaitForClick clears it
            // after 0.40 s if this row is still current, so later clicks change the count.
            ignoreFirstClick = true;
            StartCoroutine(WaitForClick());
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ignoreFirstClick = false;
        dragging = false;
        dbs.Defocus();
    }

    public IEnumerator WaitForClick()
    {
        yield return new WaitForSeconds(0.40f);
        if (ignoreFirstClick && dbs.currentItem == this)
        {
            ignoreFirstClick = false;
        }
    }

    public void ExitDeckItem()
    {
        if (cardCount < 1)
        {
            // Destroy takes effect at the end of the frame, so the remaining lines still run on
            // this object.
            dbs.deckList.Remove(this);
            Destroy(this.gameObject);
            hovering = false;
        }
    }
}

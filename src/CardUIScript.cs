/*
 * Displays one card from a CardInfo: fills its text and images, enables the art layers for its
 * level, and keeps a quantity token matched to ownership and the deck being built. LoadCardInfo
 * must run first, since Update reads gc, cardSetID and module and reaches into the screen chosen
 * by module. Focusing sets scaleGoal to 1.3, which Update eases toward, and adds a temporary
 * Canvas and GraphicRaycaster so the card draws above its neighbours; DefocusCard removes both.
 * Update closes the card once its parent MultiCardUIScript is no longer the screen's current one,
 * and a scale above 1.2 marks a card as open on a second click.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using UnityEngine.EventSystems;



using UnityEngine.Serialization;

public class CardUIScript : MonoBehaviour, IPointerClickHandler
{
    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc;
    public CardInfo cardInfo;
    /// <summary>
    /// Chooses the art layout in ChangeLevelLook (0 to 3; any other value gets the level-0 layout)
    /// and is matched against deck entries in UpdateTokens.
    /// </summary>
    public int level;
    /// <summary>
    /// Owned copies; its Count is the owned quantity used by the token, and null counts as zero.
    /// </summary>
    public List<string> UUIDs;
    public List<string> sellingUUIDs;
    public List<string> buyingUUIDs;
    public GameObject cardFront;
    public GameObject cardFade;
    public GameObject cardShared;
    /// <summary>
    /// Pile-popup selection marker, switched in OnClick.
    /// </summary>
    public GameObject highlight;
    public GameObject selected;
    public GameObject ownTokenGroup;
    public GameObject testedTick;
    /// <summary>
    /// Target scale that Update eases the transform toward: 1.3 while open, 1 otherwise.
    /// </summary>
    public Vector3 scaleGoal = new Vector3(1f, 1f, 1f);
    public MODULE module;
    /// <summary>
    /// While true, OnClick ignores the click.
    /// </summary>
    public bool dragging;
    /// <summary>
    /// Showcase cards snap to scaleGoal instead of easing, never show the shared marker, and are
    /// not added to the deck on click.
    /// </summary>
    public bool showcase;
    public TextMeshProUGUI cardName;
    public TextMeshProUGUI type;
    public TextMeshProUGUI cost;
    public TextMeshProUGUI harvest;
    public TextMeshProUGUI power;
    public TextMeshProUGUI abilities;
    public TextMeshProUGUI cardArtist;
    public TextMeshProUGUI cardID;
    public Image cardBG;
    public Image cardBack;
    public Image rarity;
    public Image iconFG;
    public Image iconBG;
    public Image line;
    /// <summary>
    /// Zero means the card back is shown; UpdateTokens and most of Update then do nothing.
    /// </summary>
    public uint cardSetID;
    /// <summary>
    /// Identifies the game card that OnClick looks up with FindCard in a pile popup; LoadCardInfo
    /// resets it to 0.
    /// </summary>
    public uint cardDeckID;
    public uint cardStackID;
    /// <summary>
    /// Id passed to the deck builder when the card is added to a deck.
    /// </summary>
    public uint originalId;
    public GameObject cardFullBG;
    public GameObject cardFullFG;
    public GameObject cardFullFGTXTLVL0;
    public GameObject cardFullFGTXTLVL1;
    public GameObject cardFullFGLVL0;
    public GameObject cardFullFGLVL1;
    public GameObject cardFullFGLVL2;
    public GameObject starGroup;

    /// <summary>
    /// When false, the quantity token is hidden in every module.
    /// </summary>
    public bool showQty = true;
    /// <summary>
    /// Present only while the card is open; added by OpenCard and destroyed by DefocusCard.
    /// </summary>
    public Canvas canvasObject;
    public GraphicRaycaster raycaster;

    public void Awake()
    {
        scaleGoal = Vector3.one;
    }

    /// <summary>
    /// Resets every display field from info; u, s and b may be null. Level is stored before
    /// ChangeLevelLook runs because that method reads the field, and gc must be set before the
    /// rarity, artist and token lookups below.
    /// </summary>
    public void LoadCardInfo(GameControllerScript gcs, CardInfo info, int l = 0, List<string> u = null, List<string> s = null, List<string> b = null)
    {
        gc = gcs;
        cardInfo = info;
        level = l;
        UUIDs = u;
        sellingUUIDs = s;
        buyingUUIDs = b;
        ChangeLevelLook();
        dragging = false;
        cardSetID = cardInfo.setCardID;

        cardName.text = cardInfo.name;
        type.text = cardInfo.category;
        if (cardInfo.typeRawStr != "")
        {
            type.text += " - " + cardInfo.typeRawStr;
        }
        cost.text = cardInfo.costStr;
        harvest.text = cardInfo.harvestStr;
        // Power is shown only for a real value: not empty, not a single space, not "0", and never
        // for the Orb category; symbols are substituted through Card.ReplaceSymbols.
        if (cardInfo.powerStr != "" && cardInfo.powerStr != " " && cardInfo.powerStr != "0" && cardInfo.categoryID != TYPE.Orb)
        {
            power.text = Card.ReplaceSymbols(cardInfo.powerStr);
        }
        else
        {
            power.text = "";
        }
        // With both keywords and abilities present, a 130% line-height break separates them and
        // the height is reset to 100% for the following text; otherwise they are joined with only
        // the 10-unit indent tag.
        if (cardInfo.keywordsStr != "" && cardInfo.abilitiesStr != "")
        {
            abilities.text = cardInfo.keywordsStr + "<line-height=130%>\n<line-height=100%>" + "<line-indent=10>" + cardInfo.abilitiesStr;
        }
        else
            abilities.text = cardInfo.keywordsStr + "<line-indent=10>" + cardInfo.abilitiesStr;
        

        cardSetID = cardInfo.setCardID;
        // cardbacks
        if (cardSetID == 0)
        {
            // A zero set id shows only the back: front, stars and rarity are hidden.
            cardBack.gameObject.SetActive(true);
            cardFront.SetActive(false);
            starGroup.SetActive(false);
            rarity.gameObject.SetActive(false);
        }
        else
        {
            cardBack.gameObject.SetActive(false);
            cardFront.SetActive(true);
            rarity.gameObject.SetActive(true);
            // setID selects the per-set rarity list and rarity the sprite within it, both
            // one-based; for example setID 2 with rarity 3 reads
            // gc.cardRaritySprites[1].rarity[2]. A set beyond the list gets no sprite.
            if ((int)(cardInfo.sourceSet.setID - 1) < gc.cardRaritySprites.Count)
                rarity.sprite = gc.cardRaritySprites[(int)cardInfo.sourceSet.setID - 1].rarity[(int)cardInfo.rarity - 1];
            else
                rarity.sprite = null;
            // Foreground and middle art share the key cardInfo.sprite; with no match both images
            // are cleared and tinted black.
            if (cardInfo.sourceSet.cardFgSprites != null && cardInfo.sourceSet.cardFgSprites.ContainsKey(cardInfo.sprite))
            {
                iconFG.sprite = cardInfo.sourceSet.cardFgSprites[cardInfo.sprite];
                iconFG.color = Color.white;
                iconBG.sprite = cardInfo.sourceSet.cardMgSprites[cardInfo.sprite];
                iconBG.color = Color.white;
            }
            else
            {
                iconFG.sprite = null;
                iconFG.color = Color.black;
                iconBG.sprite = null;
                iconBG.color = Color.black;
            }
            // line
            if (cardInfo.lineType == CARDLINE.LINE_REAPER)
            {
                // Line type picks the line tint; a type not listed here keeps whatever color the
                // Image already had.
                line.color = Color.grey;
            }
            else if (cardInfo.lineType == CARDLINE.LINE_ALLY)
            {
                line.color = Color.red;
            }
            else if (cardInfo.lineType == CARDLINE.LINE_CONSTRUCT)
            {
                line.color = Color.black;
            }
            else if (cardInfo.lineType == CARDLINE.LINE_EQUIPMENT)
            {
                line.color = new Color(0.9811f, 0.4057f, 0.0000f, 1.0000f); // orange
            }
            else if (cardInfo.lineType == CARDLINE.LINE_MODIFIER)
            {
                line.color = Color.blue;
            }
            else if (cardInfo.lineType == CARDLINE.LINE_ACTION)
            {
                line.color = Color.magenta;
            }
            else if (cardInfo.lineType == CARDLINE.LINE_ITEM)
            {
                line.color = Color.green;
            }

            // The star group is shown only for Reaper cards.
            if (cardInfo.categoryID == TYPE.Reaper)
                starGroup.SetActive(true);
            else
                starGroup.SetActive(false);
        }

        // The shared marker appears only for level-0 shared cards in the deck builder outside
        // showcase mode.
        if (cardInfo.shared && level == 0 && !showcase && module == MODULE.DECKBUILDER)
        {
            cardShared.SetActive(true);
        }
        else
        {
            cardShared.SetActive(false);
        }

        // Runs after gc, level and UUIDs are set, since the token counts depend on them.
        UpdateTokens();

        // Artist text falls back to empty when there is no id or no entry in gc.artists.
        if (cardInfo.setCardID != 0 && gc.artists.ContainsKey(cardInfo.setCardID))
            cardArtist.text = gc.artists[cardInfo.setCardID];
        else
            cardArtist.text = "";

        cardID.text = cardInfo.setCardID.ToString();
        cardDeckID = 0;
    }

    /// <summary>
    /// Loads the base card, then, when loadModified is true, replaces cost, harvest and power with
    /// the live values from card.state. Here power is hidden when the number is 0 rather than when
    /// the text is "0", and is written as a plain number without symbol replacement.
    /// </summary>
    public void LoadCardInfo(GameControllerScript gcs, CardScript card, int l, List<string> u = null, List<string> s = null, List<string> b = null, bool loadModified = true)
    {
        LoadCardInfo(gcs, card.info, l, u, s, b);
        if (loadModified)
        {
            this.cost.text = Card.GetRessourceString(card.state.treeCost);
            this.harvest.text = Card.GetRessourceString(card.state.treeHarvest);
            if (cardInfo.powerStr != "" && cardInfo.powerStr != " " && card.state.treePower != 0 && cardInfo.categoryID != TYPE.Orb)
            {
                power.text = card.state.treePower.ToString();
            }
            else
            {
                power.text = "";
            }
        }
    }

    /// <summary>
    /// Switches the art layers for the current level. cardFullBG is on in every case; level 0 shows
    /// the level-0 text plus the level-0 and level-1 layers; level 1 the level-1 text and layer;
    /// level 2 the full foreground with the level-2 layer; level 3 only background and full
    /// foreground, with the line hidden.
    /// </summary>
    public void ChangeLevelLook()
    {
        if(level == 0)
        {
            cardFullBG.SetActive(true);
            cardFullFG.SetActive(false);
            cardFullFGTXTLVL0.SetActive(true);
            cardFullFGTXTLVL1.SetActive(false);
            cardFullFGLVL0.SetActive(true);
            cardFullFGLVL1.SetActive(true);
            cardFullFGLVL2.SetActive(false);
            line.gameObject.SetActive(true);
        }
        else if(level == 1)
        {
            cardFullBG.SetActive(true);
            cardFullFG.SetActive(false);            
            cardFullFGTXTLVL0.SetActive(false);
            cardFullFGTXTLVL1.SetActive(true);
            cardFullFGLVL0.SetActive(false);
            cardFullFGLVL1.SetActive(true);
            cardFullFGLVL2.SetActive(false);
            line.gameObject.SetActive(true);
        }
        else if (level == 2)
        {
            cardFullBG.SetActive(true);
            cardFullFG.SetActive(true);
            cardFullFGTXTLVL0.SetActive(false);
            cardFullFGTXTLVL1.SetActive(false);
            cardFullFGLVL0.SetActive(false);
            cardFullFGLVL1.SetActive(false);
            cardFullFGLVL2.SetActive(true);
            line.gameObject.SetActive(true);
        }
        else if (level == 3)
        {
            cardFullBG.SetActive(true);
            cardFullFG.SetActive(true);
            cardFullFGTXTLVL0.SetActive(false);
            cardFullFGTXTLVL1.SetActive(false);
            cardFullFGLVL0.SetActive(false);
            cardFullFGLVL1.SetActive(false);
            cardFullFGLVL2.SetActive(false);
            line.gameObject.SetActive(false);
        }
        else
        {
            cardFullBG.SetActive(true);
            cardFullFG.SetActive(false);
            cardFullFGTXTLVL0.SetActive(true);
            cardFullFGTXTLVL1.SetActive(false);
            cardFullFGLVL0.SetActive(true);
            cardFullFGLVL1.SetActive(true);
            cardFullFGLVL2.SetActive(false);
            line.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Recomputes the quantity token. Skipped for card backs, which leaves the token group as it
    /// was; hidden in modules other than the three below.
    /// </summary>
    public void UpdateTokens()
    {
        if (cardSetID == 0)
            return;

        if (module == MODULE.DECKBUILDER || module == MODULE.COLLECTION || module == MODULE.BUILD)
        {
            bool showToken = true;

            uint maxQty = 0;
            uint ownedQty = 0;
            if (UUIDs != null)
                ownedQty = Convert.ToUInt32(UUIDs.Count);

            uint deckQty = 0;
            if (module == MODULE.DECKBUILDER || module == MODULE.BUILD)
            {
                // A shared card counts as one owned copy when none are held.
                if (cardInfo.shared && ownedQty == 0)
                    ownedQty = 1;
                DeckBuilderScript dbs = gc.deckBuilderScreen.GetComponent<DeckBuilderScript>();
                // deckQty comes from the first deck entry with the same card id and level.
                // Example: a shared card with no UUIDs, 2 in the deck at this level and
                // maxDeckCards 3 gives Modify(2, 3, 1, true).
                for (int i = 0; i < dbs.deckList.Count; i++)
                {
                    DeckCardItemScript dc = dbs.deckList[i];
                    if (dc.cardID == cardInfo.setCardID && dc.level == level)
                    {
                        deckQty = dc.cardCount;
                        break;
                    }
                }
                if (!showQty)
                {
                    showToken = false;
                }
                else
                {
                    showToken = true;
                }
                maxQty = cardInfo.maxDeckCards;
            }
            else
            {
                // In the collection the token shows ownership only: three UUIDs give Modify(3, 3,
                // 3, shared), and a card owned zero times hides it.
                deckQty = ownedQty;

                if (!showQty || ownedQty == 0)
                {
                    showToken = false;
                }
                else
                {
                    showToken = true;
                }
                maxQty = ownedQty;
            }

            ownTokenGroup.GetComponent<CardTokenUseScript>().Modify(deckQty, maxQty, ownedQty, cardInfo.shared);
            ownTokenGroup.SetActive(showToken);

        }
        else
            ownTokenGroup.SetActive(false);
    }

    public void Update()
    {
        // The ease factor is Time.deltaTime * 10, so at 60 frames per second each frame closes
        // about a sixth of the remaining gap; showcase and game cards jump straight to scaleGoal.
        if (!showcase && module != MODULE.GAME)
            gameObject.transform.localScale = Vector3.Lerp(gameObject.transform.localScale, scaleGoal, Time.deltaTime * 10);
        else
            gameObject.transform.localScale = scaleGoal;

        if (cardSetID == 0)
            return;

        // Called every frame so the token follows changes to the deck list and ownership.
        UpdateTokens();

        // Picks the group the active screen treats as current. In modules not listed here mcui
        // stays null, so a card inside any MultiCardUIScript is closed each frame while a card
        // with no such parent is left alone.
        MultiCardUIScript mcui = null;
        if (module == MODULE.COLLECTION)
        {
            mcui = gc.collectionScreen.GetComponent<CollectionScript>().currentCardSelection;
        }
        else if (module == MODULE.DECKBUILDER)
        {
            mcui = gc.deckBuilderScreen.GetComponent<DeckBuilderScript>().currentSelection;
        }
        else if (module == MODULE.ACTION)
        {
            mcui = gc.collectionScreen.GetComponent<CollectionScript>().actionScript.card.GetComponent<MultiCardUIScript>();
        }
        else if (module == MODULE.BUILD)
        {
            mcui = gc.deckBuilderScreen.GetComponent<DeckBuilderScript>().hoverCard;
        }
        else if (module == MODULE.SHOW)
        {
            mcui = gc.game.largeCard;
        }

        if (GetComponentInParent<MultiCardUIScript>() != mcui)
        {
            CloseCard();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Cards outside any MultiCardUIScript go straight to OnClick; in the game module, cards
        // inside one ignore the click.
        MultiCardUIScript mcui = GetComponentInParent<MultiCardUIScript>();
        if (mcui != null)
        {
            if (module != MODULE.GAME)
            {
                // Only the collection branch records the previous selection, so in other modules
                // lastmcui stays null and the second-click test below never passes.
                MultiCardUIScript lastmcui = null;
                if (module == MODULE.COLLECTION)
                {
                    CollectionScript cs = gc.collectionScreen.GetComponent<CollectionScript>();
                    lastmcui = cs.currentCardSelection;
                    cs.currentCardSelection = mcui;
                }
                else if (module == MODULE.BUILD)
                {
                    // In build mode the hovered card is added, and the code then still goes on to
                    // open this card.
                    gc.deckBuilderScreen.GetComponent<DeckBuilderScript>().AddCurrentCard();
                }
                if (module == MODULE.DECKBUILDER)
                {
                    /** IMPORTANT: This is tied to DoubleClickerScript.
                        Be sure to check for changes made to DCS
                    */
                        GetComponent<DoubleClickerScript>().Clicker();
                    return;
                }
                else
                {
                    if (mcui == lastmcui)
                    {
                        // A scale above 1.2 means the card is already open (goal 1.3), so a second
                        // click acts as a selection instead of reopening.
                        if (this.transform.localScale.x > 1.2f)
                        {
                            OnClick();
                            return;
                        }
                    }
                    // Only one card per group stays enlarged: siblings and the group's help view
                    // are defocused before this card opens.
                    List<CardUIScript> cards = mcui.cards;
                    for (int i = 0; i < cards.Count; i++)
                    {
                        if (cards[i] != this)
                        {
                            cards[i].DefocusCard();
                        }
                    }
                    mcui.helpView.DefocusCard();
                    OpenCard();
                }
            }
        }
        else
        {
            OnClick();
        }
    }

    /// <summary>
    /// Expects a parent MultiCardUIScript, used without a null check. In the action and show
    /// modules the card only grows and gets no own canvas.
    /// </summary>
    public void OpenCard()
    {
        MultiCardUIScript mcui = GetComponentInParent<MultiCardUIScript>();
        scaleGoal = Vector3.one * 1.3f;
        if (canvasObject == null && module != MODULE.ACTION 
            && module != MODULE.SHOW)
        {
            canvasObject = gameObject.AddComponent<Canvas>();
            // Override sorting on the "3DMG" layer, nine above the parent group's order, draws the
            // enlarged card over its neighbours; the GraphicRaycaster lets the nested canvas keep
            // receiving clicks.
            canvasObject.overrideSorting = true;
            
            canvasObject.sortingLayerName = "3DMG";
            canvasObject.sortingOrder = mcui.sortingOrder + 9;
            
            raycaster = gameObject.AddComponent<GraphicRaycaster>();
        }
        mcui.FocusCard();
    }

    public void DefocusCard()
    {
        scaleGoal = Vector3.one;
        if (canvasObject != null)
        {
            // The raycaster is destroyed before the canvas because GraphicRaycaster requires a
            // Canvas on the same object.
            Destroy(raycaster);
            raycaster = null;
            Destroy(canvasObject);
            canvasObject = null;
        }
    }

    /// <summary>
    /// Shrinks this card and its group, then clears the screen's selection only if this group is
    /// that screen's current one, so closing a stale card does not drop another selection.
    /// </summary>
    public void CloseCard()
    {
        DefocusCard();
        MultiCardUIScript mcui = GetComponentInParent<MultiCardUIScript>();
        if (mcui != null)
            mcui.DefocusCard();

        if (module == MODULE.COLLECTION)
        {
            CollectionScript cs = gc.collectionScreen.GetComponent<CollectionScript>();
            if (mcui == cs.currentCardSelection)
            {
                cs.Defocus();
            }
        }
        else if (module == MODULE.DECKBUILDER)
        {
            DeckBuilderScript dbs = gc.deckBuilderScreen.GetComponent<DeckBuilderScript>();
            if (mcui == dbs.currentSelection)
            {
                dbs.Defocus();
            }
        }
    }

    public void OnCardDoubleClick()
    {
        // Adds the card with its original id, level and UUIDs, then drops the deck builder's
        // selection.
        gc.deckBuilderScreen.GetComponent<DeckBuilderScript>().AddCardToDeck(originalId, level, UUIDs, true);
        MultiCardUIScript mcui = GetComponentInParent<MultiCardUIScript>();
        gc.deckBuilderScreen.GetComponent<DeckBuilderScript>().Defocus();

    }

    /// <summary>
    /// Deck builder counterpart of the click path in OnPointerClick: it makes the parent group
    /// current, clears currentItem and hides the hover popup before deciding whether to select or
    /// open.
    /// </summary>
    public void OnCardSingleClick()
    {
        MultiCardUIScript mcui = GetComponentInParent<MultiCardUIScript>();

        DeckBuilderScript dbs = gc.deckBuilderScreen.GetComponent<DeckBuilderScript>();
        MultiCardUIScript lastmcui = dbs.currentSelection;
        dbs.currentSelection = mcui;
        dbs.currentItem = null;
        dbs.hoverPopup.SetActive(false);

        if (mcui == lastmcui)
        {
            // another click
            if (this.transform.localScale.x > 1.2f)
            {
                // A second click on an enlarged card goes to OnClick, which adds it to the deck
                // outside showcase mode.
                OnClick();
                return;
            }
        }

        List<CardUIScript> cards = mcui.cards;
        for (int i = 0; i < cards.Count; i++)
        {
            if (cards[i] != this)
            {
                cards[i].DefocusCard();
            }
        }
        OpenCard();
    }
    
    /// <summary>
    /// Handles a confirmed click according to which popup is open: a pile popup selects or creates
    /// a card, a choice popup receives the card, and otherwise the module decides.
    /// </summary>
    public void OnClick()
    {
        if (dragging)
            return;

        if (!gc)
            return;

        if (gc.game.pilePopUp.activeSelf)
        {
            if (gc.game.refCardPile != null)
            {
                //reset prev Selected
                foreach (GameObject go in gc.game.refCardPile)
                {
                    // Resets earlier selections and their depth. The zone checks rely on
                    // PLAYER_HAND to PLAYER_DISCARD and OPP_HAND to OPP_DISCARD being contiguous
                    // ranges of ZONE.
                    CardScript cs = go.GetComponent<CardScript>();
                    if (cs.state.selected)
                    {
                        cs.state.selected = false;
                        if (cs.state.zone >= ZONE.PLAYER_HAND && cs.state.zone <= ZONE.PLAYER_DISCARD)
                        {
                            // Unselected player cards get a z 1 less than the player's drawPos,
                            // opponent cards 1 more; with a drawPos z of 10 a player card goes to
                            // 9.
                            cs.boardPosition.z = gc.game.playerScript.drawPos.position.z - 1f;
                        }
                        else if (cs.state.zone >= ZONE.OPP_HAND && cs.state.zone <= ZONE.OPP_DISCARD)
                        {
                            cs.boardPosition.z = gc.game.opponentScript.drawPos.position.z + 1f;
                        }
                    }
                }
            }
            gc.game.ClearSelection();
            for(int i = 0; i < gc.game.pileCards.Count; i++)
            {
                gc.game.pileCards[i].GetComponent<CardUIScript>().highlight.SetActive(false);
            }
            // The loop above has just cleared every pile card's highlight, so for a card in
            // pileCards this turns its own highlight on.
            highlight.SetActive(!highlight.activeSelf);
            if (gc.game.refCardPile != null)
            {
                // The chosen card is moved half a unit the other way, to 10.5 in the example
                // above, and marked selected; while a target is awaited it resolves the arrow and
                // closes the popup.
                CardScript cs = gc.game.FindCard(cardDeckID);
                if (cs.state.zone >= ZONE.PLAYER_HAND && cs.state.zone <= ZONE.PLAYER_DISCARD)
                {
                    cs.boardPosition.z = gc.game.playerScript.drawPos.position.z + 0.5f;
                }
                else if (cs.state.zone >= ZONE.OPP_HAND && cs.state.zone <= ZONE.OPP_DISCARD)
                {
                    cs.boardPosition.z = gc.game.opponentScript.drawPos.position.z - 0.5f;
                }
                cs.state.selected = true;


                if (gc.game.waitForTarget)
                {
                    gc.game.ResolveTargetArrow(cs);
                    gc.game.HidePilePopup();
                }
            }
            else // sideboards
            {
	            // Without a reference pile the popup lists sideboard cards, and a click creates a
	            // new card from this set id.
	            Debug.Log("Create Sideboard card "+ cardName.text);
                gc.game.CreateCard(cardSetID);
                gc.game.HidePilePopup();
            }
        }
        else if (gc.game.choicePopUp.activeSelf)
        {
            gc.game.choicePopUpScript.ClickCard(this);
        }
        else
        {
            // Outside popups a deck-builder click adds the card, and a collection click selects
            // its group and closes the card.
            if (module == MODULE.DECKBUILDER && !showcase)
            {
                gc.deckBuilderScreen.GetComponent<DeckBuilderScript>().AddCardToDeck(originalId, level, UUIDs, true);                
            }
            else if (module == MODULE.COLLECTION)
            {
                MultiCardUIScript mcui = GetComponentInParent<MultiCardUIScript>();
                if (mcui != null)
                    gc.collectionScreen.GetComponent<CollectionScript>().SelectCard(mcui);
                CloseCard();
            }
        }
    }
}

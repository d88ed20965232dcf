/*
 * Drives a deck-building screen: it pages a filtered grid of cards drawn from the game
 * controller's sets, keeps a list of deck rows (DeckCardItemScript), and saves the deck to the web
 * server. Init restores the saved grid scale, clears the deck, reloads gc.currentDeck through
 * LoadDeckConfirm, rebuilds the set dropdown and draws the first page. ShowFilteredCards decodes
 * the dropdown texts into the filter fields before it calls MatchesFilters, which reads those
 * fields, so MatchesFilters is only meaningful after a ShowFilteredCards pass. Paging depends on
 * listOffset and listCountPerPage, and Update recomputes the page size every frame. SaveDeck
 * serialises the rows and posts SAVEDECK, and SaveDeckCallback applies the server's verdict to
 * gc.currentDeck and gc.decks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Implements IPointerClickHandler so that a click reaching this object's own UI clears the current
/// focus through Defocus.
/// </summary>
public class DeckBuilderScript : MonoBehaviour, IPointerClickHandler {

 /* #################### PROPERTIES #####################*/

     [UnityEngine.Serialization.FormerlySerializedAs("gameController")]
    public GameControllerScript gc;
    
    //Filter Stuff
    public int listOffset;
    /// <summary>
    /// How many card tiles fit in the visible grid. RefreshListSize recomputes it every frame and
    /// never lets it drop below 1.
    /// </summary>
    public int listCountPerPage;
    /// <summary>
    /// Page size from the previous RefreshListSize call, so the grid is rebuilt only on the frame
    /// the capacity actually changes.
    /// </summary>
    public int oldListCountPerPage;
    public UnityEngine.UI.Button prevButton;
    public UnityEngine.UI.Button nextButton;
    public GameObject listCardPrefab;
    public GameObject deckCardPrefab;
    /// <summary>
    /// While this is non-null, OnCancelEvent ignores the cancel key entirely.
    /// </summary>
    public MultiCardUIScript currentSelection;
    /// <summary>
    /// Deck row that AddCurrentCard, DelCurrentCard and OnCancelEvent act on. When it is null,
    /// those calls do nothing with the row.
    /// </summary>
    public DeckCardItemScript currentItem;


    public Dropdown libraryFilter;
    /// <summary>
    /// Decoded from libraryFilter's option text in ShowFilteredCards. LIBRARY.POSSIBLE is used
    /// whenever the text is neither "Owned" nor "All Cards".
    /// </summary>
    public LIBRARY libFilter;
    public InputField searchFilter;
    public Dropdown setsFilter;
    public Dropdown cardFilter;
    public TYPE typeFilter;
    public Dropdown colorFilter;
    public RESSOURCE ressourceFilter;
    public Dropdown rarityFilter;
    /// <summary>
    /// RARITY.LAST means no rarity restriction and is the result for any option text not listed in
    /// ShowFilteredCards.
    /// </summary>
    public RARITY rarityFilterID;
    public Toggle untestedOnly;
    public Dropdown levelFilter;
    /// <summary>
    /// Upgrade level to list, 0 to 3, or -1 to list every level from 0 to gc.maxLevel.
    /// </summary>
    public int levelFilterID;
    public GameObject noResults;
    public GameObject cardListParent;
    public ScrollRect cardListScrollRect;
    public GameObject deckListView;
    public GameObject deckListParent;
    /// <summary>
    /// Deck rows in sorted order. Update prunes entries whose GameObject has been destroyed, so a
    /// row can remove itself just by being destroyed.
    /// </summary>
    public List<DeckCardItemScript> deckList = new List<DeckCardItemScript>();
    public InputField deckName;
    public Text deckCount;
    // Hover Stuff
    public GameObject hoverPopup;
    public GameObject hoverButtonAdd;
    public GameObject hoverButtonRem;
    public MultiCardUIScript hoverCard;
    float newR;
    /// <summary>
    /// Set during SaveDeck to the last row flagged isReaper, in sibling order, or left null when
    /// the deck has none.
    /// </summary>
    public DeckCardItemScript reaper;
    public Slider scaleSlider;

  /*##################### SETUP ######################### */

    public void Init() 
    {
        // init list size from prefs
        if (PlayerPrefs.HasKey("deckListSize"))
        { scaleSlider.value = PlayerPrefs.GetFloat("deckListSize"); } 
        else { scaleSlider.value = 1.0f; }

        // These defaults only matter until ShowFilteredCards runs, because it overwrites
        // typeFilter and ressourceFilter from the dropdowns.
        typeFilter = TYPE.None;
        ressourceFilter = RESSOURCE.GOLD;
        listOffset = 0;
        hoverPopup.SetActive(false);
        hoverButtonAdd.SetActive(false);
        hoverButtonRem.SetActive(false);
        // The deck is cleared before loading so that rows from a previous session are not merged
        // into the loaded deck.
        ResetDeck();

        if (gc.currentDeck != null)
        {
            // Rebuilds the rows from the deck's stored card list and sets gc.currentDeckId to this
            // deck's id.
            LoadDeckConfirm(gc.currentDeck);
        }

        // The selected index is kept across ClearOptions so that reopening the screen keeps the
        // same set choice, as long as the set order is unchanged.
        int setsVal = setsFilter.value;

        List<string> displayNames = new List<string>();
        // Index 0 is always "All sets". ShowFilteredCards recognises this entry by its exact text,
        // so the two strings must match.
        displayNames.Add("All sets");

        for (int i = 0; i < gc.allSets.Count; i ++)
        {
            displayNames.Add(gc.allSets[i].setName);
        }
        
        setsFilter.ClearOptions();
        setsFilter.AddOptions(displayNames);

        setsFilter.value = setsVal;
        setsFilter.RefreshShownValue();

        // Called directly so that listCountPerPage is computed before the first listing. If the
        // size changed, RefreshListSize already lists once, and the next line lists again.
        Update();
        ShowFilteredCards();

    }

    /// <summary>
    /// Unity calls this every frame. It refreshes the page capacity, the deck card total and its
    /// colour, and the visibility of the previous button.
    /// </summary>
    public void Update() {
       
        RefreshListSize();
    
        uint count = 0;
        // The loop walks backwards so that RemoveAt does not shift entries that have not been
        // visited yet.
        for (int i = deckList.Count - 1; i >= 0; i--) 
        {
            // A destroyed Unity object compares equal to null, so rows removed elsewhere fall out
            // of the list here.
            if (deckList[i] != null) 
            {
                count = count + deckList[i].cardCount;
            } 
            else 
            {
                deckList.RemoveAt(i);
            }
        }

        // Minimum deck size taken from the server settings. A non-numeric value makes Convert
        // throw.
        int max = System.Convert.ToInt32(gc.settings["DECKCARDS"]);

        deckCount.text = count.ToString();
        // The total is red outside the range from max to 100. With max 40: a total of 39 is red,
        // 40 is white, 100 is white and 101 is red.
        if (count < max || count > 100)
        {
            deckCount.color = Color.red;
        }
        else
        {
            deckCount.color = Color.white;
        }

        // There is no earlier page at offset 0. The next button is handled by ShowFilteredCards
        // instead.
        if (listOffset == 0) 
        {
            prevButton.gameObject.SetActive(false);
        } 
        else 
        {
            prevButton.gameObject.SetActive(true);
        }
    }


    /// <summary>
    /// Derives the page size from the grid's parent rectangle and its GridLayoutGroup settings, and
    /// re-lists the cards when that size changes.
    /// </summary>
    public void RefreshListSize() 
    {
        // let's recalculate how many we will be allowed to put in our list ... 
        Rect parentRect = cardListParent.transform.parent.GetComponent<RectTransform>().rect;
        // The parent's rect is used rather than the grid's own, because the grid container can
        // grow with its children.
        Vector2 parentSize = new Vector2(parentRect.width, parentRect.height);

        GridLayoutGroup gridLayout = cardListParent.GetComponent<GridLayoutGroup>();
        Vector2 cellSize = gridLayout.cellSize;
        Vector2 spacing = gridLayout.spacing;
        RectOffset padding = gridLayout.padding;

        // Best way to do this would be to divde the area per expected card size, and floor the result..
        // taking spacing and padding into account
        // X needs to be the division of the total size minus the padding divided by cell + spacing sizes
        // Same for y after

        int cardsPerRow = (Mathf.FloorToInt((parentSize.x - padding.left - padding.right) / (cellSize.x + spacing.x)));
        // Each cell counts its spacing, including the last one. For example, a width of 1000 with
        // padding 10+10, cell 180 and spacing 10 gives floor(980/190)=5 per row. A height of 800
        // with padding 10+10, cell 252 and spacing 10 gives floor(780/262)=2 per column.
        int cardsPerColumn = (Mathf.FloorToInt((parentSize.y - padding.top - padding.bottom) / (cellSize.y + spacing.y)));
        // From the example above, 5*2 gives 10 cards per page. A negative factor can make the
        // product 0 or less, and the next line raises that to 1.
        listCountPerPage = (cardsPerRow * cardsPerColumn);

        // Ensure at least 1 card will be loaded
        if (listCountPerPage <= 0) { listCountPerPage = 1; }

        // The check runs every frame, so resizing the window or changing the scale re-lists at
        // once, while a stable layout costs nothing extra.
        if (listCountPerPage != oldListCountPerPage) 
        {
            ShowFilteredCards();
        }
        oldListCountPerPage = listCountPerPage;
    }

    /// <summary>
    /// Rebuilds the visible page. It clears the grid, decodes every dropdown into the filter
    /// fields, then walks the chosen sets' card IDs and levels, counting matches and instantiating
    /// only those that fall inside the current page.
    /// </summary>
    public void ShowFilteredCards() 
    {
        // DestroyImmediate, not Destroy, so the old tiles are gone before the new ones are added
        // under the same parent within this frame.
        for (int i = cardListParent.transform.childCount - 1; i >= 0; i--) 
        {
            DestroyImmediate(cardListParent.transform.GetChild(i).gameObject);
        }


        // Shown by default. It is hidden at the end only when the walk finishes, so an early
        // return for a full page leaves it visible, meaning more results exist.
        nextButton.gameObject.SetActive(true);
        libFilter = LIBRARY.POSSIBLE; // Owned or Not

        // Filters are matched against the displayed option text, so renaming options in the scene
        // silently changes which branch is taken.
        string lib = libraryFilter.options[libraryFilter.value].text;
        switch (lib) {
            case "Owned":
                libFilter = LIBRARY.OWNED;
                break;
            case "All Cards":
                libFilter = LIBRARY.ALL;
                break;
        }

        // Text that does not match any case leaves the level at 0, the same as "No Upgrade".
        levelFilterID = 0;
        string level = levelFilter.options[levelFilter.value].text;
        switch(level) 
        {
            case "No Upgrade":
                levelFilterID = 0;
                break;
            case "Upgrade 1":
                levelFilterID = 1;
                break;
           case "Upgrade 2":
                levelFilterID = 2;
                break;
            case "Upgrade 3":
                levelFilterID = 3;
                break;
            case "Any Upgrade":
                levelFilterID = -1;
                break;
        }

        string cardType = cardFilter.options[cardFilter.value].text;
        switch (cardType) 
        {
            case "Any Category":
                typeFilter = TYPE.None;
                break;
            case "Orbs / Reapers":
                typeFilter = TYPE.Orb;
                break;
            case "Allies":
                typeFilter = TYPE.Ally;
                break;
            case "Constructs":
                typeFilter = TYPE.Construct;
                break;
            case "Equipments":
                typeFilter = TYPE.Equipment;
                break;
            case "Modifiers":
                typeFilter = TYPE.Modifier;
                break;
            case "Actions":
                typeFilter = TYPE.Action;
                break;
            case "Items":
                typeFilter = TYPE.Item;
                break;
            default:
                typeFilter = TYPE.None;
                break;
        }
    
        string cardColor = colorFilter.options[colorFilter.value].text;
        switch (cardColor) 
        {
            case "Any Color":
                // INVALID disables the resource filter in MatchesFilters.
                ressourceFilter = RESSOURCE.INVALID;
                break;
            case "Gold Only":
                ressourceFilter = RESSOURCE.GOLD;
                break;
            case "Contains Blue":
                ressourceFilter = RESSOURCE.MACHINES;
                break;
            case "Contains Yellow":
                ressourceFilter = RESSOURCE.ENERGY;
                break;
            case "Contains Black":
                ressourceFilter = RESSOURCE.ABYSS;
                break;
            case "Contains Red":
                ressourceFilter = RESSOURCE.BLOOD;
                break;
            case "Contains Purple":
                ressourceFilter = RESSOURCE.DREAM;
                break;
            case "Contains X":
                ressourceFilter = RESSOURCE.ANY;
                break;
            default:
                ressourceFilter = RESSOURCE.INVALID;
                break;
        }

        string cardRarity = rarityFilter.options[rarityFilter.value].text;
        switch (cardRarity) 
        {
            case "Common":
                rarityFilterID = RARITY.COMMON;
                break;
            case "Uncommon":
                rarityFilterID = RARITY.UNCOMMON;
                break;
            case "Rare":
                rarityFilterID = RARITY.RARE;
                break;
            case "Special":
                rarityFilterID = RARITY.SPECIAL;
                break;
            default:
                // Any text other than the four named rarities, including an "all" entry, ends up
                // here and disables the rarity check.
                rarityFilterID = RARITY.LAST;
                break;
        }

        List<CardSet> filteredSets = new List<CardSet>();
        // The set is selected by name. If several sets share a name, only the first is taken
        // because of the break, and a name with no match leaves the list empty, which gives no
        // results.
        string selectedSet = setsFilter.options[setsFilter.value].text;
        if (selectedSet == "All sets") 
        {
            filteredSets.AddRange(gc.allSets);
        } 
        else 
        {
            for (int i = 0; i < gc.allSets.Count; i++) 
            {
                if (gc.allSets[i].setName == selectedSet) 
                {
                    filteredSets.Add(gc.allSets[i]);
                    break;
                }
            }
        }

        int foundCards = 0;
        noResults.SetActive(false);

        for (int set = 0; set < filteredSets.Count; set ++)
        { 
            // Card IDs are walked inclusively from setMinRange to setMaxRange, so a set with min
            // 100 and max 102 checks 100, 101 and 102.
            for (uint i = filteredSets[set].setMinRange; i <= filteredSets[set].setMaxRange; i ++ )
            {
                CardInfo c = gc.LoadCardID(i);
                // This skips IDs that did not load a card (setCardID 0) and cards that may not be
                // put in a deck (maxDeckCards 0).
                if (c.setCardID != 0 && c.maxDeckCards != 0)
                {
                    List<RCard> allMatching = new List<RCard>();
                    // Owned copies of this ID are fetched once and then split per level below.
                    allMatching = gc.checkpoint.FindAllCards(i, levelFilterID);
                    // Each level gets its own tile. With levelFilterID -1, levels 0 to gc.maxLevel
                    // are all considered, and otherwise only the one matching level is.
                    for (int lvl = 0; lvl <= gc.maxLevel; lvl ++) 
                    {
                        if (levelFilterID== -1 || lvl == levelFilterID)
                        {
                            List<string> uuids = new List<string>();
                            for (int j = 0; j < allMatching.Count; j ++)
                            {
                                // Collects the UUIDs of owned copies at exactly this level. The
                                // list may be empty and is still passed to the tile.
                                if (allMatching[j].nft.level == lvl && allMatching[j].nft.ID == c.setCardID)
                                {
                                    uuids.Add(allMatching[j].nft.UUID);
                                }
                            }

                            int n = uuids.Count;
                            // The three library modes differ only in which (card, level) pairs are
                            // eligible. The page counting and tile creation that follow are
                            // identical in each branch.
                            if (libFilter == LIBRARY.POSSIBLE) 
                            {
                                // In POSSIBLE mode a level is listed if at least one copy is owned
                                // at it, or if the card is shared and this is level 0.
                                bool impossible = true; // not possible unless proven otherwise
                                if (n != 0) 
                                {
                                    impossible = false; // owned, possible
                                } else if (c.shared && lvl == 0) 
                                {
                                    // Shared cards are playable at level 0 without owning them,
                                    // which is why this case needs no UUIDs.
                                    impossible = false; // shared at level 0, possible
                                }
                                
                                if (!impossible)
                                {
                                    // POSSBILE BE HERE
                                    if (MatchesFilters(c))
                                    {
                                        // foundCards counts every match in walk order across all
                                        // sets, so the page is defined by position in that order.
                                        foundCards ++;
                                        // For example, with listOffset 10 and 10 per page, matches
                                        // 1 to 10 are skipped, 11 to 20 are instantiated, and the
                                        // 21st returns without hiding the next button.
                                        if (foundCards > listOffset + listCountPerPage) 
                                        {
                                            // return prematurely if we do not need to load that many.
                                            return;
                                        }

                                        // Matches before the offset are counted but not
                                        // instantiated, so each page still costs a walk from the
                                        // start of the first set.
                                        if (foundCards > listOffset)
                                        {
                                            GameObject card = Instantiate(listCardPrefab, cardListParent.transform);
                                            MultiCardUIScript cardUI = card.GetComponent<MultiCardUIScript>();
                                            // Both the scale target and the current scale are set,
                                            // so the tile appears at the slider size straight
                                            // away.
                                            cardUI.scaleGoal = Vector3.one * scaleSlider.value;
                                            cardUI.transform.localScale = cardUI.scaleGoal;
                                            cardUI.LoadCard(gc, MODULE.DECKBUILDER, c, lvl, uuids, null, null, true);
                                        }
                                    }
                                }
                            } 
                            else if (libFilter == LIBRARY.OWNED) 
                            {
                                // Only own, don't care if shared
                                if (n == 0)
                                {
                                    // Skips only this level, so other levels of the same card are
                                    // still checked.
                                    continue;
                                }
                                
                                // OWNED BE HERE
                                if (MatchesFilters(c))
                                {
                                    foundCards ++;
                                    if (foundCards > listOffset + listCountPerPage) 
                                    {
                                        // return prematurely if we do not need to load that many.
                                        return;
                                    }

                                    if (foundCards > listOffset)
                                    {
                                        GameObject card = Instantiate(listCardPrefab, cardListParent.transform);
                                        MultiCardUIScript cardUI = card.GetComponent<MultiCardUIScript>();
                                        cardUI.scaleGoal = Vector3.one * scaleSlider.value;
                                        cardUI.transform.localScale = cardUI.scaleGoal;
                                        cardUI.LoadCard(gc, MODULE.DECKBUILDER, c, lvl, uuids, null, null, true);
                                    }
                                }
                            } 
                            else if (libFilter == LIBRARY.ALL) 
                            {
                                // No matter if owned or not, only level 0 is listed
                                if (lvl != 0) 
                                {
                                    // ALL mode lists one tile per card at level 0, carrying
                                    // whatever level-0 UUIDs are owned, possibly none.
                                    continue;
                                }
                                
                                if (MatchesFilters(c))
                                {
                                    // ALL BE HERE
                                    foundCards ++;
                                    if (foundCards > listOffset + listCountPerPage) 
                                    {
                                        // return prematurely if we do not need to load that many.
                                        return;
                                    }

                                    if (foundCards > listOffset)
                                    {
                                        GameObject card = Instantiate(listCardPrefab, cardListParent.transform);
                                        MultiCardUIScript cardUI = card.GetComponent<MultiCardUIScript>();
                                        cardUI.scaleGoal = Vector3.one * scaleSlider.value;
                                        cardUI.transform.localScale = cardUI.scaleGoal;
                                        cardUI.LoadCard(gc, MODULE.DECKBUILDER, c, lvl, uuids, null, null, true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        // The placeholder appears only when nothing matched during the whole walk.
        if (foundCards == 0) 
        {
            noResults.SetActive(true);
        }
        // Reached only when the walk ended before the page overflowed, so there is no further
        // page.
        nextButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// The offset is reset because the old page position may lie beyond the new, smaller result
    /// count.
    /// </summary>
    public void SearchFilterChanged() 
    {
        listOffset = 0;
        ShowFilteredCards();
    }

    /// <summary>
    /// Same reset as for the search box. Both handlers are identical and kept separate for UI
    /// wiring.
    /// </summary>
    public void FilterDropDownChanged() 
    {
        listOffset = 0;
        ShowFilteredCards();
    }


    // check condition here 
    public bool MatchesFilters(CardInfo cardInfo) 
    {
        // Rarity
        if (rarityFilterID != RARITY.LAST) 
        {
            // Rarity must match exactly when a rarity is chosen.
            if (cardInfo.rarity != rarityFilterID) 
            {
                return false;
            }
        }

        // Card Type
        if (typeFilter != TYPE.None) 
        {
            // categoryID is compared with the decoded TYPE, so "Orbs / Reapers" matches only cards
            // whose category is TYPE.Orb.
            if (cardInfo.categoryID != typeFilter) 
            {
                return false;
            }
        }

        // Tested
        if (untestedOnly.isOn) 
        {
            // With the toggle on, only cards whose tested flag is false pass.
            if (cardInfo.tested) 
            {
                return false;
            }
        }

        // ressourceFilter
        if (ressourceFilter != RESSOURCE.INVALID) 
        {
            // get string from filter ressource
            string symbol = (Card.ConvertTypeToSymbol(ressourceFilter)).Replace("%", "");

            // build a string with the whole cost and harvest
            string symbols = "";
            // Every resource symbol on the card is concatenated: cost, harvest, then each
            // ability's cost, reward1 and reward2. The "%" characters are stripped afterwards.
            for (int i = 0; i <  cardInfo.cost.Count; i++) {
                symbols = symbols + Card.ConvertTypeToSymbol(cardInfo.cost[i].type);
            }
            for (int i = 0; i < cardInfo.harvest.Count; i++) {
                symbols = symbols + Card.ConvertTypeToSymbol(cardInfo.harvest[i].type);
            }
            
            for (int i = 0; i < cardInfo.abilities.Count; i ++ ) 
            {
                for (int j = 0; j < cardInfo.abilities[i].cost.Count; j++) 
                {
                    symbols = symbols + Card.ConvertTypeToSymbol(cardInfo.abilities[i].cost[j].type);
                }
                for (int j = 0; j < cardInfo.abilities[i].reward1.Count; j++) 
                {
                    symbols = symbols + Card.ConvertTypeToSymbol(cardInfo.abilities[i].reward1[j].type);
                }
                for (int j = 0; j < cardInfo.abilities[i].reward2.Count; j++) 
                {
                    symbols = symbols + Card.ConvertTypeToSymbol(cardInfo.abilities[i].reward2[j].type);
                }
            }
            // remove % symbols
            symbols = symbols.Replace("%", "");
            // do the actual filtering
            if (ressourceFilter == RESSOURCE.GOLD) 
            {
                // "Gold Only" rejects a card whose collected symbols contain any of these six
                // letters, so a card with only gold symbols, or none at all, passes.
                if (symbols.Contains('M') || symbols.Contains('B') || symbols.Contains('D') || symbols.Contains('A') || symbols.Contains('E') || symbols.Contains('X')) 
                {
                    return false;
                }
            } 
            else 
            {
                bool isValid = false;

                // A plain substring test of the filter's symbol against the collected symbols.
                if (symbols.Contains(symbol))
                {
                    isValid = true;
                }
                // A two-letter symbol also matches when both letters occur anywhere. For example,
                // a symbol "PQ" matches collected symbols "PxxQ" even though "PQ" never appears
                // contiguously.
                if (symbol.Length == 2 && symbols.Contains(symbol.Substring(0, 1)) && symbols.Contains(symbol.Substring(1, 1)))
                {
                    isValid = true;
                }
                
                if (!isValid) 
                {
                    return false;
                }
            }
        }
        
        // searchFilter
        if (searchFilter.text != "")
        {
            // Builds one lowercase haystack from name, type, keywords, abilities text, cost text
            // and category, joined by spaces.
            string allcard = cardInfo.name.ToLower() + " " + cardInfo.typeRawStr.ToLower() + " " + cardInfo.keywordsStr.ToLower() + " " + cardInfo.abilitiesStr.ToLower() + " " + cardInfo.costRawStr.ToLower() + " " + cardInfo.category.ToLower();

            for (int i = 0; i < cardInfo.abilities.Count; i ++ )
            {
                // Abilities that reference another card (cardRef non-zero) pull that card's text
                // from the same source set into the haystack, so a search also finds cards through
                // the cards they create.
                if (cardInfo.abilities[i].cardRef != 0)
                {
                    Card subcard = cardInfo.sourceSet.GetCard(cardInfo.abilities[i].cardRef);
                    if (subcard != null)
                    {
                        allcard = allcard + " " + subcard.cardInfo.name.ToLower() + " " +  subcard.cardInfo.typeRawStr.ToLower() + " " + subcard.cardInfo.keywordsStr.ToLower() + " " + subcard.cardInfo.abilitiesStr.ToLower() + " " + subcard.cardInfo.costRawStr.ToLower() + " " + subcard.cardInfo.category.ToLower();
                    }
                }
            }

            // Search terms are split on single spaces and all must be present (AND). Each is a
            // substring test, so "dra" matches "dragon". A double space yields an empty term,
            // which Contains always accepts.
            string[] tofind = searchFilter.text.ToLower().Split(' ');
            
            for (int i = 0; i < tofind.Length; i ++)
            {
                if (!allcard.Contains(tofind[i]))
                {
                    return false;
                }
            }
        }
        // Reached only if every active filter passed.
        return true;
    }

    /// <summary>
    /// Moves by whole pages. For example, with 10 per page, direction +1 takes offset 20 to 30, and
    /// -1 from 5 gives -5, which is clamped to 0. There is no upper clamp; past the end the page is
    /// simply empty.
    /// </summary>
    public void OffsetResults(int direction) 
    {
        // Uses the current page size, so if the size changed since the last move, the offset may
        // not be a multiple of it.
        listOffset = listOffset + (listCountPerPage * direction);
        if (listOffset <= 0) 
        {
            listOffset = 0;
        }
        ShowFilteredCards();
    }


    /// <summary>
    /// Shows the large hover view for a grid tile. The add and remove buttons stay hidden because
    /// this view does not act on deck rows.
    /// </summary>
    public void PopUpCard(MultiCardUIScript mcui) 
    {
        // The sort order is reset on the source tile before the popup takes over the display.
        mcui.ResetSortOrder();
        // The popup opens only if LoadCard reports success. It is loaded without UUIDs, so it
        // shows the card and level but not the owned copies.
        if (hoverCard.LoadCard(gc, MODULE.BUILD, mcui.originalCard.cardInfo, mcui.originalCard.level, null, null, null, true))
        {
            hoverPopup.SetActive(true);
            hoverButtonAdd.SetActive(false);
            hoverButtonRem.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the hover view for a deck row by ID, carrying the row's UUIDs.
    /// </summary>
    public void PopUpCardDeck(uint cardSetID, int level, List<string> uuids) 
    {
        // Looked up by ID because a deck row stores only the ID, not the CardInfo.
        CardInfo c = gc.LoadCardID(cardSetID);
        if (hoverCard.LoadCard(gc, MODULE.BUILD, c, level, uuids, null, null, true))
        {
            hoverPopup.SetActive(true);
            hoverButtonAdd.SetActive(false);
            hoverButtonRem.SetActive(false);
        }
    }

    /// <summary>
    /// Adds one copy to the deck. A matching row has its count raised within limits; otherwise a
    /// new row is created. Adding a reaper or orb first removes any existing reaper or orb rows.
    /// Returns false only for an ID that cannot be loaded.
    /// </summary>
    public bool AddCardToDeck(uint cardSetID, int level, List<string> uuids, bool sortNow = true) 
    {
        // The cached definitions are tried first, and a load is attempted only for IDs not yet
        // known.
        if (!gc.cardDefinitions.ContainsKey(cardSetID)) 
        {
            if (gc.LoadCardID(cardSetID).setCardID == 0)
            {
                Debug.Log("CardID was not found " + cardSetID.ToString());
                return false;
            }
        }

        RectTransform deckListParentRect = deckListParent.GetComponent<RectTransform>();
        ScrollRect deckListScrollRect = deckListView.GetComponent<ScrollRect>();

        bool found = false;

        // try and find the card to incrememnt the count if it is a reaper / orb
        for (int i = 0; i < deckList.Count; i ++) 
        {
            // The added card's info is reloaded on every pass of the loop, and the branch below
            // depends only on its category.
            CardInfo tc = gc.LoadCardID(cardSetID);
            // Adding a reaper or orb destroys every reaper or orb row found, so a deck holds a
            // single one. found is never set here, so a fresh row is always created for it below.
            if (tc.categoryID == TYPE.Reaper || tc.categoryID == TYPE.Orb)
            {
                CardInfo dc = gc.LoadCardID(deckList[i].cardID);
                if (dc.categoryID == TYPE.Reaper || dc.categoryID == TYPE.Orb)
                {
                    Destroy(deckList[i].gameObject);
                    deckList.RemoveAt(i);
                }
            } 
            else 
            {
                DeckCardItemScript existingCard = deckList[i];
                if (existingCard.cardID == cardSetID) 
                {
                    // At maxDeckCards the count stays as it is, but the row is still refreshed and
                    // found is set, so no duplicate row is created.
                    if (existingCard.cardCount < tc.maxDeckCards)
                    { // this is usefull
                        bool freeToAdd = false;
                        // An extra copy is backed if the card is shared and the count is 0, or if
                        // fewer copies are counted than owned UUIDs are known.
                        if (existingCard.cardCount == 0 && tc.shared)
                        {
                            // shared & 0
                            freeToAdd = true;
                        }
                        else if (existingCard.cardCount < uuids.Count)
                        {
                            // For example, a row with count 2 and 3 owned UUIDs can go to 3
                            // because a third copy is owned.
                            freeToAdd = true;
                        }
                            
                        if (freeToAdd)
                        {
                            existingCard.cardCount++;
                        }
                        else
                        {
                            // this should literraly never happen
                            if (gc.currentDeck != null)
                            {
                                // When the copy is not backed, the count still rises, but the
                                // current deck is flagged invalid until the server reply.
                                gc.currentDeck.account_deck_valid = "0";
                            }
                            existingCard.cardCount++;
                        }
                    }
                    RectTransform existingCardRect = existingCard.GetComponent<RectTransform>();
                    // Lets the row refresh its display after the count change.
                    existingCard.Changed();
                    found = true;
                    break;
                }
            }
        }

        // didnt find the card in the deck, let's create a new one
        if (!found) 
        {
            // we don't need to check the available card count, as if we are here, we know
            // that there is at least 1 card available
            CardInfo c = gc.LoadCardID(cardSetID);
            // Cards with maxDeckCards 0 are not deckable. For them no row is made, yet true is
            // still returned.
            if (c.maxDeckCards > 0) 
            {
                // first load the normal prefab
                GameObject deckCard = Instantiate(deckCardPrefab, deckListParent.transform);

                // grab data script and set it up 
                DeckCardItemScript dcis = deckCard.GetComponent<DeckCardItemScript>();

                // fix button scroll things
                dcis.cardCounterButton.GetComponent<FixScrollRect>().parentScrollRect = deckListView.GetComponent<ScrollRect>();
                // Both buttons of the row receive the list's ScrollRect and the row itself, so
                // drags on them can reach the deck list's scrolling.
                dcis.cardCounterButton.GetComponent<FixScrollRect>().parentCardDeckItem = dcis;
                dcis.cardNameButton.GetComponent<FixScrollRect>().parentScrollRect = deckListView.GetComponent<ScrollRect>();
                dcis.cardNameButton.GetComponent<FixScrollRect>().parentCardDeckItem = dcis;

                // cardcount / others
                RectTransform dcisRect = dcis.GetComponent<RectTransform>();
                // These fields are assigned before dcis.Init below, which works from them.
                dcis.gc = gc;
                dcis.dbs = this;
                // A new row always starts at 1, whatever the number of UUIDs passed in.
                dcis.cardCount = 1;
                dcis.maxDeck = c.maxDeckCards;
                dcis.level = level;
                // The UUIDs are copied into the row's own list. A null or empty list leaves the
                // row without owned copies.
                if (uuids != null && uuids.Count > 0) 
                {
                    dcis.UUIDs.AddRange(uuids);
                }
                dcis.cardName = c.name;
                dcis.cardCost = c.costStr;
                dcis.cardID = c.setCardID;
                dcis.convertedCost = c.convertedCost;
                dcis.fullCost = c.cost;

                // shuffle reaper at top
                if (c.categoryID == TYPE.Reaper || c.categoryID == TYPE.Orb) 
                {
                    // A reaper or orb goes to index 0 and the first sibling slot. Its cost fields
                    // are replaced: convertedCost becomes -10 and fullCost holds the harvest
                    // instead of the cost.
                    deckList.Insert(0, dcis);
                    dcis.isReaper = true;
                    dcis.convertedCost = -10;
                    dcis.fullCost = c.harvest;
                    deckCard.transform.SetSiblingIndex(0);
                } 
                else 
                {
                    deckList.Add(dcis);
                    dcis.isReaper = false;
                }

                // internal init
                dcis.Init();

                // LoadDeckConfirm passes false and sorts once after adding every card, which
                // avoids a sort for each card.
                if (sortNow) 
                {
                    // Actually reorder the list
                    deckList.Sort(new DeckCardItemScriptComparer());
                    // Sibling indices are aligned with the list order, so the on-screen order
                    // follows the comparer.
                    for (int i = 0; i < deckList.Count; i++)
                    {
                        deckList[i].transform.SetSiblingIndex(i);
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Empties the deck name and rows. Destroy is deferred, so the old children are still counted
    /// under deckListParent until the end of the frame.
    /// </summary>
    public void ResetDeck() 
    {
        deckName.text = "";
        deckList = new List<DeckCardItemScript>();
        for (int i = deckListParent.transform.childCount - 1; i >= 0; i--) 
        {
            Destroy(deckListParent.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Builds the card list from the deck rows, stores it on the current or a new DeckInfoClass,
    /// and posts SAVEDECK. The deck stays unconfirmed until SaveDeckCallback.
    /// </summary>
    public void SaveDeck() 
    {
        // The server is never sent an empty name.
        if (deckName.text == "")
        {
            deckName.text = "Untitled";
        }

        // Cleared so that a reaper from a previous save is not reused when this deck has none.
        reaper = null;
        // send it to the server
        List<string> uuids = new List<string>();
        List<string> supply = new List<string>();

        // The rows are read from the UI children, not from deckList, so the saved order is the
        // on-screen sibling order.
        for (int i = 0; i < deckListParent.transform.childCount; i ++) 
        {
            GameObject child = deckListParent.transform.GetChild(i).gameObject;
            DeckCardItemScript cardItem = child.GetComponent<DeckCardItemScript>();

            if (cardItem.isReaper)
            {
                reaper = cardItem;
            }


            // At most cardCount UUIDs are sent. For example, count 3 with 5 known UUIDs sends the
            // first 3, and count 3 with 2 UUIDs sends both.
            if (cardItem.cardCount >= cardItem.UUIDs.Count)
            {
                uuids.AddRange(cardItem.UUIDs);
            } 
            else 
            {
                for (int j = 0; j < cardItem.cardCount; j++)
                {
                    uuids.Add(cardItem.UUIDs[j]);
                }
            }


            // The copies not backed by a UUID are sent as plain card IDs. For example, count 3
            // with 1 UUID adds the ID twice to supply.
            int shareDeck = (int)cardItem.cardCount - (cardItem.UUIDs.Count);
            if (shareDeck > 0) 
            {
                for (int j = 0; j < shareDeck; j++) 
                {
                    supply.Add(cardItem.cardID.ToString());
                }
            }

        }

        // Comma-joined forms for the request arguments. The stored card list uses the JSON form
        // built below.
        string list = string.Join(",", uuids.ToArray());
        string extras = string.Join(",", supply.ToArray());

        // if current deck is real or a new one
        if (gc.decks.ContainsKey(gc.currentDeckId))
        {
            gc.decks[gc.currentDeckId].account_deck_name = deckName.text;

            string regularcards = "";
            if (uuids.Count > 0)
            {
                // UUIDs are quoted for the JSON array. For example, a and b become "a","b". An
                // empty list stays empty, so the result is [] and not [""].
                regularcards = "\"" + string.Join("\",\"", uuids.ToArray()) + "\"";
            }
            // Stored as {"uuids":[...],"ids":[...]}, the same shape LoadDeckConfirm parses, with
            // the IDs written as unquoted numbers.
            gc.decks[gc.currentDeckId].account_deck_cardlist = "{\"uuids\":[" + regularcards + "],\"ids\":[" + extras + "]}";
            if (reaper != null) 
            {
                gc.decks[gc.currentDeckId].account_deck_colors = GetDeckColor(reaper.cardID);
                gc.decks[gc.currentDeckId].account_deck_reaper = GetDeckReaper(reaper.cardID);
            } else 
            {
                // Without a reaper row, colour and reaper are derived from card ID 1001.
                gc.decks[gc.currentDeckId].account_deck_colors = GetDeckColor(1001);
                gc.decks[gc.currentDeckId].account_deck_reaper = GetDeckReaper(1001);
                
            }
            // currentDeck now refers to the dictionary entry itself, so the callback updates the
            // listed deck.
            gc.currentDeck = gc.decks[gc.currentDeckId];
        }
        else
        {
            // New Deck.

            DeckInfoClass newDeckInfo = new DeckInfoClass();
            // New deck: the same card list format as above is built for a fresh DeckInfoClass.
            string regularcards = "";
            if (uuids.Count > 0)
            {
                regularcards = "\"" + string.Join("\",\"", uuids.ToArray()) + "\"";
            }
            newDeckInfo.account_deck_cardlist = "{\"uuids\":[" + regularcards + "],\"ids\":[" + extras + "]}";
            // The id 0 and valid "0" hold until the server reply supplies the real id and the
            // verdict.
            newDeckInfo.account_deck_id = 0;
            newDeckInfo.account_deck_name = deckName.text;
            newDeckInfo.account_deck_valid = "0";
            if (reaper != null) 
            {
                newDeckInfo.account_deck_colors = GetDeckColor(reaper.cardID);
                newDeckInfo.account_deck_reaper = GetDeckReaper(reaper.cardID);
            } else 
            {
                newDeckInfo.account_deck_colors = GetDeckColor(1001);
                newDeckInfo.account_deck_reaper = GetDeckReaper(1001);
                
            }
            gc.currentDeck = newDeckInfo;
            // A deck id of 0 is sent as "did", and SaveDeckCallback replaces it with the id the
            // server returns.
            gc.currentDeckId = 0;
        }

        Dictionary<string, string> args = new Dictionary<string, string>();
        // The request carries the player's public key and the current deck fields. dlist and
        // dextra are the comma-joined lists.
        args.Add("pk", gc.checkpoint.playerPublicKey);

        args.Add("did", gc.currentDeckId.ToString());
        args.Add("dname", gc.currentDeck.account_deck_name);
        args.Add("dcolor", gc.currentDeck.account_deck_colors);
        args.Add("dreaper", gc.currentDeck.account_deck_reaper.ToString());
        args.Add("dlist", list);
        args.Add("dextra", extras);
        // The reply arrives in SaveDeckCallback, which also switches back to the deck select
        // screen on success.
        gc.SendWebServerMessage("SAVEDECK", args, SaveDeckCallback);
    }

    /// <summary>
    /// Expects "FAILED" or three space-separated parts: a status, a comma-separated cause list, and
    /// the deck id. Every failure path marks the deck invalid and keeps this screen open.
    /// </summary>
    void SaveDeckCallback(string args) 
    {
        if (args == "FAILED") 
        {
            Debug.Log("Failed to save deck...");
            gc.currentDeck.account_deck_valid = "0";
            return;
        }

        // Split on spaces, so a cause list containing a space would produce more than three parts
        // and be rejected.
        string[] parts = args.Split(' ');
        // should be 3
        if (parts.Length != 3) 
        {
            Debug.Log("Wrong deck reply status " + args);
            gc.currentDeck.account_deck_valid = "0";
            return;
        }

        uint newDeckId = 0;
        // A failed parse leaves 0, which the next check treats as an error.
        uint.TryParse(parts[2], out newDeckId);

        if (newDeckId == 0)
        {
            Debug.Log("Deck ID is 0... " + args);
            gc.currentDeck.account_deck_valid = "0";
            return;
        }

        // ILLEGAL still saves the deck. Only its state and valid flag differ from LEGAL.
        if (parts[0] == "ILLEGAL")
        {
            Debug.Log("DECK IS ILLEGAL FOR PLAY! Cause : " + parts[1]);
            List<string> causes = new List<string>(parts[1].Split(','));
            if (causes.Contains("INVNFTS")) 
            {
                // Invalid UUIDs prompt a library resync, since the local checkpoint may be stale.
                gc.checkpoint.ResyncBlockchain();
                gc.currentDeck.account_deck_state = "Illegal card UUIDs, triggered a resync of your library...";
            }
            else
            {
                gc.currentDeck.account_deck_state = "Deck is illegal for play. Cause : " + parts[1];
            } 
            gc.currentDeck.account_deck_valid = "0";
        }
        else if (parts[0] == "LEGAL")
        {
            // Any status other than ILLEGAL or LEGAL leaves the state and valid flag as they were.
            Debug.Log("Deck is legal");
            gc.currentDeck.account_deck_state = "";
            gc.currentDeck.account_deck_valid = "1";
        }

        // The server's id is adopted in both places even for an illegal deck.
        gc.currentDeckId = newDeckId;
        gc.currentDeck.account_deck_id = newDeckId;
        // Only a deck not yet in the dictionary gets a new tile on the deck select screen.
        // Existing tiles are not refreshed here.
        if (!gc.decks.ContainsKey(newDeckId))
        {
            gc.decks.Add(gc.currentDeckId, gc.currentDeck);
            DeckSelectScript d = gc.deckSelectScreen.GetComponent<DeckSelectScript>();
            GameObject deckItemGO = Instantiate(d.deckPrefab, d.playerDeckView.transform);
            DeckScript newDeckScript = deckItemGO.GetComponent<DeckScript>();
            newDeckScript.deckInfo = gc.currentDeck;
            newDeckScript.deckNameText.text = gc.currentDeck.account_deck_name;
            // The layout is rebuilt immediately so the new tile is placed before the screen switch
            // below.
            LayoutRebuilder.ForceRebuildLayoutImmediate(d.playerDeckView.GetComponent<RectTransform>());
        }
        
        // Control returns to deck selection only when the save produced a valid id.
        gc.deckSelectScreen.SetActive(true);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the rows from a stored card list. It resolves each UUID to an owned copy, turns
    /// each extra ID into an unused owned copy when one exists, then adds every card unsorted and
    /// sorts once at the end.
    /// </summary>
    public void LoadDeckConfirm(DeckInfoClass deckInfo) 
    {
        // The JSON is parsed into an array, and only the first element is used.
        DeckData[] dd = JsonHelper.FromJson<DeckData>(deckInfo.account_deck_cardlist);
        if (dd == null) 
        {
            Debug.Log("Deck is null " + deckInfo.account_deck_cardlist);
            return;
        }
        List<string> uuids;
        // A missing or empty uuids array gives an empty list, so a deck made only of IDs still
        // loads.
        if (dd[0].uuids != null && dd[0].uuids.Length > 0) 
        {
            uuids = new List<string>(dd[0].uuids);
        } 
        else 
        {
            uuids = new List<string>();
        }

        List<RNFT> cards = new List<RNFT>();
        for (int i = 0; i < uuids.Count; i++) 
        {
            // A UUID no longer found in the checkpoint is logged and dropped, so the loaded deck
            // can be smaller than the saved one.
            RCard rc = gc.checkpoint.FindCard(uuids[i]);
            if (rc == null) 
            {
                Debug.Log("there are some errors in this deck, resave it afterward? Bad library sync?");
            }
            else 
            {
                cards.Add(rc.nft);
            }
        }

        // reset extra cards from ids list
        List<uint> extras = new List<uint>(dd[0].ids);
        // try and find them from the uuids list on the checkpoint
        for (int i = 0; i < extras.Count; i ++) 
        {
            // Starts as an RNFT carrying only the ID, with an empty UUID and level 0. It is
            // replaced by an owned copy whose UUID is not yet taken.
            RNFT n = new RNFT(RTYPE.R_CARD, "", extras[i], 0, 0, 0, "", "");
            // find in current checkpoint ids that is not already used
            List<RCard> rc = gc.checkpoint.FindAllCards(extras[i], -1);
            // Each copy found is added to uuids, so two extras with the same ID claim two
            // different owned copies when available.
            for (int j = 0; j < rc.Count; j ++) 
            {
                if (!uuids.Contains(rc[j].nft.UUID))
                {
                    uuids.Add(rc[j].nft.UUID);
                    n = rc[j].nft;
                    break;
                }
            }
            // An ID with no free owned copy is still added with an empty UUID and level 0.
            cards.Add(n);
        }

        // Set before the rows are built so that later saves target this deck's id.
        gc.currentDeckId = deckInfo.account_deck_id;

        deckName.text = deckInfo.account_deck_name;
        for (int i = 0; i < cards.Count; i++) 
        {
            CardInfo c = gc.LoadCardID(cards[i].ID);
            // An empty UUID marks a copy with no owned UUID.
            bool u = cards[i].UUID != "";
            List<string> us = new List<string>();
            if (u) 
            {
                us.Add(cards[i].UUID);
            }

            // Load all UUIDs baed on cardsetid to allow swap to other uuids on the fly during editing
            // goes through checkpoint and add only the ones that are mine
            List<string> uuds = new List<string>();
            // The deck's own copies of this card ID come first, so saving sends them again.
            for (int j = 0; j < cards.Count; j ++) 
            {
                if (cards[j].ID == cards[i].ID && cards[j].UUID != "")
                {
                    uuds.Add(cards[j].UUID);
                }
            }
            // All other owned copies of this card ID are handed over, so the count can later rise
            // up to the number owned.
            for (int j = 0; j < gc.checkpoint.checkpoint.myCards.Count; j ++) 
            {
                if (gc.checkpoint.checkpoint.myCards[j].nft.ID == cards[i].ID && !uuds.Contains(gc.checkpoint.checkpoint.myCards[j].nft.UUID))
                {
                    uuds.Add(gc.checkpoint.checkpoint.myCards[j].nft.UUID);
                }
            }
            // Repeated IDs reach the existing-row path in AddCardToDeck and raise that row's
            // count. Rows are matched by ID only, so the level of the first copy added is the one
            // the row keeps.
            AddCardToDeck(cards[i].ID, cards[i].level, uuds, false);  
        }

        // The single deferred sort for the whole load, with sibling indices synced as in
        // AddCardToDeck.
        deckList.Sort(new DeckCardItemScriptComparer());
        for (int i = 0; i < deckList.Count; i++)
        {
            deckList[i].transform.SetSiblingIndex(i);
        }
        // The canvases are updated first so the layout settles before the list is scrolled back to
        // the top.
        Canvas.ForceUpdateCanvases();
        deckListParent.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
    }

    public void OnImportDeckString() 
    {
    }
    /// <summary>
    /// Applies the slider scale to the grid and all tiles, persists it for Init, and recomputes how
    /// many tiles fit.
    /// </summary>
    public void SaveListSize () 
    {
        float deckListSize = scaleSlider.value;
        // The base cell is 180x252. For example, a slider value of 0.5 gives 90x126 and 1.5 gives
        // 270x378.
        Vector2 ndSize = new Vector2(180.0f * deckListSize, 252.0f * deckListSize);
        cardListParent.GetComponent<GridLayoutGroup>().cellSize = ndSize;
        for (int i = cardListParent.transform.childCount - 1; i >= 0; i--) 
        {
            GameObject c = cardListParent.transform.GetChild(i).gameObject;
            MultiCardUIScript mcui = c.GetComponent<MultiCardUIScript>();
            // Tiles without MultiCardUIScript are scaled directly, since they have no scale
            // target.
            if (mcui)
            {
                mcui.scaleGoal = Vector3.one * deckListSize;
                mcui.transform.localScale = mcui.scaleGoal;
            }
            else
            {
                c.transform.localScale = Vector3.one * deckListSize;
            }
        }

        // This is the key Init reads, so the size survives restarts.
        PlayerPrefs.SetFloat("deckListSize", deckListSize);
        // The smaller or larger cells change the page capacity, and RefreshListSize re-lists if it
        // differs.
        RefreshListSize();
    }



    /// <summary>
    /// A click on this object's own background clears the selection and hides the popup.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        // Detect if clicked on background

        Defocus();
    }

    /// <summary>
    /// Clears both focus references and hides the hover popup. The deck row itself is not told to
    /// defocus here.
    /// </summary>
    public void Defocus() 
    {
        currentSelection = null;
        currentItem = null;
        hoverPopup.SetActive(false);
    }

    /// <summary>
    /// Handles the cancel key in priority order. An active selection blocks it, a focused deck row
    /// is defocused, any open popup or overlay screen blocks it, and otherwise the view returns to
    /// deck selection.
    /// </summary>
    public void OnCancelEvent() {
        // Detect if escape pressed

        if (currentSelection != null)
        {
            return;
        }
        if (currentItem != null)
        {
            hoverPopup.SetActive(false);
            currentItem.Defocus();
            currentItem = null;
            return;
        }
        // Closing is refused while any of these screens is visible, so cancel never leaves an
        // overlay stranded over the deck select screen.
        if (hoverPopup.gameObject.activeSelf || gc.cardsScreen.activeSelf || gc.unlockScreen.activeSelf || gc.keyScreen.gameObject.activeSelf || gc.depositScreen.activeSelf || gc.withdrawScreen.activeSelf || gc.sendScreen.activeSelf || gc.packScreen.activeSelf)
        {
            return;
        }
        

        gc.deckSelectScreen.SetActive(true);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Raises the count of the focused deck row. It does nothing when no row is focused.
    /// </summary>
    public void AddCurrentCard() 
    {
        if (currentItem == null)
        {
            return;
        }

        currentItem.IncreaseCount();

    }

    /// <summary>
    /// Lowers the count of the focused deck row. It does nothing when no row is focused.
    /// </summary>
    public void DelCurrentCard() 
    {
        if (currentItem == null)
        {
            return;
        }

        currentItem.DecreaseCount();
    }


    /// <summary>
    /// Derives the deck's colour code from the reaper's harvest: the symbols of each distinct
    /// resource, without "%". Gold is returned only when the reaper yields no other resource.
    /// </summary>
    public string GetDeckColor(uint reaper) 
    {
        // Reaper 0 returns "G" without loading any card.
        if (reaper == 0) 
        {
            // Free - No Cost
            return "G";
        }
        // Gold is seeded first so that a reaper with no harvest still yields a colour.
        List<RESSOURCE> colors = new List<RESSOURCE>();
        colors.Add(RESSOURCE.GOLD);
        CardInfo reaperInfo = gc.LoadCardID(reaper);
        if (reaperInfo != null)
        {
            for (int i = 0; i < reaperInfo.harvest.Count; i ++)
            {
                // Multi-resource harvest types are split into single resources, and each distinct
                // one is added once.
                List<RESSOURCE> split = Card.SplitMultiRessource(reaperInfo.harvest[i].type);
                for (int j = 0; j < split.Count; j ++)
                {
                    if (!colors.Contains(split[j]))
                    {
                        colors.Add(split[j]);
                    }
                }
            }
        }

        // If anything besides Gold was collected, Gold is dropped. For example, harvest resources
        // P and Q give the symbols of P and Q only, while no harvest gives Gold alone.
        if (colors.Count != 1) 
        {
            colors.RemoveAt(0);
        }
        
        string retstr = "";
        for (int i = 0; i < colors.Count; i ++) 
        {
            retstr = retstr + Card.ConvertTypeToSymbol(colors[i]).Replace("%","");
        }
        
        return retstr;
    }

    /// <summary>
    /// Returns the setCardID of the loaded reaper card, or 0 for reaper 0.
    /// </summary>
    public uint GetDeckReaper(uint reaper) 
    {
        uint r = 0;
        if (reaper != 0) 
        {
            r = gc.LoadCardID(reaper).setCardID;
        }
        return r;
    }
}

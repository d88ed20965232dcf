/*
 * Drives the collection screen: it turns the text of several dropdowns, a toggle and a search box
 * into filter values, asks gc.checkpoint for owned items, sell offers and buy demands per set and
 * level, and creates one paged list entry per matching pack or card. ShowFilteredCollection is the
 * single rebuild path, and the filter handlers, paging and size slider reset or move listOffset
 * before calling it. FixedUpdate recomputes through RefreshListSize how many entries fit, and that
 * triggers a rebuild whenever the number changes. Selecting an entry opens the action popup, and
 * while it is open the per-step refresh is skipped.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using Michsky.MUIP;
using UnityEngine.Serialization;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Implements IPointerClickHandler so that a click on this object clears the card and pack
/// selection.
/// </summary>
public class CollectionScript : MonoBehaviour, IPointerClickHandler
{
	[FormerlySerializedAs("gameController")]
	public GameControllerScript gc;
	public ActionScript actionScript;
	public RawImage bg;
	public Text title;

	/// <summary>
	/// Number of list entries skipped before the current page, counted over packs first and then
	/// cards, in the order ShowFilteredCollection visits them.
	/// </summary>
	public int listOffset;
	/// <summary>
	/// How many entries fit on the current page, recomputed by RefreshListSize and kept at 1 or
	/// more.
	/// </summary>
	public int listCountPerPage;
	/// <summary>
	/// Page size from the previous refresh, so the list is rebuilt only when the size actually
	/// changes.
	/// </summary>
	public int oldListCountPerPage;
	public Button prevButton;
	public Button nextButton;
	public GameObject tutorialScreen;
	public GameObject buyPackButton;
	public GameObject listCardPrefab;
	public GameObject listPackPrefab;
	public GameObject buySellPrefab;

	public MultiCardUIScript currentCardSelection;
	public PackUIScript currentPackSelection;
	[Space(15)]
	public Dropdown marketFilter;
	/// <summary>
	/// itemFilter, typeFilter, ressourceFilter, rarityFilterID and levelFilterID are derived again
	/// from the dropdown text at the start of every ShowFilteredCollection, so the dropdowns decide
	/// their values.
	/// </summary>
	public MARKET itemFilter;
	public InputField searchFilter;
	public Dropdown setsFilter;
	public Dropdown cardFilter;
	public TYPE typeFilter;
	public Dropdown colorFilter;
	public RESSOURCE ressourceFilter;
	public Dropdown rarityFilter;
	public RARITY rarityFilterID;
	public Dropdown levelFilter;
	public int levelFilterID;
	public Toggle allToggle;
	/// <summary>
	/// Mirrors allToggle; when true, entries with nothing owned, offered or demanded are listed
	/// too.
	/// </summary>
	public bool showAll;
	[Space(15)]
	public GameObject noResults;
	public GameObject dblClkInfo;
	public GameObject cardListParent;
	public ScrollRect cardListScrollRect;
	public GameObject actionPopup;
	public Slider scaleSlider;

	public void Init()
	{
		dblClkInfo.SetActive(false);

		ShowTutorialScreen();

		// The slider value is kept between sessions; SaveListSize writes it under the same key.
		if(PlayerPrefs.HasKey("collectionListSize"))
		{
			scaleSlider.value = PlayerPrefs.GetFloat("collectionListSize");
		}
		else
		{
			scaleSlider.value = 1.0f;
		}

		typeFilter = TYPE.Reaper;
		ressourceFilter = RESSOURCE.GOLD;
		allToggle.isOn = false;
		showAll = false;
		listOffset = 0;
		// Index 0 of the set dropdown is always "All sets", which ShowFilteredCollection matches
		// by text to search every set; the other options are set names in gc.allSets order.
		List<string> setList = new List<string>();
		setList.Add("All sets");
		for(int i = 0; i < gc.allSets.Count; i++)
		{
			setList.Add(gc.allSets[i].setName);
		}
		setsFilter.ClearOptions();
		setsFilter.AddOptions(setList);
		setsFilter.value = 0;
		// Called directly so listCountPerPage is computed before the first listing; it skips that
		// work if the action popup is still open, because the popup is only closed at the end of
		// Init.
		FixedUpdate();

		ShowFilteredCollection();

		// Closing the popup last leaves the screen with no action popup after the first listing.
		MessageBoxCancel();
	}

	public void FixedUpdate()
	{
		// While the action popup is open, sizing and button state are frozen, so the list under
		// the popup is not rebuilt.
		if(actionPopup.activeSelf)
		{
			return;
		}

		RefreshListSize();

		// The previous button is hidden only on the first page; the next button is handled inside
		// ShowFilteredCollection.
		if(listOffset == 0)
		{
			prevButton.gameObject.SetActive(false);
		}
		else
		{
			prevButton.gameObject.SetActive(true);
		}

		// The double-click hint is shown exactly when there are results.
		if(noResults.activeSelf)
		{
			dblClkInfo.SetActive(false);
		}
		else
		{
			dblClkInfo.SetActive(true);
		}
	}

	public void RefreshListSize()
	{
		// Capacity uses the rect of the list's parent and the grid's cell size, spacing and
		// padding. Example: a 1000x600 area with 10 padding on each side, 180x252 cells and 20x20
		// spacing gives floor(980/200)=4 columns and floor(580/272)=2 rows, so 8 entries.
		Vector2 listSize = cardListParent.transform.parent.GetComponent<RectTransform>().rect.size;
		GridLayoutGroup glg = cardListParent.GetComponent<GridLayoutGroup>();
		Vector2 itemSize = glg.cellSize;
		Vector2 paddingSize = glg.spacing;
		RectOffset padding = glg.padding;
		int widthPerPage = Mathf.FloorToInt((listSize.x - padding.left - padding.right) / (itemSize.x + paddingSize.x));
		int heightPerPage = Mathf.FloorToInt((listSize.y - padding.top - padding.bottom) / (itemSize.y + paddingSize.y));

		listCountPerPage = widthPerPage * heightPerPage;
		// In the pack views the first page gives up one slot, matching the buyPackButton that
		// ShowFilteredCollection shows only at listOffset 0; in the example above that page holds
		// 7. itemFilter here still holds the value from the last rebuild.
		if(itemFilter == MARKET.MYPACKSCARDS || itemFilter == MARKET.MYPACKS || itemFilter == MARKET.MYBIDS)
		{
			if(listOffset == 0)
			{
				listCountPerPage -= 1;
			}
		}

		// A floor of 1 keeps paging moving when the area is smaller than one cell.
		if(listCountPerPage <= 0)
		{
			listCountPerPage = 1;
		}

		// Paging off the first page in a pack view also changes the size (7 to 8 in the example),
		// which causes a second rebuild here.
		if(listCountPerPage != oldListCountPerPage)
		{
			ShowFilteredCollection();
		}

		oldListCountPerPage = listCountPerPage;
	}

	/// <summary>
	/// Returns to the first page because the number of results changes.
	/// </summary>
	public void ToggleAll()
	{
		listOffset = 0;
		showAll = allToggle.isOn;
		ShowFilteredCollection();
	}

	public void ShowFilteredCollection()
	{
		// Every child except the first is removed; DestroyImmediate lowers childCount at once, so
		// new entries are appended right after the kept child.
		for(int i = cardListParent.transform.childCount - 1; i >= 1; i--)
		{
			DestroyImmediate(cardListParent.transform.GetChild(i).gameObject);
		}
		// Shown at the start and hidden only at the end of the method; the early return on an
		// overfull page leaves it visible, so Next appears only when more entries exist.
		nextButton.gameObject.SetActive(true);

		// Dropdown text not matched below means the combined packs-and-cards view.
		itemFilter = MARKET.MYPACKSCARDS;
		string itemFilterStr = marketFilter.options[marketFilter.value].text;
		if(itemFilterStr == "My Packs")
		{
			itemFilter = MARKET.MYPACKS;
		}
		else if(itemFilterStr == "My Cards")
		{
			itemFilter = MARKET.MYCARDS;
		}
		else if (itemFilterStr == "My Store")
		{
			itemFilter = MARKET.MYSTORE;
		}
		else if (itemFilterStr == "My Bids")
		{
			itemFilter = MARKET.MYBIDS;
		}

		// The buy-pack button appears only on the first page of the pack views, which is why
		// RefreshListSize reserves a slot there.
		if(itemFilter == MARKET.MYPACKSCARDS || itemFilter == MARKET.MYPACKS || itemFilter == MARKET.MYBIDS)
		{
			if(listOffset == 0)
			{
				buyPackButton.SetActive(true);
			}
			else
			{
				buyPackButton.SetActive(false);
			}
		}
		else
		{
			buyPackButton.SetActive(false);
		}

		// -1 means every level; unmatched text falls back to level 0.
		levelFilterID = 0;
		string levelFilterStr = levelFilter.options[levelFilter.value].text;
		if(levelFilterStr == "No Upgrade")
		{
			levelFilterID = 0;
		}
		else if(levelFilterStr == "Upgrade 1")
		{
			levelFilterID = 1;
		}
		else if(levelFilterStr == "Upgrade 2")
		{
			levelFilterID = 2;
		}
		else if(levelFilterStr == "Upgrade 3")
		{
			levelFilterID = 3;
		}
		else if(levelFilterStr == "Any Upgrade")
		{
			levelFilterID = -1;
		}

		// TYPE.None turns off the category check in MatchesFilters; "Orbs / Reapers" maps to
		// TYPE.Orb alone.
		string cardFilterStr = cardFilter.options[cardFilter.value].text;
		if(cardFilterStr == "Any Category")
		{
			typeFilter = TYPE.None;
		}
		else if(cardFilterStr == "Orbs / Reapers")
		{
			typeFilter = TYPE.Orb;
		}
		else if(cardFilterStr == "Allies")
		{
			typeFilter = TYPE.Ally;
		}
		else if(cardFilterStr == "Constructs")
		{
			typeFilter = TYPE.Construct;
		}
		else if(cardFilterStr == "Equipments")
		{
			typeFilter = TYPE.Equipment;
		}
		else if(cardFilterStr == "Modifiers")
		{
			typeFilter = TYPE.Modifier;
		}
		else if(cardFilterStr == "Actions")
		{
			typeFilter = TYPE.Action;
		}
		else if(cardFilterStr == "Items")
		{
			typeFilter = TYPE.Item;
		}
		else
		{
			typeFilter = TYPE.None;
		}

		// RESSOURCE.INVALID turns off the color check; the Gold Only and Contains options are
		// interpreted by MatchesFilters.
		string colorFilterStr = colorFilter.options[colorFilter.value].text;
		if(colorFilterStr == "Any Color")
		{
			ressourceFilter = RESSOURCE.INVALID;
		}
		else if(colorFilterStr == "Gold Only")
		{
			ressourceFilter = RESSOURCE.GOLD;
		}
		else if (colorFilterStr == "Contains Blue")
		{
			ressourceFilter = RESSOURCE.MACHINES;
		}
		else if (colorFilterStr == "Contains Yellow")
		{
			ressourceFilter = RESSOURCE.ENERGY;
		}
		else if (colorFilterStr == "Contains Black")
		{
			ressourceFilter = RESSOURCE.ABYSS;
		}
		else if (colorFilterStr == "Contains Red")
		{
			ressourceFilter = RESSOURCE.BLOOD;
		}
		else if (colorFilterStr == "Contains Purple")
		{
			ressourceFilter = RESSOURCE.DREAM;
		}
		else if (colorFilterStr == "Contains X")
		{
			ressourceFilter = RESSOURCE.ANY;
		}
		else
		{
			ressourceFilter = RESSOURCE.INVALID;
		}

		// RARITY.LAST stands for any rarity.
		string rarityFilterStr = rarityFilter.options[rarityFilter.value].text;
		if(rarityFilterStr == "Common")
		{
			rarityFilterID = RARITY.COMMON;
		}
		else if(rarityFilterStr == "Uncommon")
		{
			rarityFilterID = RARITY.UNCOMMON;
		}
		else if(rarityFilterStr == "Rare")
		{
			rarityFilterID = RARITY.RARE;
		}
		else if(rarityFilterStr == "Special")
		{
			rarityFilterID = RARITY.SPECIAL;
		}
		else
		{
			rarityFilterID = RARITY.LAST;
		}

		// A named set is matched on setName, first match only; if no name matches, the list stays
		// empty and no entries are produced.
		List<CardSet> searchSetList = new List<CardSet>();
		string selectedSetFilterStr = setsFilter.options[setsFilter.value].text;
		if (selectedSetFilterStr == "All sets")
		{
			searchSetList.AddRange(gc.allSets);
		}
		else
		{
			for (int i = 0; i < gc.allSets.Count; i++)
			{
				if(gc.allSets[i].setName == selectedSetFilterStr)
				{
					searchSetList.Add(gc.allSets[i]);
					break;
				}
			}
		}

		// count numbers every qualifying entry across sets, levels, packs and then cards, and an
		// entry is built only when listOffset < count <= listOffset + listCountPerPage. Example:
		// offset 7 and page size 8 build entries 8 through 15, and reaching entry 16 returns
		// early.
		int count = 0;

		noResults.SetActive(false);

		for(int s = 0; s < searchSetList.Count; s++)
		{
			// Pack entries come first and exist in every view except My Cards.
			if(itemFilter == MARKET.MYPACKSCARDS || itemFilter == MARKET.MYPACKS || itemFilter == MARKET.MYSTORE || itemFilter == MARKET.MYBIDS)
			{
				List<RPack> packList = new List<RPack>();
				// The three lookups are per set and already narrowed by levelFilterID; the level
				// loop below still splits them so that each level gets its own entry.
				packList = gc.checkpoint.FindAllPacks(searchSetList[s].setID, levelFilterID);
				List<ROffer> offerPackList = new List<ROffer>();
				offerPackList = gc.checkpoint.FindAllOfferPacks(searchSetList[s].setID, levelFilterID);
				List<RDemand> demandPackList = new List<RDemand>();
				demandPackList = gc.checkpoint.FindAllDemandPacks(searchSetList[s].setID, levelFilterID);
				for (int level = 0; level <= gc.maxLevel; level++)
				{
					if(levelFilterID == -1 || level == levelFilterID)
					{
						List<string> packUUIDs = new List<string>();
						// Owned packs count only in My Packs and the combined view.
						if(itemFilter != MARKET.MYBIDS && itemFilter != MARKET.MYSTORE)
						{
							for (int c = 0; c < packList.Count; c++)
							{
								if(packList[c].nft.level == level)
								{
									packUUIDs.Add(packList[c].nft.UUID);
								}
							}
						}

						List<string> sellingPackUUIDs = new List<string>();
						// Packs on sale are skipped only in My Bids; they also go into packUUIDs,
						// so the entry's full list includes them.
						if (itemFilter != MARKET.MYBIDS)
						{
							for (int c = 0; c < offerPackList.Count; c++)
							{
								if(offerPackList[c].pack.nft.level == level)
								{
									sellingPackUUIDs.Add(offerPackList[c].pack.nft.UUID);
									packUUIDs.Add(offerPackList[c].pack.nft.UUID);
								}
							}
						}

						List<string> buyingPackUUIDs = new List<string>();
						// Demands carry no UUID of their own, so a key
						// "DEMANDPACK:amount,ID,level" is built and put in both the buying list
						// and the full list; My Store leaves demands out.
						if (itemFilter != MARKET.MYSTORE)
						{
							for (int c = 0; c < demandPackList.Count; c++)
							{
								if (demandPackList[c].nft.level == level)
								{
									string uuid = "DEMANDPACK:" + demandPackList[c].amount.ToString() + "," + demandPackList[c].nft.ID.ToString() + "," + demandPackList[c].nft.level.ToString();
									buyingPackUUIDs.Add(uuid);
									packUUIDs.Add(uuid);
								}
							}
						}

                        // With showAll on, a level with nothing owned, offered or demanded still
                        // takes a slot.
                        if (packUUIDs.Count + sellingPackUUIDs.Count + buyingPackUUIDs.Count > 0 || showAll)
						{
							count++;
							if (count > (listOffset + listCountPerPage))
							{
								//Early exit, no need to process anymore
								return;
							}
							else if (count > listOffset)
							{
								GameObject packObj = Instantiate(listPackPrefab, cardListParent.transform);
								PackUIScript puis = packObj.GetComponent<PackUIScript>();
								puis.LoadPackInfo(gc, searchSetList[s].setID, level, packUUIDs, sellingPackUUIDs, buyingPackUUIDs);
								puis.module = MODULE.COLLECTION;
								FixScrollRect fsc = packObj.GetComponent<FixScrollRect>();
								fsc.parentScrollRect = cardListScrollRect;
								fsc.parentPackUIItem = puis;
								puis.transform.localScale = Vector3.one;
								// The entry root stays at unit scale, and the slider scale is
								// applied to its packScale child.
								puis.scaleGoal = Vector3.one * scaleSlider.value;
								puis.packScale.transform.localScale = puis.scaleGoal;

								// The buy/sell overlay is added only when there are offers or
								// demands; child 0 is hidden when nothing is on sale and child 1
								// when nothing is demanded.
								if (sellingPackUUIDs.Count > 0 || buyingPackUUIDs.Count > 0)
								{
									GameObject buySellObj = Instantiate(buySellPrefab, packObj.transform);
									buySellObj.transform.localScale = puis.scaleGoal;
									buySellObj.transform.localPosition = new Vector3(0, 0, buySellObj.transform.localPosition.z);
									if (sellingPackUUIDs.Count == 0)
									{
										buySellObj.transform.GetChild(0).gameObject.SetActive(false);
									}
									if (buyingPackUUIDs.Count == 0)
									{
										buySellObj.transform.GetChild(1).gameObject.SetActive(false);
									}
								}
							}
						}
					}
				}
            }
		}

		for(int s = 0; s < searchSetList.Count; s++)
		{
			// Card entries appear in every view except My Packs and are counted after all pack
			// entries, so card pages follow pack pages.
			if(itemFilter == MARKET.MYPACKSCARDS || itemFilter == MARKET.MYCARDS || itemFilter == MARKET.MYSTORE || itemFilter == MARKET.MYBIDS)
			{
				// Card IDs are walked over each set's inclusive range, setMinRange to setMaxRange.
				for (uint i = searchSetList[s].setMinRange; i <= searchSetList[s].setMaxRange; i++)
				{
					CardInfo c = gc.LoadCardID(i);

					if (c.setCardID == 0 || c.maxDeckCards == 0) {
						continue;
					}

					List<RCard> cardList = new List<RCard>();
					List<ROffer> offerCardList = new List<ROffer>();
					List<RDemand> demandCardList = new List<RDemand>();
					// Owned cards are fetched only for My Cards and the combined view; offers and
					// demands are always fetched and then filtered by view below, by the same
					// rules as for packs.
					if (itemFilter == MARKET.MYPACKSCARDS || itemFilter == MARKET.MYCARDS)
					{
						cardList = gc.checkpoint.FindAllCards(i, levelFilterID);
					}
					offerCardList = gc.checkpoint.FindAllOfferCards(i, levelFilterID);
					demandCardList = gc.checkpoint.FindAllDemandCards(i, levelFilterID);
					for (int level = 0; level <= gc.maxLevel; level++)
					{
						if (levelFilterID == -1 || level == levelFilterID)
						{
							List<string> ownedUUIDs = new List<string>();
							if(itemFilter != MARKET.MYBIDS && itemFilter != MARKET.MYSTORE)
							{
								for (int d = 0; d < cardList.Count; d++)
								{
									if (cardList[d].nft.level == level)
									{
										ownedUUIDs.Add(cardList[d].nft.UUID);
									}
								}
							}

							List<string> sellingUUIDs = new List<string>();
							if (itemFilter != MARKET.MYBIDS)
							{
								for (int d = 0; d < offerCardList.Count; d++)
								{
									if (offerCardList[d].card.nft.level == level)
									{
										sellingUUIDs.Add(offerCardList[d].card.nft.UUID);
										ownedUUIDs.Add(offerCardList[d].card.nft.UUID);
									}
								}
							}

							List<string> buyingUUIDs = new List<string>();
							if (itemFilter != MARKET.MYSTORE)
							{
								for (int d = 0; d < demandCardList.Count; d++)
								{
									if (demandCardList[d].nft.level == level)
									{
										// Same kind of demand key as for packs, with a DEMANDCARD
										// prefix.
										string uuid = "DEMANDCARD:" + demandCardList[d].amount.ToString() + "," + demandCardList[d].nft.ID.ToString() + "," + demandCardList[d].nft.level.ToString();
										buyingUUIDs.Add(uuid);
										ownedUUIDs.Add(uuid);
									}
								}
							}

							if (ownedUUIDs.Count + sellingUUIDs.Count + buyingUUIDs.Count > 0 || showAll)
							{
								// Only cards pass through MatchesFilters, so pack entries ignore
								// the category, color, rarity and search filters; count rises only
								// for matching cards.
								if (MatchesFilters(c))
								{
									count++;
									if (count > (listOffset + listCountPerPage))
									{
										//Early exit, no need to process anymore
										return;
									}
									else if (count > listOffset)
									{
										GameObject cardObj = Instantiate(listCardPrefab, cardListParent.transform);
										MultiCardUIScript mcui = cardObj.GetComponent<MultiCardUIScript>();
										mcui.scaleGoal = Vector3.one * scaleSlider.value;
										mcui.transform.localScale = mcui.scaleGoal;
										mcui.LoadCard(gc, MODULE.COLLECTION, c, level, ownedUUIDs, sellingUUIDs, buyingUUIDs, true);

										if (sellingUUIDs.Count > 0 || buyingUUIDs.Count > 0)
										{
											GameObject buySellObj = Instantiate(buySellPrefab, cardObj.transform);
											buySellObj.transform.localScale = mcui.scaleGoal;
											buySellObj.transform.localPosition = new Vector3(0, 0, buySellObj.transform.localPosition.z);
											if (sellingUUIDs.Count == 0)
											{
												buySellObj.transform.GetChild(0).gameObject.SetActive(false);
											}
											if (buyingUUIDs.Count == 0)
											{
												buySellObj.transform.GetChild(1).gameObject.SetActive(false);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		// count covers every qualifying entry seen, not only those on the current page.
		if (count == 0)
		{
			noResults.SetActive(true);
		}

		nextButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Search and dropdown edits both return to the first page before rebuilding.
	/// </summary>
	public void SearchFilterChanged()
	{
		listOffset = 0;
		ShowFilteredCollection();
	}

	public void FilterDropDownChanged()
	{
		listOffset = 0;
		ShowFilteredCollection();
	}

	/// <summary>
	/// Each active filter can reject the card; a filter set to its "any" value (RARITY.LAST,
	/// TYPE.None, RESSOURCE.INVALID or empty search text) is skipped.
	/// </summary>
	public bool MatchesFilters(CardInfo cardInfo)
	{
		if (rarityFilterID != RARITY.LAST)
		{
			if (cardInfo.rarity != rarityFilterID)
			{
				return false;
			}
		}

		if (typeFilter != TYPE.None)
		{
			if (cardInfo.categoryID != typeFilter)
			{
				return false;
			}
		}

		if (ressourceFilter != RESSOURCE.INVALID)
		{
			// '%' is removed here and from convertedCost below, so both compare bare symbol
			// characters.
			string resShort = Card.ConvertTypeToSymbol(ressourceFilter).Replace("%","");

			// Concatenates the symbols of every resource the card touches: its cost, its harvest,
			// and each ability's cost and both reward lists.
			string convertedCost = "";
			for (int j = 0; j < cardInfo.cost.Count; j++)
			{
				convertedCost += Card.ConvertTypeToSymbol(cardInfo.cost[j].type);
			}
			for (int j = 0; j < cardInfo.harvest.Count; j++)
			{
				convertedCost += Card.ConvertTypeToSymbol(cardInfo.harvest[j].type);
			}
			for (int j = 0; j < cardInfo.abilities.Count; j++)
			{
				for (int k = 0; k < cardInfo.abilities[j].cost.Count; k++)
				{
					convertedCost += Card.ConvertTypeToSymbol(cardInfo.abilities[j].cost[k].type);
				}
				for (int k = 0; k < cardInfo.abilities[j].reward1.Count; k++)
				{
					convertedCost += Card.ConvertTypeToSymbol(cardInfo.abilities[j].reward1[k].type);
				}
				for (int k = 0; k < cardInfo.abilities[j].reward2.Count; k++)
				{
					convertedCost += Card.ConvertTypeToSymbol(cardInfo.abilities[j].reward2[k].type);
				}
			}
			convertedCost = convertedCost.Replace("%", "");

			// Gold Only rejects the card when any of M, B, D, A, E or X appears anywhere in the
			// combined symbols.
			if (ressourceFilter == RESSOURCE.GOLD)
			{
				if (convertedCost.Contains('M') || convertedCost.Contains('B') || convertedCost.Contains('D') || convertedCost.Contains('A') || convertedCost.Contains('E') || convertedCost.Contains('X'))
				{
					return false;
				}
			}
			else
			{
				bool passed = false;
				if (convertedCost.Contains(resShort))
				{
					passed = true;
				}
				// A two-character symbol also passes when both of its characters appear apart.
				// Example: for a symbol "PQ", combined symbols "P1Q" pass even though "PQ" is not
				// a substring.
				if (resShort.Length == 2 && convertedCost.Contains(resShort.Substring(0,1)) && convertedCost.Contains(resShort.Substring(1,1)))
				{
					passed = true;
				}
				if (!passed) {
					return false;
				}
			}
		}

		// Search is case-insensitive over the card's name, type, keywords, ability text, cost text
		// and category, plus the same fields of every card its abilities reference.
		if (searchFilter.text != "")
		{
			string cardString = cardInfo.name.ToLower() + " " + cardInfo.typeRawStr.ToLower() + " " + cardInfo.keywordsStr.ToLower() + " " + cardInfo.abilitiesStr.ToLower() + " " + cardInfo.costRawStr.ToLower() + " " + cardInfo.category.ToLower();

			for (int j = 0; j < cardInfo.abilities.Count; j++)
			{
				// A cardRef of 0, or one the source set cannot resolve, adds nothing to the search
				// text.
				if (cardInfo.abilities[j].cardRef == 0)
				{
					continue;
				}

				Card c = cardInfo.sourceSet.GetCard(cardInfo.abilities[j].cardRef);
				if (c == null)
				{
					continue;
				}

				cardString += " " + c.cardInfo.name.ToLower() + " " + c.cardInfo.typeRawStr.ToLower() + " " + c.cardInfo.keywordsStr.ToLower() + " " + c.cardInfo.abilitiesStr.ToLower() + " " + c.cardInfo.costRawStr.ToLower() + " " + c.cardInfo.category.ToLower();
			}

			// Every space-separated term must appear. Extra spaces give empty terms, which
			// string.Contains always accepts. Example: "fire drake" matches only if both "fire"
			// and "drake" occur somewhere in the combined text.
			string[] searches = searchFilter.text.ToLower().Split(' ');
			for (int i = 0; i < searches.Length; i++)
			{
				if (!cardString.Contains(searches[i]))
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// direction is multiplied by the current page size, so +1 and -1 move one page. Only the lower
	/// bound is clamped: from offset 7 with page size 8, -1 gives -1, which becomes 0.
	/// </summary>
	public void OffsetResults(int direction)
	{
		listOffset += listCountPerPage * direction;
		if(listOffset <= 0)
		{
			listOffset = 0;
		}
		ShowFilteredCollection();
	}

	/// <summary>
	/// Searches only the entries on the current page for one with this id and level, reopens the
	/// action popup for it, restores the popup's previous currentSlot around that call and sets
	/// currentUUID to u. If no entry matches, the action screen is hidden.
	/// </summary>
	public void ForceClick(uint id, RTYPE type, int level, string u)
	{
		for (int i = 0; i < cardListParent.transform.childCount; i++)
		{
			if (type == RTYPE.R_CARD)
			{
				MultiCardUIScript mcui = cardListParent.transform.GetChild(i).gameObject.GetComponent<MultiCardUIScript>();
				if (mcui != null && mcui.originalCard.level == level && mcui.originalId == id)
				{
					ActionScript aps = actionPopup.GetComponent<ActionScript>();
					int prevSlot = aps.currentSlot;
					SelectCard(mcui);
					aps.currentSlot = prevSlot;
					aps.currentUUID = u;
					return;
				}
			}
			else if (type == RTYPE.R_PACK)
			{
				PackUIScript puis = cardListParent.transform.GetChild(i).gameObject.GetComponent<PackUIScript>();
				if (puis != null && puis.level == level && puis.packSetId == id)
				{
					ActionScript aps = actionPopup.GetComponent<ActionScript>();
					int prevSlot = aps.currentSlot;
					SelectPack(puis.packSetId, puis.level, puis.UUIDs, puis.sellingUUIDs, puis.buyingUUIDs);
					aps.currentSlot = prevSlot;
					aps.currentUUID = u;
					return;
				}
			}
		}

		actionScript.gameObject.SetActive(false);
	}

	public void SelectCard(MultiCardUIScript mcui)
	{
		mcui.ResetSortOrder();
		actionPopup.GetComponent<ActionScript>().Init(mcui.originalSetId, mcui.originalId, RTYPE.R_CARD, mcui.originalCard.level, mcui.originalCard.UUIDs, mcui.originalCard.sellingUUIDs, mcui.originalCard.buyingUUIDs);
		actionPopup.SetActive(true);
	}

	/// <summary>
	/// While a card is selected, the first call only clears the selection. The pack's set id is
	/// passed as both the set id and the item id.
	/// </summary>
	public void SelectPack(uint id, int level, List<string> list, List<string> sellList, List<string> buyList)
	{
		if (currentCardSelection != null)
		{
			Defocus();
			return;
		}

		actionPopup.GetComponent<ActionScript>().Init(id, id, RTYPE.R_PACK, level, list, sellList, buyList);
		actionPopup.SetActive(true);
	}

	/// <summary>
	/// OK and Cancel both just close the action popup.
	/// </summary>
	public void MessageBoxOK()
	{
		MessageBoxCancel();
	}

	public void MessageBoxCancel()
	{
		actionPopup.SetActive(false);
	}

	/// <summary>
	/// Cells are 180x252 times the slider value, so 0.5 gives 90x126. Existing entries are rescaled
	/// in place, skipping the first child as ShowFilteredCollection does, the value is saved for
	/// the next Init, and RefreshListSize rebuilds the list if the new size changes page capacity.
	/// </summary>
	public void SaveListSize()
	{
		float scalingFactor = scaleSlider.value;

		Vector2 newSize = new Vector2(180f * scalingFactor, 252f * scalingFactor);

		cardListParent.GetComponent<GridLayoutGroup>().cellSize = newSize;

		for (int i = cardListParent.transform.childCount - 1; i >= 1; i--)
		{
			GameObject child = cardListParent.transform.GetChild(i).gameObject;
			MultiCardUIScript mcui = child.GetComponent<MultiCardUIScript>();
			if (mcui)
			{
				mcui.scaleGoal = Vector3.one * scalingFactor;
				mcui.transform.localScale = mcui.scaleGoal;
			}
			PackUIScript puis = child.GetComponent<PackUIScript>();
			if (puis)
			{
				puis.scaleGoal = Vector3.one * scalingFactor;
				puis.packScale.transform.localScale = puis.scaleGoal;
			}
		}

		PlayerPrefs.SetFloat("collectionListSize", scalingFactor);

		RefreshListSize();
	}

	/// <summary>
	/// A click on this object clears any card or pack selection.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData)
	{
		Defocus();
	}

	public void Defocus()
	{
		currentCardSelection = null;
		currentPackSelection = null;
	}

	/// <summary>
	/// Does nothing while a card or pack is selected, while the action screen or any of the listed
	/// overlay screens is active; otherwise it returns to the lobby and hides this screen.
	/// </summary>
	public void OnCancelEvent()
	{
		if(currentCardSelection != null || currentPackSelection != null)
		{
			return;
		}

		if (actionScript.gameObject.activeSelf)
			return;
		if (gc.cardsScreen.activeSelf)
			return;
		if (gc.unlockScreen.activeSelf)
			return;
		if (gc.keyScreen.gameObject.activeSelf)
			return;
		if (gc.depositScreen.activeSelf)
			return;
		if (gc.withdrawScreen.activeSelf)
			return;
		if (gc.sendScreen.activeSelf)
			return;
		if (gc.packScreen.activeSelf)
			return;

		gc.lobbyScreen.SetActive(true);
		this.gameObject.SetActive(false);
	}

	/// <summary>
	/// While a selection is active, the first press only clears it; otherwise the pack screen is
	/// set up and then shown.
	/// </summary>
	public void BuyPackButton()
	{
		if (currentCardSelection != null || currentPackSelection != null)
		{
			Defocus();
			return;
		}

		BuyPackScript bps = gc.packScreen.GetComponent<BuyPackScript>();
		bps.Init();
		bps.gameObject.SetActive(true);
	}

	public void ShowTutorialScreen()
	{
		// A stored "collection" value of 1 marks the tutorial as seen; CloseTutorialScreen writes
		// that value and saves it at once.
		if (PlayerPrefs.HasKey("collection") && PlayerPrefs.GetInt("collection") == 1)
		{
			tutorialScreen.SetActive(false);
			return;
		}

		tutorialScreen.SetActive(true);
	}

	public void CloseTutorialScreen()
	{
		tutorialScreen.SetActive(false);
		PlayerPrefs.SetInt("collection", 1);
		PlayerPrefs.Save();
	}

}

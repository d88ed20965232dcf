/*
 * Drives the action panel for one card or pack at one level. Init shows the item, picks the first
 * selection, builds the level label and sends a FETCHMARKET request. MarketCallback turns the
 * reply into offer and demand price tags, then subscribes to later changes, which UpdateMarket
 * applies one at a time. Each frame, Update rebuilds button visibility, flags and the info text
 * from the current selection, the pending list and the player's own offers and bids. The Confirm
 * methods pick free copies, call the checkpoint and swap returned UUIDs into the shared lists
 * through ReplacePendingUUID.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

/// <summary>
/// Clicks on the panel itself go to OnPointerClick, which takes focus off the shown card.
/// </summary>
public class ActionScript : MonoBehaviour, IPointerClickHandler {
	/// <summary>
	/// Provides the checkpoint, settings, maxLevel and web requests used by every method, so it
	/// must be assigned before Init runs.
	/// </summary>
	[FormerlySerializedAs("gameController")] public GameControllerScript gc;
	public GameObject card;
	public GameObject pack;
	public GameObject marketTagPrefab;
	public Transform marketOfferGroup;
	public Transform marketDemandGroup;
	public Text uuidText;
	public uint setId;
	public uint id;
	public RTYPE type;
	public int level;
	/// <summary>
	/// Option panels. CloseAllOptions hides buttons[i] for each index here, so buttons needs at
	/// least as many entries as this list.
	/// </summary>
	public List<GameObject> allAction;
	public Text currentLevelText;
	/// <summary>
	/// The selected entry. It can be an owned item UUID, an offer UUID, a bid key such as
	/// "DEMANDCARD:12500,7,2", or empty when there is nothing to select.
	/// </summary>
	public string currentUUID;
	/// <summary>
	/// Index into the list that ChangeUUID builds from UUIDs plus any bids not already in it.
	/// </summary>
	public int currentSlot;
	/// <summary>
	/// Init stores these three lists by reference, so ReplacePendingUUID also changes the lists the
	/// caller passed in.
	/// </summary>
	public List<string> UUIDs;
	public List<string> sellingUUIDs;
	public List<string> buyingUUIDs;
	/// <summary>
	/// Indexed by the ACTION ordinal through ToggleButton and InteractButton.
	/// </summary>
	public List<Button> buttons;
	public Text cancelButtonText;
	public GameObject prevButton;
	public GameObject nextButton;
	public GameObject spinnerFlag;
	public GameObject sellingFlag;
	public GameObject buyingFlag;
	public GameObject twinkleFlag;
	public GameObject libraryMenu;
	public GameObject infoText;
	public Text buyFeeText;
	public Text lastPriceText;
	public Color offerColor;
	public Color demandColor;
	public Color myColor;
	public Image marketLevel0Button;
	public Image marketLevel1Button;
	public Image marketLevel2Button;
	public Image marketLevel3Button;
	public GameObject tutorialScreen;
	public GameObject itemGroup;
	public GameObject fireballFX;
	public GameObject fireballFXPrefab;
	/// <summary>
	/// Shown on the burn effect as, for example, "40XP".
	/// </summary>
	public uint xpBurn;

	/// <summary>
	/// Re-entrant: ChangeLevel calls it again with new lists, so all flags, texts and option panels
	/// are reset before the item is loaded.
	/// </summary>
	public void Init(uint s, uint i, RTYPE t, int l, List<string> us, List<string> ss, List<string> bs) {
		// Removes a burn effect left from an earlier ConfirmBurn so a new item does not show it.
		if (fireballFX != null) {
			DestroyImmediate(fireballFX);
		}
		fireballFX = null;
		setId = s;
		id = i;
		type = t;
		level = l;
		UUIDs = us;
		sellingUUIDs = ss;
		buyingUUIDs = bs;

		if (gc.checkpoint.playerPrivateKey != "") {
			libraryMenu.SetActive(true);
		} else {
			libraryMenu.SetActive(false);
		}
		
		spinnerFlag.SetActive(false);
		sellingFlag.SetActive(false);
		buyingFlag.SetActive(false);
		twinkleFlag.SetActive(false);
		infoText.SetActive(false);
		
		infoText.GetComponentInChildren<Text>().text = "";
		buyFeeText.text = "";

		// Hides every option panel and button. Update shows the right buttons again on the next
		// frame.
		CloseAllOptions();

		// Selection order: first owned entry, then first bid, then first offer, else empty. Update
		// uses the empty string for its Length and Contains checks.
		if (UUIDs == null || UUIDs.Count == 0) {
			if (buyingUUIDs != null && buyingUUIDs.Count > 0) {
				currentUUID = buyingUUIDs[0];
			} else if (sellingUUIDs != null && sellingUUIDs.Count > 0) {
				currentUUID = sellingUUIDs[0];
			} else {
				currentUUID = "";
			}
		} else {
			currentUUID = UUIDs[0];
		}
		currentSlot = 0;

		string rarityText = "Common";

		if (type == RTYPE.R_CARD) {
			MultiCardUIScript ms = card.GetComponent<MultiCardUIScript>();
			CardInfo info = gc.LoadCardID(id);
			ms.LoadCard(gc, MODULE.ACTION, info, level, UUIDs, sellingUUIDs, buyingUUIDs, true);
			card.SetActive(true);
			pack.SetActive(false);

			if (info.rarity == RARITY.COMMON) {
				rarityText = "Common";
			} else if (info.rarity == RARITY.UNCOMMON) {
				rarityText = "Uncommon";
			} else if (info.rarity == RARITY.RARE) {
				rarityText = "Rare";
			} else if (info.rarity == RARITY.SPECIAL) {
				rarityText = "Special";
			}
		} else if (type == RTYPE.R_PACK) {
			PackUIScript ps = pack.GetComponent<PackUIScript>();
			ps.LoadPackInfo(gc, id, level, UUIDs, sellingUUIDs, buyingUUIDs);
			card.SetActive(false);
			pack.SetActive(true);

			// Pack rarity comes from the level. With maxLevel 3: 0 is Common, 1 Uncommon, 2 Rare
			// and 3 Special. A level above maxLevel keeps "Common".
			if (level == 0) {
				rarityText = "Common";
			} else if (level == 1) {
				rarityText = "Uncommon";
			} else if (level > 1 && level < gc.maxLevel) {
				rarityText = "Rare";
			} else if (level == gc.maxLevel) {
				rarityText = "Special";
			}
		}

		// For example, level 2 with maxLevel 3 gives "Upgrade 2 / Rare". A level above maxLevel
		// leaves the previous text in place.
		if (level == 0) {
			currentLevelText.text = "Basic / " + rarityText;
		} else if (level < gc.maxLevel) {
			currentLevelText.text = "Upgrade " + level.ToString() + " / " + rarityText;
		} else if (level == gc.maxLevel) {
			currentLevelText.text = "Upgrade " + level.ToString() + " (Max) / " + rarityText;
		}

		// The item id goes under the key "setid". The reply comes back later through
		// MarketCallback, which replaces every tag in both groups.
		Dictionary<string, string> fields = new Dictionary<string, string>();
		fields.Add("type", ((int)type).ToString());
		fields.Add("setid", id.ToString());
		fields.Add("level", level.ToString());
		gc.SendWebServerMessage("FETCHMARKET", fields, MarketCallback);

		AdjustSize();

		ShowTutorialScreen();
	}

	/// <summary>
	/// Scales the item to the parent's height: factor = height / 400 / 1.5. A 600-pixel parent
	/// gives factor 1.0, so a pack is drawn at 1.1 and a card at 1.2.
	/// </summary>
	public void AdjustSize() {
		RectTransform rect = transform.parent.GetComponent<RectTransform>();
		Vector2 parentSize = new Vector2(rect.rect.width, rect.rect.height);
		float factor = (parentSize.y / 400.0f) / 1.5f;
		if (type == RTYPE.R_PACK) {
			pack.transform.localScale = 1.1f * factor * Vector3.one;
		} else {
			pack.transform.localScale = 1.2f * factor * Vector3.one;
		}

		card.transform.localScale = 1.2f * factor * Vector3.one;
	}

	/// <summary>
	/// Runs in a fixed order. Pending state sets interactivity, then sell and buy state set the
	/// cancel button, then free entries get their actions, then token balance sets buy and bid,
	/// then the info text, the market highlights and the level tabs.
	/// </summary>
	public void Update() {
		bool spinnerShown;
		bool pendingFound;
		bool sellingFound;
		bool buyingFound;
		bool emptyMenu;

		if (gc.checkpoint.playerPrivateKey == "") {
			libraryMenu.SetActive(false);
		} else {
			libraryMenu.SetActive(true);
		}
		
		// A plain UUID is shown as is. A key with ':' shows its amount in thousandths:
		// "DEMANDPACK:12500,3,1" shows "12.500 Tokens".
		if (currentUUID.IndexOf(':') == -1) {
			uuidText.text = currentUUID;
		} else if (currentUUID != "") {
			string amount = ((float)uint.Parse(currentUUID.Split(':')[1].Split(',')[0]) / 1000.0f).ToString("#,0.000");
			uuidText.text = amount + " Tokens";
		} else {
			uuidText.text = "";
		}

		// The arrows appear only when there is more than one owned entry or more than one bid to
		// cycle through.
		if (UUIDs != null && UUIDs.Count > 1) {
			nextButton.SetActive(true);
			prevButton.SetActive(true);
		} else {
			if (buyingUUIDs != null && buyingUUIDs.Count > 1) {
				nextButton.SetActive(true);
				prevButton.SetActive(true);
			} else {
				nextButton.SetActive(false);
				prevButton.SetActive(false);
			}
		}

		spinnerShown = false;
		pendingFound = false;
		// Pending entries are compared only on the part before the first ';'. A match makes every
		// action button non-interactive and shows the spinner.
		for (int i = 0; i < gc.checkpoint.pendingUUIDs.Count; i++) {
			if (gc.checkpoint.pendingUUIDs[i].Split(';')[0] == currentUUID) {
				pendingFound = true;
				break;
			}
		}
		if (pendingFound) {
			spinnerShown = true;
			// The loop runs over the ACTION values before LAST in order, so the button list must be
			// indexed by ACTION ordinal.
			for (ACTION i = ACTION.BUYPACK; i < ACTION.LAST; i++) {
				InteractButton(false, i);
			}
			spinnerFlag.SetActive(true);
		} else {
			for (ACTION i = ACTION.BUYPACK; i < ACTION.LAST; i++) {
				InteractButton(true, i);
			}
			spinnerFlag.SetActive(false);
		}

		sellingFound = false;
		// If an entry is in both lists, the buying block runs second, so the cancel label ends as
		// "Remove Buy".
		if (sellingUUIDs.Contains(currentUUID)) {
			sellingFound = true;
			sellingFlag.SetActive(true);
			cancelButtonText.text = "Remove Sell";
			ToggleButton(true, ACTION.CANCEL);
		} else {
			sellingFlag.SetActive(false);
		}

		buyingFound = false;
		if (buyingUUIDs.Contains(currentUUID)) {
			buyingFound = true;
			buyingFlag.SetActive(true);
			cancelButtonText.text = "Remove Buy";
			ToggleButton(true, ACTION.CANCEL);
		} else {
			buyingFlag.SetActive(false);
		}

		// Only a selection that is not pending, listed or bid gets the item actions. Each of these
		// needs currentUUID to be longer than 60 characters, so an empty selection never shows
		// them.
		if (!spinnerShown && !buyingFound && !sellingFound) {
			if (type == RTYPE.R_PACK && currentUUID.Length > 60) {
				ToggleButton(true, ACTION.OPENPACK);
			} else {
				ToggleButton(false, ACTION.OPENPACK);
			}

			// Upgrade can only be shown below maxLevel. The settings key is built as, for example,
			// "CARDLEVEL2" for a level 1 card.
			if (level < gc.maxLevel) {
				int nextLevel = level + 1;
				string levelString = "PACK";
				if (type == RTYPE.R_CARD) {
					levelString = "CARD";
				}
				uint levelID = Convert.ToUInt32(gc.settings[levelString + "LEVEL" + nextLevel.ToString()]);
				if (currentUUID.Length > 60) {
					ToggleButton(true, ACTION.UPGRADE);
				} else {
					ToggleButton(false, ACTION.UPGRADE);
				}
			}

			if (currentUUID.Length > 60) {
				ToggleButton(true, ACTION.SEND);
				ToggleButton(true, ACTION.BURN);

				// A pack from the current set can't be offered for sale. It gets BUYPACK below
				// instead.
				if (type == RTYPE.R_PACK && id == gc.currentSetID) {
					ToggleButton(false, ACTION.OFFER);
				} else {
					ToggleButton(true, ACTION.OFFER);
				}
			}

			if (!buyingFound && !sellingFound) {
				ToggleButton(false, ACTION.CANCEL);
			}
		}

		// With a token balance above zero, bids are offered, except for current-set packs, which
		// get BUYPACK and never DEMAND. With no tokens, DEMAND is always hidden.
		if (gc.checkpoint.tokensTotal > 0) {
			if (type == RTYPE.R_PACK && id == gc.currentSetID) {
				ToggleButton(true, ACTION.BUYPACK);
				ToggleButton(false, ACTION.DEMAND);
			} else {
				ToggleButton(true, ACTION.DEMAND);
			}
		} else {
			if (type == RTYPE.R_PACK && id == gc.currentSetID) {
				ToggleButton(true, ACTION.BUYPACK);
			}
			ToggleButton(false, ACTION.DEMAND);
		}
		
		// True when no option panel is open. The info text below only replaces an option panel's
		// space in that case, except for the pending message, which always shows.
		emptyMenu = true;
		for (int i = 0; i < allAction.Count; i++) {
			if (allAction[i] != null && allAction[i].activeSelf) {
				emptyMenu = false;
				break;
			}
		}
		if (emptyMenu) {
			twinkleFlag.SetActive(false);
		}

		if (spinnerShown) {
			infoText.GetComponentInChildren<Text>().text = "Waiting for this transaction to be executed on the server...";
			infoText.SetActive(true);
		} else if (sellingFound && emptyMenu) {
			ROffer myOffer = gc.checkpoint.FindOfferUUID(currentUUID);
			Text t = infoText.GetComponentInChildren<Text>();
			if (myOffer != null) {
				if (type == RTYPE.R_PACK) {
					// The custom format adds a literal G: an amount of 2500 shows "2.500G".
					t.text = "Your pack is up for sale for: " + ((float)myOffer.amount / 1000.0f).ToString("#,0.000G");
				} else if (type == RTYPE.R_CARD) {
					t.text = "Your card is up for sale for: " + ((float)myOffer.amount / 1000.0f).ToString("#,0.000G");
				}
			} else {
				t.text = "";
			}
			infoText.SetActive(true);
		} else if (buyingFound && emptyMenu) {
			// The bid amount is read from the key's first field after ':'. "DEMANDCARD:12500,7,2"
			// gives "12.500".
			string amount = ((float)uint.Parse(currentUUID.Split(':')[1].Split(',')[0]) / 1000.0f).ToString("#,#.000");
			Text t = infoText.GetComponentInChildren<Text>();
			if (type == RTYPE.R_PACK) {
				t.text = "Your bid to get this pack is set to: " + amount + "T";
			} else if (type == RTYPE.R_CARD) {
				t.text = "Your bid to get this card is set to: " + amount + "T";
			}
			infoText.SetActive(true);
		} else if (type == RTYPE.R_PACK && emptyMenu) {
			Text t = infoText.GetComponentInChildren<Text>();
			// Only levels 0 to 3 add a breakdown. Higher levels show just the heading line.
			t.text = "A pack of Level " + level.ToString() + " contains 10 cards distributed like this:";
			if (level == 0) {
				t.text += "\n5 commons\n4 uncommons\n1 rare/special";
			} else if (level == 1) {
				t.text += "\n4 commons\n4 uncommons\n2 rare/special";
			} else if (level == 2) {
				t.text += "\n0 commons\n5 uncommons\n5 rare/special";
			} else if (level == 3) {
				t.text += "\n0 commons\n0 uncommons\n10 rare/special";
			}
			infoText.SetActive(true);
		} else if (!spinnerShown) {
			infoText.SetActive(false);
		}

		// Update MARKET
		if (marketOfferGroup.transform.childCount > 0) {
			for (int i = 0; i < marketOfferGroup.transform.childCount; i++) {
				MarketTagScript mts = marketOfferGroup.transform.GetChild(i).GetComponent<MarketTagScript>();
				mts.bgColor = offerColor;
				if (mts.kindText.text[0] == '*') {
					mts.kindText.text = mts.kindText.text.Replace("*", "");
				}
			}
			for (int i = 0; i < gc.checkpoint.checkpoint.myOffers.Count; i++) {
				ROffer offer = gc.checkpoint.checkpoint.myOffers[i];
				uint offerID;
				int offerLevel;
				if (offer.type == RTYPE.R_CARD) {
					offerID = offer.card.nft.ID;
					offerLevel = offer.card.nft.level;
				} else {
					offerID = offer.pack.nft.ID;
					offerLevel = offer.pack.nft.level;
				}
				if (offerID == id && offerLevel == level) {
					for (int j = 0; j < marketOfferGroup.transform.childCount; j++) {
						MarketTagScript mts = marketOfferGroup.transform.GetChild(j).GetComponent<MarketTagScript>();
						// Stops after the first tag at that price, so two of the player's offers
						// at one price mark the same single tag.
						if (mts.price == offer.amount) {
							mts.bgColor = myColor;
							if (mts.kindText.text[0] == '*') {
								break;
							}
							mts.kindText.text = "*" + mts.kindText.text;
							break;
						}
					}
				}
			}
		}

		// Same reset-then-mark pass for bids, using the player's demands and demandColor.
		if (marketDemandGroup.transform.childCount > 0) {
			for (int i = 0; i < marketDemandGroup.transform.childCount; i++) {
				MarketTagScript mts = marketDemandGroup.transform.GetChild(i).GetComponent<MarketTagScript>();
				mts.bgColor = demandColor;
				if (mts.kindText.text[0] == '*') {
					mts.kindText.text = mts.kindText.text.Replace("*", "");
				}
			}
			for (int i = 0; i < gc.checkpoint.checkpoint.myDemands.Count; i++) {
				RDemand demand = gc.checkpoint.checkpoint.myDemands[i];
				if (demand.nft.ID == id && demand.nft.level == level) {
					for (int j = 0; j < marketDemandGroup.transform.childCount; j++) {
						MarketTagScript mts = marketDemandGroup.transform.GetChild(j).GetComponent<MarketTagScript>();
						if (mts.price == demand.amount) {
							mts.bgColor = myColor;
							if (mts.kindText.text[0] == '*') {
								break;
							}
							mts.kindText.text = "*" + mts.kindText.text;
							break;
						}
					}
				}
			}
		}

		// The tab for the shown level is greyed. The other tabs, levels 0 to 3, stay white.
		if (level == 0) {
			marketLevel0Button.color = Color.grey;
		} else {
			marketLevel0Button.color = Color.white;
		}

		if (level == 1) {
			marketLevel1Button.color = Color.grey;
		} else {
			marketLevel1Button.color = Color.white;
		}

		if (level == 2) {
			marketLevel2Button.color = Color.grey;
		} else {
			marketLevel2Button.color = Color.white;
		}

		if (level == 3) {
			marketLevel3Button.color = Color.grey;
		} else {
			marketLevel3Button.color = Color.white;
		}

		// Called every frame so the scale follows changes in the parent's size.
		AdjustSize();
	}

	/// <summary>
	/// Applies one live market change in the form "command quantity amount isLast". Any other number
	/// of fields is ignored.
	/// </summary>
	public void UpdateMarket(string data) {
		// Example: "5 2 1200 1", if 5 is the TX_OFFER value, sets the offer tag at price 1200 to
		// quantity 2 and shows last price 1.200. int.Parse and uint.Parse throw on fields that
		// aren't numbers.
		string[] tokens = data.Split(new char[] {' '});
		if (tokens.Length != 4) {
			Debug.Log("UpdateMarket: Wrong number of arguments!");
			return;
		}
		TXID command = (TXID)int.Parse(tokens[0]);
		uint quantity = uint.Parse(tokens[1]);
		uint amount = uint.Parse(tokens[2]);
		int isLast = int.Parse(tokens[3]);
		if (command == TXID.TX_OFFER) {
			// A count of 0 removes every tag at that price. Any other count updates the tag at
			// that price or inserts a new one.
			if (quantity == 0) {
				// Walks backwards because DestroyImmediate removes the child at once, which would
				// shift forward indices.
				for (int i = marketOfferGroup.transform.childCount - 1; i >=  0; i--) {
					MarketTagScript ts = marketOfferGroup.transform.GetChild(i).GetComponent<MarketTagScript>();
					if (ts.price == amount) {
						DestroyImmediate(ts.gameObject);
					}
				}
			} else {
				bool found = false;
				int insertion = 0;
				// Offers stay in ascending price order: the insertion point is right after the
				// last tag with a lower price. With prices 100, 200 and 400, a new 300 goes in at
				// index 2. The point is only used when no tag matched.
				for (int i = 0; i < marketOfferGroup.transform.childCount; i++) {
					MarketTagScript ts = marketOfferGroup.transform.GetChild(i).GetComponent<MarketTagScript>();
					if (ts.price == amount) {
						found = true;
						ts.Init(gc, this, RTYPE.R_OFFER, quantity, amount);
					}
					if (amount > ts.price) {
						insertion = i + 1;
					}
				}
				if (!found) {
					GameObject newTagObject = Instantiate(marketTagPrefab, marketOfferGroup.transform);
					MarketTagScript newTS = newTagObject.GetComponent<MarketTagScript>();
					newTS.Init(gc, this, RTYPE.R_OFFER, quantity, amount);
					newTagObject.transform.SetSiblingIndex(insertion);
					newTagObject.SetActive(true);
				}
			}
		} else if (command == TXID.TX_DEMAND) {
			if (quantity == 0) {
				for (int i = marketDemandGroup.transform.childCount - 1; i >=  0; i--) {
					MarketTagScript ts = marketDemandGroup.transform.GetChild(i).GetComponent<MarketTagScript>();
					if (ts.price == amount) {
						DestroyImmediate(ts.gameObject);
					}
				}
			} else {
				bool found = false;
				int insertion = 0;
				// Bids stay in descending price order: the insertion point is after the last tag
				// with a higher price. With 400, 200 and 100, a new 300 goes in at index 1.
				for (int i = 0; i < marketDemandGroup.transform.childCount; i++) {
					MarketTagScript ts = marketDemandGroup.transform.GetChild(i).GetComponent<MarketTagScript>();
					if (ts.price == amount) {
						found = true;
						ts.Init(gc, this, RTYPE.R_DEMAND, quantity, amount);
					}
					if (amount < ts.price) {
						insertion = i + 1;
					}
				}
				if (!found) {
					GameObject newTagObject = Instantiate(marketTagPrefab, marketDemandGroup.transform);
					MarketTagScript newTS = newTagObject.GetComponent<MarketTagScript>();
					newTS.Init(gc, this, RTYPE.R_DEMAND, quantity, amount);
					newTagObject.transform.SetSiblingIndex(insertion);
					newTagObject.SetActive(true);
				}
			}
		}

		// Only a change marked as last updates the last price.
		if (isLast == 1) {
			lastPriceText.text = ((float)amount / 1000.0f).ToString("#,0.000");
		}
	}

	/// <summary>
	/// Drops the first line and its newline: "A\nB\nC" gives "B\nC". With no newline left, it
	/// returns "", which ends MarketCallback's loop.
	/// </summary>
	public static string DeleteLine(string text) {
		int newline = text.IndexOf('\n');
		if (newline == -1) {
			return "";
		} else {
			return text.Remove(0, newline + 1);
		}
	}
	/// <summary>
	/// Returns the text before the first newline, or the whole text if there is none.
	/// </summary>
	public static string GetLine(string text) {
		return text.Split('\n')[0];
	}

	/// <summary>
	/// Full market reply: an optional "LASTPRICE" line followed by its value, then "OFFERS" or
	/// "DEMANDS" headers, each followed by "quantity:price" lines.
	/// </summary>
	public void MarketCallback(string data) {
		string error;
		string command;
		RTYPE mode;

		// Both groups are emptied before parsing, so a failed reply still leaves no old tags.
		for (int i = marketOfferGroup.transform.childCount - 1; i >=  0; i--) {
			DestroyImmediate(marketOfferGroup.transform.GetChild(i).gameObject);
		}

		for (int i = marketDemandGroup.transform.childCount - 1; i >=  0; i--) {
			DestroyImmediate(marketDemandGroup.transform.GetChild(i).gameObject);
		}

		// Keeps the whole reply so the failure log can show it.
		error = data;
		command = GetLine(data);
		data = DeleteLine(data);
		if (command == "LASTPRICE") {
			command = GetLine(data);
			data = DeleteLine(data);
			uint lastPrice = uint.Parse(command);
			lastPriceText.text = ((float)lastPrice / 1000.0f).ToString("#,0.000");
		} else {
			lastPriceText.text = "0.000";
		}

		mode = RTYPE.R_INVALID;

		while (data != "") {
			command = GetLine(data);
			data = DeleteLine(data);

			if (command == "OFFERS") {
				mode = RTYPE.R_OFFER;
			} else if (command == "DEMANDS") {
				mode = RTYPE.R_DEMAND;
			} else if (mode == RTYPE.R_INVALID) {
				break;
			} else {
				Transform group = null;
				if (mode == RTYPE.R_OFFER) {
					group = marketOfferGroup;
				} else if (mode == RTYPE.R_DEMAND) {
					group = marketDemandGroup;
				}
				String[] tokens = command.Split(new char[] {':'});
				if (tokens.Length == 2) {
					GameObject newTagObject = Instantiate(marketTagPrefab, group);
					MarketTagScript ts = newTagObject.GetComponent<MarketTagScript>();
					ts.Init(gc, this, mode, uint.Parse(tokens[0]), uint.Parse(tokens[1]));
					newTagObject.SetActive(true);
				} else {
					Debug.Log("MarketCallback: Wrong number of arguments! " + command);
				}
			}
		}
		if (mode == RTYPE.R_INVALID) {
			Debug.Log("Error, market command failed: " + error);
			return;
		}

		// Subscribes for this id and level on the library connection, as UTF-8 text "SUBSCRIBE id
		// level".
		gc.checkpoint.libraryConnection.Send(Encoding.UTF8.GetBytes("SUBSCRIBE " + id.ToString() + " " + level.ToString()));
	}

	/// <summary>
	/// Hides every button first; Update shows the right ones again for the new selection.
	/// </summary>
	public void ChangeUUID(int direction) {
		for (ACTION action = ACTION.BUYPACK; action < ACTION.LAST; action++) {
			ToggleButton(false, action);
		}

		// With no copies and no bids left (the last one was just used) there is nothing to select.
		List<string> allList = new List<string>();
		// Owned entries first, then bids that aren't already in UUIDs. If this list is empty, the
		// selection is cleared and currentSlot is left as it was.
		allList.AddRange(UUIDs);
		allList.AddRange(buyingUUIDs.FindAll(u => !UUIDs.Contains(u)));
		if (allList.Count == 0) {
			currentUUID = "";
			return;
		}

		// Wraps around: with 3 entries, slot 2 plus 1 gives 0, and slot 0 minus 1 gives 2.
		currentSlot += direction;

		if (currentSlot < 0) {
			currentSlot = allList.Count - 1;
			currentUUID = allList[currentSlot];
		} else if (currentSlot >= allList.Count) {
			currentSlot = 0;
			currentUUID = allList[0];
		} else {
			currentUUID = allList[currentSlot];
		}

		CloseAllOptions();
	}

	public void ToggleButton(bool vis, ACTION action) {
		buttons[(int)action].gameObject.SetActive(vis);
	}

	public void InteractButton(bool interactive, ACTION action) {
		buttons[(int)action].interactable = interactive;
	}

	/// <summary>
	/// Tries each old/new pair that differ, searching UUIDs, then sellingUUIDs, then buyingUUIDs,
	/// and returns after the first replacement. So at most one entry changes per call. With old
	/// [A,B] and new [C,D] and A owned, A becomes C and is selected, and B is left alone.
	/// </summary>
	public void ReplacePendingUUID(List<string> oldUUIDs, List<string> newUUIDs) {
		if (oldUUIDs.Count == 0 || newUUIDs.Count == 0) {
			return;
		}

		for (int i = 0; i < oldUUIDs.Count; i++) {
			for (int j = 0; j < newUUIDs.Count; j++) {
				string oldUUID = oldUUIDs[i];
				string newUUID = newUUIDs[j];

				if (oldUUID == newUUID) {
					continue;
				}

				for (int k = 0; k < UUIDs.Count; k++) {
					if (UUIDs[k] == oldUUID) {
						UUIDs[k] = newUUID;
						currentUUID = newUUID;
						return;
					}
				}
				for (int k = 0; k < sellingUUIDs.Count; k++) {
					if (sellingUUIDs[k] == oldUUID) {
						sellingUUIDs[k] = newUUID;
						currentUUID = newUUID;
						return;
					}
				}
				for (int k = 0; k < buyingUUIDs.Count; k++) {
					if (buyingUUIDs[k] == oldUUID) {
						buyingUUIDs[k] = newUUID;
						currentUUID = newUUID;
						return;
					}
				}
			}
		}
	}

	public void ConfirmOpenPack(int nPacks) {
		List<string> UUIDList = new List<string>();
		int i;
		// Takes the first nPacks owned entries that are neither listed nor bid. With too few,
		// nothing is sent and the panels stay open.
		for (i = 0; i < UUIDs.Count; i++) {
			if (!sellingUUIDs.Contains(UUIDs[i]) && !buyingUUIDs.Contains(UUIDs[i])) {
				UUIDList.Add(UUIDs[i]);
				if (UUIDList.Count == nPacks) {
					break;
				}
			}
		}

		if(UUIDList.Count != nPacks) {
			Debug.Log("Not enough packs!");
			return;
		}

		// A null result leaves the lists unchanged. The options are closed either way.
		List<string> newUUIDs = gc.checkpoint.OpenPack(UUIDList);
		if (newUUIDs != null) {
			ReplacePendingUUID(UUIDList, newUUIDs);
		}
		CloseAllOptions();
	}

	/// <summary>
	/// Cards and packs use the same selection rule but different checkpoint calls.
	/// </summary>
	public void ConfirmUpgrade(int nPacks) {
		if (type == RTYPE.R_CARD) {
			List<string> UUIDList = new List<string>();
			int i;
			for (i = 0; i < UUIDs.Count; i++) {
				if (!sellingUUIDs.Contains(UUIDs[i]) && !buyingUUIDs.Contains(UUIDs[i])) {
					UUIDList.Add(UUIDs[i]);
					if (UUIDList.Count == nPacks) {
						break;
					}
				}
			}

			if(UUIDList.Count != nPacks) {
				Debug.Log("Not enough packs!");
				return;
			}

			List<string> newUUIDs = gc.checkpoint.UpgradeCard(UUIDList);
			if (newUUIDs != null) {
				ReplacePendingUUID(UUIDList, newUUIDs);
			}
			CloseAllOptions();
		} else if (type == RTYPE.R_PACK) {
			List<string> UUIDList = new List<string>();
			int i;
			for (i = 0; i < UUIDs.Count; i++) {
				if (!sellingUUIDs.Contains(UUIDs[i]) && !buyingUUIDs.Contains(UUIDs[i])) {
					UUIDList.Add(UUIDs[i]);
					if (UUIDList.Count == nPacks) {
						break;
					}
				}
			}

			if(UUIDList.Count != nPacks) {
				Debug.Log("Not enough packs!");
				return;
			}

			List<string> newUUIDs = gc.checkpoint.UpgradePack(UUIDList);
			if (newUUIDs != null) {
				ReplacePendingUUID(UUIDList, newUUIDs);
			}
			CloseAllOptions();
		}
	}

	/// <summary>
	/// Sends nPacks free copies to target. Card and pack differ only in the checkpoint call and the
	/// log text.
	/// </summary>
	public void ConfirmSend(string target, int nPacks) {
		if (type == RTYPE.R_CARD) {
			List<string> UUIDList = new List<string>();
			int i;
			for (i = 0; i < UUIDs.Count; i++) {
				if (!sellingUUIDs.Contains(UUIDs[i]) && !buyingUUIDs.Contains(UUIDs[i])) {
					UUIDList.Add(UUIDs[i]);
					if (UUIDList.Count == nPacks) {
						break;
					}
				}
			}

			if(UUIDList.Count != nPacks) {
				Debug.Log("Not enough cards!");
				return;
			}

			List<string> newUUIDs = gc.checkpoint.SendCard(UUIDList, target);
			if (newUUIDs != null) {
				ReplacePendingUUID(UUIDList, newUUIDs);
			}
			CloseAllOptions();
		} else {
			List<string> UUIDList = new List<string>();
			int i;
			for (i = 0; i < UUIDs.Count; i++) {
				if (!sellingUUIDs.Contains(UUIDs[i]) && !buyingUUIDs.Contains(UUIDs[i])) {
					UUIDList.Add(UUIDs[i]);
					if (UUIDList.Count == nPacks) {
						break;
					}
				}
			}

			if(UUIDList.Count != nPacks) {
				Debug.Log("Not enough packs!");
				return;
			}

			List<string> newUUIDs = gc.checkpoint.SendPack(UUIDList, target);
			if (newUUIDs != null) {
				ReplacePendingUUID(UUIDList, newUUIDs);
			}
			CloseAllOptions();
		}
	}

	/// <summary>
	/// Picks free copies as in the other Confirm methods. The burn effect is only spawned once
	/// enough copies were found and the request was made.
	/// </summary>
	public void ConfirmBurn(int nPacks) {
		GameObject newFireball;

		if (type == RTYPE.R_CARD) {
			List<string> cardUUIDs = new List<string>();

			for (int i = 0; i < UUIDs.Count; i++) {
				if (sellingUUIDs.Contains(UUIDs[i]) || buyingUUIDs.Contains(UUIDs[i])) {
					continue;
				}
				cardUUIDs.Add(UUIDs[i]);
				if (cardUUIDs.Count == nPacks) {
					break;
				}
			}

			if (cardUUIDs.Count != nPacks) {
				Debug.Log("Not enough cards!");
				return;
			} else {
				List<string> newUUIDs = gc.checkpoint.BurnCard(cardUUIDs);
				if (newUUIDs != null) {
					ReplacePendingUUID(cardUUIDs, newUUIDs);
				}

				CloseAllOptions();
			}
		} else {
			List<string> packUUIDs = new List<string>();

			for (int i = 0; i < UUIDs.Count; i++) {
				if (sellingUUIDs.Contains(UUIDs[i]) || buyingUUIDs.Contains(UUIDs[i])) {
					continue;
				}
				packUUIDs.Add(UUIDs[i]);
				if (packUUIDs.Count == nPacks) {
					break;
				}
			}

			if (packUUIDs.Count != nPacks) {
				Debug.Log("Not enough packs!");
				return;
			} else {
				List<string> newUUIDs = gc.checkpoint.BurnPack(packUUIDs);
				if (newUUIDs != null) {
					ReplacePendingUUID(packUUIDs, newUUIDs);
				}

				CloseAllOptions();
			}
		}

		// The effect sits at itemGroup's origin, shows xpBurn and destroys itself. It is also kept
		// in fireballFX so Init can remove it early. The flare sound plays at its position.
		newFireball = Instantiate(fireballFXPrefab, itemGroup.transform);
		newFireball.transform.localScale = Vector3.one;
		newFireball.transform.localPosition = Vector3.zero;
		FireballScript fs = newFireball.GetComponentInChildren<FireballScript>();
		fs.xpText.text = xpBurn.ToString() + "XP";
		fs.fadeOut = false;
		fs.selfDestroy = true;
		fireballFX = newFireball;
		gc.audioControl.AddSfx(SFX.FLARE, true, newFireball.transform.position);
	}

	public void ConfirmSell(InputField input, int nPacks) {
		// The "0" prefix turns empty input into zero, which is rejected. "2.5" becomes "02.5",
		// which is 2500 thousandths. Invariant culture means '.' is the decimal separator.
		uint tokenAmount = Convert.ToUInt32(float.Parse("0" + input.text, CultureInfo.InvariantCulture.NumberFormat) * 1000.0f);
		if (tokenAmount == 0) {
			Debug.Log("Cannot sell for 0 tokens!");
			return;
		}
		int actualSale = 0;
		string sellUUID = currentUUID;

		if (type == RTYPE.R_CARD) {
			// Sells up to nPacks copies at the same price, skipping ones already listed or
			// pending, and only those the checkpoint can find. The selection moves to the UUID
			// returned by the last sale, or stays the same if nothing sold.
			for (int i = 0; i < UUIDs.Count; i++) {
				string UUIDi = UUIDs[i];

				if (sellingUUIDs.Contains(UUIDi)) {
					continue;
				}
				if (gc.checkpoint.pendingUUIDs.Exists(p => p.Split(';')[0] == UUIDi)) {
					continue;
				}

				RCard c = gc.checkpoint.FindCard(UUIDi);
				if (c != null) {
					sellUUID = gc.checkpoint.SellCard(UUIDi, tokenAmount);
					actualSale++;

					if (actualSale >= nPacks) {
						break;
					}
				}
			}
		} else {
			for (int i = 0; i < UUIDs.Count; i++) {
				string UUIDi = UUIDs[i];

				if (sellingUUIDs.Contains(UUIDi)) {
					continue;
				}
				if (gc.checkpoint.pendingUUIDs.Exists(p => p.Split(';')[0] == UUIDi)) {
					continue;
				}

				RPack p = gc.checkpoint.FindPack(UUIDi);
				if (p != null) {
					sellUUID = gc.checkpoint.SellPack(UUIDi, tokenAmount);
					actualSale++;

					if (actualSale >= nPacks) {
						break;
					}
				}
			}
		}

		CloseAllOptions();
		currentUUID = sellUUID;
	}

	public void ConfirmBuy(InputField input, int nPacks) {
		// Same parse as ConfirmSell: "1.25" gives 1250.
		uint tokenAmount = Convert.ToUInt32(float.Parse("0" + input.text, CultureInfo.InvariantCulture.NumberFormat) * 1000.0f);
		if (tokenAmount == 0) {
			Debug.Log("Cannot buy for 0 tokens!");
			return;
		}

		string demandUUID = currentUUID;
		// Places nPacks identical bids. The selection becomes the key returned by the last one.
		for (int i = 0; i < nPacks; i++) {
			if (type == RTYPE.R_CARD) {
				demandUUID = gc.checkpoint.DemandCard(id, level, tokenAmount);
			} else {
				demandUUID = gc.checkpoint.DemandPack(id, level, tokenAmount);
			}
		}

		CloseAllOptions();
		currentUUID = demandUUID;
	}

	/// <summary>
	/// Acts on the selection only. A sale is cancelled through its offer, and a bid through the
	/// demand matching its amount, id and level. A missing record does nothing.
	/// </summary>
	public void ConfirmCancel() {
		if (sellingUUIDs.Contains(currentUUID)) {
			ROffer offer = gc.checkpoint.FindOfferUUID(currentUUID);
			if (offer == null) {
				return;
			}
			List<string> pendingUUIDs = new List<string>();
			pendingUUIDs.Add(currentUUID);
			string newUUID = gc.checkpoint.CancelOffer(currentUUID);
			List<string> newUUIDs = new List<string>();
			newUUIDs.Add(newUUID);
			ReplacePendingUUID(pendingUUIDs, newUUIDs);
			CloseAllOptions();
		} else if (buyingUUIDs.Contains(currentUUID)) {
			// Reads the amount from the bid key: "DEMANDCARD:12500,7,2" gives 12500.
			uint amount = uint.Parse(currentUUID.Split(':')[1].Split(',')[0]);
			RDemand d = gc.checkpoint.FindDemandUUID(amount, id, level);
			if (d == null) {
				return;
			}
			List<string> pendingUUIDs = new List<string>();
			pendingUUIDs.Add(currentUUID);
			string newUUID = gc.checkpoint.CancelDemand(d);
			List<string> newUUIDs = new List<string>();
			newUUIDs.Add(newUUID);
			ReplacePendingUUID(pendingUUIDs, newUUIDs);
			CloseAllOptions();
		}
	}

	/// <summary>
	/// Live total preview. Each unit's price gets a fee of price × FEE, at least MINFEE, and the
	/// result is multiplied by the quantity. Input "2" gives 2000; if FEE were 0.05, the fee is
	/// 100, and with MINFEE below that, 3 units give 6300, shown as "6.300G".
	/// </summary>
	public void ChangeBuyInput() {
		ActionOptionTextScript aos = buyFeeText.transform.parent.GetComponent<ActionOptionTextScript>();
		if (aos == null) {
			return;
		}

		string input = aos.input.text;
		// Input that doesn't parse counts as 0, which clears the preview below instead of
		// throwing.
		uint tokenAmount = Convert.ToUInt32((float.TryParse("0" + input, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture.NumberFormat, out float price) ? price : 0f) * 1000.0f);
		int nPacks = aos.nPacks;
		float feeFactor = gc.settings["FEE"];
		uint feeMin = Convert.ToUInt32(gc.settings["MINFEE"]);

		uint feeAmount = Convert.ToUInt32(Mathf.RoundToInt((float)tokenAmount * feeFactor));
		if (feeAmount < feeMin) {
			feeAmount = feeMin;
		}
		tokenAmount += feeAmount;
		tokenAmount *= Convert.ToUInt32(nPacks);

		if (input == "" || tokenAmount == 0) {
			buyFeeText.text = "";
		} else {
			buyFeeText.text = "Total with fees: " + ((float)tokenAmount / 1000.0f).ToString("#,0.000G");
		}
	}

	/// <summary>
	/// Hides each option panel and the button at the same index. Null panel entries are skipped,
	/// but their buttons are still hidden.
	/// </summary>
	public void CloseAllOptions() {
		for (int i = 0; i < allAction.Count; i++) {
			if (allAction[i] != null) {
				allAction[i].SetActive(false);
			}
			buttons[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Clicking the panel background takes focus off the main card and each of its sub-cards.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData) {
		DefocusCard();
	}

	public void DefocusCard() {
		if (card != null) {
			MultiCardUIScript mCardScript = card.GetComponent<MultiCardUIScript>();
			mCardScript.DefocusCard();
			for (int i = 0; i < mCardScript.cards.Count; i++) {
				mCardScript.cards[i].DefocusCard();
			}
		}
	}

	/// <summary>
	/// Rebuilds the three lists for another level from the checkpoint, then calls Init again, which
	/// also fetches that level's market. Pack lookups use setId, while card lookups use id.
	/// </summary>
	public void ChangeLevel(int lvl) {
		if (type == RTYPE.R_PACK) {
			List<RPack> packs = gc.checkpoint.FindAllPacks(setId, lvl);

			List<ROffer> offers = gc.checkpoint.FindAllOfferPacks(setId, lvl);

			List<RDemand> demands = gc.checkpoint.FindAllDemandPacks(setId, lvl);

			List<string> allUUIDs = new List<string>();
			for (int i = 0; i < packs.Count; i++) {
				allUUIDs.Add(packs[i].nft.UUID);
			}

			List<string> offerUUIDs = new List<string>();
			for (int i = 0; i < offers.Count; i++) {
				offerUUIDs.Add(offers[i].pack.nft.UUID);
				// Offers go into both the full list and the selling list, so Update and ChangeUUID
				// treat listed copies as selectable entries.
				allUUIDs.Add(offers[i].pack.nft.UUID);
			}

			List<string> demandUUIDs = new List<string>();
			for (int i = 0; i < demands.Count; i++) {
				// Bids have no item id, so a string key is built from amount, id and level. Card
				// bids use "DEMANDCARD:" in the same shape, which the amount parsing in Update relies on.
				string demandUUID = "DEMANDPACK:" + demands[i].amount.ToString() + "," + demands[i].nft.ID.ToString() + "," + demands[i].nft.level.ToString();
				demandUUIDs.Add(demandUUID);
				allUUIDs.Add(demandUUID);
			}

			Init(setId, id, type, lvl, allUUIDs, offerUUIDs, demandUUIDs);
		} else if (type == RTYPE.R_CARD) {
			List<RCard> cards = gc.checkpoint.FindAllCards(id, lvl);

			List<ROffer> offers = gc.checkpoint.FindAllOfferCards(id, lvl);

			List<RDemand> demands = gc.checkpoint.FindAllDemandCards(id, lvl);

			List<string> allUUIDs = new List<string>();
			for (int i = 0; i < cards.Count; i++) {
				allUUIDs.Add(cards[i].nft.UUID);
			}

			List<string> offerUUIDs = new List<string>();
			for (int i = 0; i < offers.Count; i++) {
				offerUUIDs.Add(offers[i].card.nft.UUID);
				allUUIDs.Add(offers[i].card.nft.UUID);
			}

			List<string> demandUUIDs = new List<string>();
			for (int i = 0; i < demands.Count; i++) {
				string demandUUID = "DEMANDCARD:" + demands[i].amount.ToString() + "," + demands[i].nft.ID.ToString() + "," + demands[i].nft.level.ToString();
				demandUUIDs.Add(demandUUID);
				allUUIDs.Add(demandUUID);
			}

			Init(setId, id, type, lvl, allUUIDs, offerUUIDs, demandUUIDs);
		}
	}

	/// <summary>
	/// The tutorial stays visible until the PlayerPrefs key "collection" is set to 1.
	/// </summary>
	public void ShowTutorialScreen() {
		if (!PlayerPrefs.HasKey("collection") || PlayerPrefs.GetInt("collection") != 1) {
			tutorialScreen.SetActive(true);
			return;
		}

		tutorialScreen.SetActive(false);
	}
}

/*
 * Runs the deck selection screen. It asks the web server for the shared decks and the player's own
 * decks through gc.SendWebServerMessage, and the callbacks fill gc.sharedDecks and gc.decks and
 * add one deckPrefab row per deck. Each frame Update keeps the confirm button, the state text and
 * the deck count in step with gc.currentDeckId, where 0 means nothing is selected. Delete, clone
 * and import change gc.decks and the rows locally, and clone and import also make the new deck the
 * selection. PlayerPrefs keep whether the shared list is collapsed ("visibleSharedDecks") and
 * whether the first-visit notice was dismissed ("shared").
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using UnityEngine.Serialization;

public class DeckSelectScript : MonoBehaviour
{
    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc;
    /// <summary>
    /// Instantiated once per deck row; the code needs a DeckScript component on it and reads that
    /// component's deckNameText and colorText.
    /// </summary>
    public GameObject deckPrefab;

    public GameObject sharedDeckView;
    public Text sharedDeckText;

    public GameObject playerDeckView;
    public Text playerDeckText;

    public GameObject collapseButton;
    /// <summary>
    /// Target z rotation of the collapse button in degrees, 0 when the shared list is open and 90
    /// when collapsed; Update eases the button toward it.
    /// </summary>
    public float collapseAnim;

    public Button confirmButton;

    public GameObject importScreen;
	public InputField importInput;
	public Button importButton;
	/// <summary>
	/// Holds the deck that ImportDeckConfirm sends, so ImportDeckCallback can build the local entry
	/// once the server answers.
	/// </summary>
	public DeckDataName importDeckData;

	public TextMeshProUGUI validStateText;

    /// <summary>
    /// Shared decks are fetched only on the first Init, then this is cleared, so reopening the
    /// screen does not request them again.
    /// </summary>
    public bool getSharedDecks = true;

    public GameObject sharedNotifScreen;

    public void Init()
    {
        ShowSharedScreen();

        // State text starts empty and is only filled by Update once a deck is selected.
        validStateText.text = "";

        // If we have the PlayerPrefs option set
        if (PlayerPrefs.HasKey("visibleSharedDecks"))
        {
            // Open
            if (PlayerPrefs.GetInt("visibleSharedDecks") == 1)
            {
                // A stored 1 means open; any other stored value is treated as collapsed. With no
                // stored value the list starts open.
                sharedDeckView.SetActive(true);
                collapseAnim = 0.0f;
            }
            // Collapsed
            else
            {
                sharedDeckView.SetActive(false);
                collapseAnim = 90.0f;
            }
        }
        // Open by default
        else
        {
            sharedDeckView.SetActive(true);
            collapseAnim = 0.0f;
        }

		if (getSharedDecks)
		{
			RefreshSharedDecks();
			getSharedDecks = false;
		}

        RefreshDecks();

        // Disabled here, but Update turns it back on from the next frame if gc.currentDeckId is
        // already non-zero.
        confirmButton.interactable = false;

        importScreen.SetActive(false);
		importInput.text = "";
		importButton.interactable = false;
    }

    public void Update()
	{
        if( gc.currentDeckId != 0 )
            confirmButton.interactable = true;
        else
            confirmButton.interactable = false;

        // Lerp factor is deltaTime*10, so at 60 fps each frame covers about a sixth of the
        // remaining angle and the button eases in without overshooting; Quaternion.Lerp clamps
        // factors above 1.
        collapseButton.transform.localRotation = Quaternion.Lerp(collapseButton.transform.localRotation, Quaternion.Euler(0,0,collapseAnim), Time.deltaTime*10.0f);

		if (gc.currentDeckId != 0)
		{
			// Only written while a deck is selected, so after deselection the last state stays on
			// screen.
			validStateText.text = gc.currentDeck.account_deck_state;
		}

        // Rewritten every frame so the header follows adds and deletes without a separate refresh.
        playerDeckText.text = "Your Decks (" + gc.decks.Count.ToString() + "):";
    }

    public void RefreshSharedDecks()
    {
        // No fields are needed; the reply goes to GetSharedDecksCallback.
        gc.SendWebServerMessage("LISTSHAREDDECKS", null, GetSharedDecksCallback);
    }

    public void GetSharedDecksCallback(string args)
    {
        // Cleared before parsing, so an unparseable reply leaves the dictionary empty.
        gc.sharedDecks.Clear();

        DeckInfoClass[] sharedArr = JsonHelper.FromJson<DeckInfoClass>(args);
        if (sharedArr == null)
        {
            Debug.Log("Shared Decks are NULL");
            return;
        }
        
        for (int i = 0; i < sharedArr.Length; i++)
        {
            DeckScript deckScript = Instantiate(deckPrefab, sharedDeckView.transform).GetComponent<DeckScript>();
            deckScript.deckInfo = sharedArr[i];
            deckScript.deckNameText.text = sharedArr[i].account_deck_name;

            List<RESSOURCELIST> ressources = new List<RESSOURCELIST>();
            RESSOURCELIST ccost = new RESSOURCELIST();
            // The stored colour string is turned into a resource type and back into its symbol
            // with "%" stripped, and that normalised form is written back into deckInfo for later
            // users.
            ccost.type = Card.ConvertRessourceSymbol(deckScript.deckInfo.account_deck_colors);
            deckScript.deckInfo.account_deck_colors = Card.ConvertTypeToSymbol(ccost.type).Replace("%", "");
            // Multiplier 1 makes the colour text show a single symbol.
            ccost.multiplier = 1;
            ressources.Add(ccost);
            deckScript.colorText.text = Card.GetRessourceString(ressources);

            // Dictionary.Add throws if two shared decks share an account_deck_id, which ends the
            // loop at that deck.
            gc.sharedDecks.Add(deckScript.deckInfo.account_deck_id, deckScript.deckInfo);
        }

        sharedDeckText.text = "Shared Season Decks (" + gc.sharedDecks.Count.ToString() + "):";

        // Forces the layout to take the new rows into account in this frame instead of the next.
        LayoutRebuilder.ForceRebuildLayoutImmediate(sharedDeckView.GetComponent<RectTransform>());
    }

    public void RefreshDecks()
    {
        Dictionary<string, string> fields = new Dictionary<string, string>();
        // The player's public key tells the server whose decks to return.
        fields.Add("pk", gc.checkpoint.playerPublicKey);
        gc.SendWebServerMessage("GETDECKS", fields, GetDecksCallback);
    }

    public void GetDecksCallback(string args)
    {
        gc.decks.Clear();

        DeckInfoClass[] decks = JsonHelper.FromJson<DeckInfoClass>(args);
        if (decks == null)
        {
            Debug.Log("Decks are NULL");
            return;
        }

        // Walks backwards so removing children does not shift the indices still to visit, and
        // stops at index 1, so the first child of playerDeckView is kept.
        for (int i = playerDeckView.transform.childCount - 1; i >= 1; i--)
        {
            Destroy(playerDeckView.transform.GetChild(i).gameObject);
        }

        for (int i = 0; i < decks.Length; i++)
		{
            // Same key rule as the shared list: a repeated account_deck_id makes Add throw.
            gc.decks.Add(decks[i].account_deck_id, decks[i]);
            DeckScript deckScript = Instantiate(deckPrefab, playerDeckView.transform).GetComponent<DeckScript>();
			deckScript.deckInfo = decks[i];
			deckScript.deckNameText.text = decks[i].account_deck_name;

			List<RESSOURCELIST> ressources = new List<RESSOURCELIST>();
			RESSOURCELIST ccost = new RESSOURCELIST();
			ccost.type = Card.ConvertRessourceSymbol(deckScript.deckInfo.account_deck_colors);
			deckScript.deckInfo.account_deck_colors = Card.ConvertTypeToSymbol(ccost.type).Replace("%", "");
			ccost.multiplier = 1;
			ressources.Add(ccost);
			deckScript.colorText.text = Card.GetRessourceString(ressources);
		}

		LayoutRebuilder.ForceRebuildLayoutImmediate(playerDeckView.GetComponent<RectTransform>());
	}

	public void ToggleSharedDecks()
	{
		// Writes the same 0/1 value that Init reads back on the next visit.
		if (sharedDeckView.activeSelf)
		{
            PlayerPrefs.SetInt("visibleSharedDecks", 0);
            sharedDeckView.SetActive(false);
            collapseAnim = 90.0f;
		}
		else
		{
            PlayerPrefs.SetInt("visibleSharedDecks", 1);
            sharedDeckView.SetActive(true);
            collapseAnim = 0.0f;
		}
	}

    public void CreateNewDeck()
    {
        // Clears the selection before the builder screen is activated and its Init is called.
        gc.currentDeckId  = 0;
        gc.currentDeck    = null;
        DeckBuilderScript deckBuilderScript = gc.deckBuilderScreen.GetComponent<DeckBuilderScript>();
        gc.deckBuilderScreen.SetActive(true);
        deckBuilderScript.Init();
    }

    public void DeleteDeckButton()
    {
        // Only the player's own decks can be deleted; a selected shared deck is not among them.
        if (gc.currentDeckId == 0 || !gc.decks.ContainsKey(gc.currentDeckId))
            return;

	    // The delete request has no callback; the local list, rows and selection change at once
	    // without waiting for the server.
	    Dictionary<string, string> fields = new Dictionary<string, string>();
		fields.Add("did", gc.decks[gc.currentDeckId].account_deck_id.ToString());
		fields.Add("pk", gc.checkpoint.playerPublicKey);
		gc.SendWebServerMessage("DELETEDECK", fields, null);
		
		// Destroy the GameObject
		for (int i=playerDeckView.transform.childCount-1;i>=0;i-=1)
		{
			// Scans every child, index 0 included, backwards; children without a DeckScript are
			// skipped. DestroyImmediate takes the row away in this frame.
			DeckScript child = playerDeckView.transform.GetChild(i).gameObject.GetComponent<DeckScript>();
			if (child != null && child.deckInfo.account_deck_id == gc.currentDeckId)
			{
				DestroyImmediate(child.gameObject);
			}
		}

		gc.decks.Remove(gc.currentDeckId);
		gc.currentDeckId = 0;
        gc.currentDeck = null;
    }

    public void CloneDeckButton()
    {
        if (gc.currentDeckId == 0)
        {
            Debug.Log("No deck selected");
            return;
        }

	    Dictionary<string, string> fields = new Dictionary<string, string>();
        fields.Add("pk", gc.checkpoint.playerPublicKey);
		// Any selected id is sent, whether it belongs to a shared deck or to one of the player's
		// own.
		fields.Add("did", gc.currentDeckId.ToString());
		gc.SendWebServerMessage("CLONEDECK", fields, CloneDeckCallback);
    }
    
    private void CloneDeckCallback(string args)
	{
		// The reply is either "FAILED" or the new deck id as plain text.
		if (args == "FAILED")
		{
			Debug.Log("Failed to save deck...");
			return;
		}

        uint clonedDeck = 0;
        // TryParse leaves 0 on text that is not a number, so for example "1234" gives 1234 while
        // any non-numeric reply is treated like a failure below.
        uint.TryParse(args, out clonedDeck);
		if (clonedDeck == 0)
		{
			Debug.Log("Deck ID is 0... " + args);
			return;
		}

        // Find the deck we just cloned
        DeckInfoClass deckInfo = null;
        // Shared decks are checked first, so an id present in both dictionaries copies the shared
        // entry.
        if (gc.sharedDecks.ContainsKey(gc.currentDeckId))
        {
            deckInfo = gc.sharedDecks[gc.currentDeckId];
        }
        else
        if (gc.decks.ContainsKey(gc.currentDeckId))
        {
		    deckInfo = gc.decks[gc.currentDeckId];
        }
        else
        {
            Debug.Log("Could not find deckId " + gc.currentDeckId.ToString());
            return;
        }

		// Add the new deck to our list
		DeckInfoClass newDeck = new DeckInfoClass();
		newDeck.account_deck_cardlist = deckInfo.account_deck_cardlist;
		newDeck.account_deck_id = clonedDeck;
		newDeck.account_deck_name = deckInfo.account_deck_name + "Clone";
		newDeck.account_deck_valid = deckInfo.account_deck_valid;
		newDeck.account_deck_colors = deckInfo.account_deck_colors;
		newDeck.account_deck_reaper = deckInfo.account_deck_reaper;
		gc.decks.Add(clonedDeck, newDeck);

		// Change the screen
		gc.currentDeckId = clonedDeck;
		gc.currentDeck = newDeck;

		DeckScript deckScript = Instantiate(deckPrefab, playerDeckView.transform).GetComponent<DeckScript>();
		deckScript.deckInfo = newDeck;
		deckScript.deckNameText.text = newDeck.account_deck_name;

		LayoutRebuilder.ForceRebuildLayoutImmediate(playerDeckView.GetComponent<RectTransform>());
	}

	public void ImportDeckButton()
	{
		importScreen.SetActive(true);

		// If we have a deck selected, load the cards into the text field
		if (gc.currentDeck != null)
		{
			// Builds an export string of the selected deck in the same name-plus-ids JSON form
			// that ImportDeckChange and ImportDeckConfirm parse.
			string uid = "";

			// The stored card list is JSON with uuids and ids arrays; only its first element is
			// used. If it cannot be read, the screen stays open with the old input text.
			DeckData[] decklist = JsonHelper.FromJson<DeckData>(gc.currentDeck.account_deck_cardlist);
			if (decklist == null || decklist.Length == 0)
			{
				Debug.Log("Deck is null " + gc.currentDeck.account_deck_cardlist);
				return;
			}

			// Each uuid is resolved through gc.checkpoint.FindCard; uuids with no match are left
			// out of the export.
			List<string> uuids = new List<string>(decklist[0].uuids);
			List<RNFT> nfts = new List<RNFT>();
			for (int i=0;i<uuids.Count;i+=1)
			{
				RCard card = gc.checkpoint.FindCard(uuids[i]);
				if (card != null)
				{
					nfts.Add(card.nft);
				}
			}
			
			List<uint> ids = new List<uint>(decklist[0].ids);
			for (int i=0;i<ids.Count;i+=1)
			{
				// Plain ids are wrapped in RNFT objects so both sources are joined the same way;
				// only ID is read afterwards.
				RNFT nft = new RNFT(RTYPE.R_CARD, "", ids[i], 0, 0, 0, "", "");
				nfts.Add(nft);
			}

			// Comma-joins the ids, so cards 12 and 40 give "12,40".
			for (int i=0;i<nfts.Count;i+=1)
			{
				uid += nfts[i].ID.ToString();
				if (i<nfts.Count-1)
					uid += ",";
			}
			// For a deck named Red this gives {"name":"Red","ids":[12,40]}.
			importInput.text = "{\"name\":\"" + gc.currentDeck.account_deck_name + "\",\"ids\":[" + uid + "]}";
		}
		else
		{
			importInput.text = "";
		}

		// Stays disabled until ImportDeckChange accepts the text.
		importButton.interactable = false;
	}

	public void ImportDeckChange()
	{
        // The text passes only if it parses and each id loads a card whose setCardID is not 0. An
        // empty ids array passes.
        DeckDataName[] importDeclist = JsonHelper.FromJson<DeckDataName>(importInput.text);
		if (importDeclist == null || importDeclist.Length == 0)
		{
			importButton.interactable = false;
			return;
		}

		// They have to be all cards we know
		List<uint> ids = new List<uint>(importDeclist[0].ids);
		for (int i=0;i<ids.Count;i+=1)
		{
			if (gc.LoadCardID(ids[i]).setCardID == 0)
			{
				Debug.Log("Not a valid cardID " + ids[i].ToString());
				importButton.interactable = false;
				return;
			}
		}

		importButton.interactable = true;
	}

	public void ImportDeckConfirm()
	{
		DeckDataName[] deck = JsonHelper.FromJson<DeckDataName>(importInput.text);
		if (deck == null)
		{
			Debug.Log("Not a valid json string");
			return;
		}

		// The ids as strings are used both in the log line and in the dextra field sent to the
		// server.
		List<uint> ids = new List<uint>(deck[0].ids);
		List<string> uuids = new List<string>();
		for (int i=0;i<ids.Count;i+=1)
		{
			uuids.Add(ids[i].ToString());
		}

		importDeckData = deck[0];
		Debug.Log("Importing new deck " + importDeckData.name + " " + String.Join(",", uuids.ToArray()));

		CardInfo reaperCard = null;
    	string colorStr = "";
		// The first card, in list order, that is an Orb, or a Reaper with a costed ability,
		// decides the deck colour and reaper. A Reaper with no costed ability is remembered but
		// scanning goes on, so a later card can replace it.
		for (int i = 0; i < ids.Count; i += 1)
		{
			CardInfo card = gc.LoadCardID(ids[i]);
			if (card == null)
				continue;

			if (card.categoryID == TYPE.Orb)
			{
				reaperCard = card;
				// For an Orb, the colour is the symbols of all of its harvest types.
				for (int k=0;k<card.harvest.Count;k+=1)
				{
					colorStr += Card.ConvertTypeToSymbol(card.harvest[k].type).Replace("%", "");
				}
				break;
			}
			else
			if (card.categoryID == TYPE.Reaper)
			{
				reaperCard = card;

				// For a Reaper, abilities are scanned from last to first and the first one found
				// with a cost gives the colour symbols.
				bool foundState = false;
				for (int k=card.abilities.Count-1;k>=0;k-=1)
				{
					if (card.abilities[k].cost.Count > 0)
					{
						for (int m=0;m<card.abilities[k].cost.Count;m+=1)
						{
							colorStr += Card.ConvertTypeToSymbol(card.abilities[k].cost[m].type).Replace("%", "");
						}

						foundState = true;
						break;
					}
				}

				if (foundState)
					break;
			}
		}
		// Every G is stripped unless the whole string is exactly "G": "GR" becomes "R", and "G"
		// stays "G".
		if (colorStr != "G" && colorStr != "")
			colorStr = colorStr.Replace("G", "");

		// For an Orb, the reaper id is the setCardID of the card named by its first AA_TRANSFORM
		// ability, if that card loads; otherwise it is the card's own setCardID.
		uint reaperId = 0;
		if (reaperCard != null)
		{
			reaperId = reaperCard.setCardID;
			if (reaperCard.categoryID == TYPE.Orb)
			{
				CardInfo transformCard = null;
				for (int k=0;k<reaperCard.abilities.Count;k+=1)
				{
					if (reaperCard.abilities[k].ability == ABILITY.AA_TRANSFORM)
					{
						transformCard = gc.LoadCardID(reaperCard.abilities[k].cardRef);
						break;
					}
				}

				if (transformCard != null)
					reaperId = transformCard.setCardID;
			}
		}

        Dictionary<string, string> fields = new Dictionary<string, string>();
		fields.Add("pk", gc.checkpoint.playerPublicKey);
		// Id "0" asks for a new deck. The list goes as comma-separated ids in dextra, and dlist is
		// left empty.
		fields.Add("did", "0");
		fields.Add("dname", deck[0].name);
		fields.Add("dcolor", colorStr);
		fields.Add("dreaper", reaperId.ToString());
		fields.Add("dlist", "");
		fields.Add("dextra", String.Join(",", uuids.ToArray()));
		gc.SendWebServerMessage("SAVEDECK", fields, ImportDeckCallback);
	}

	private void ImportDeckCallback(string args)
	{
		if (args == "FAILED")
		{
			Debug.Log("Failed to save deck...");
			return;
		}

		// A valid reply has exactly three space-separated parts, and the third is the new deck id,
		// so "A B 57" gives 57.
		string[] strArrSpace = args.Split(' ');
        if (strArrSpace.Length != 3)
        {
            Debug.Log("Wrong deck reply status " + args);
            return;
        }

        uint deckId = 0;
        uint.TryParse(strArrSpace[2], out deckId);
		if (deckId == 0)
		{
			Debug.Log("Deck ID is 0... " + args);
			return;
		}

		DeckInfoClass importedDeck = new DeckInfoClass();

		// Rebuilt from importDeckData, which ImportDeckConfirm stored before sending.
		List<uint> ids = new List<uint>(importDeckData.ids);
		List<string> uuids = new List<string>();
		for (int i=0;i<ids.Count;i+=1)
		{
			uuids.Add(ids[i].ToString());
		}

		// Find the reaperCardID from the harvestList, search for the orb
		uint setCardID = 0;
		// Only the first Orb in the list is used, and Reapers are ignored here. setCardID stays 0
		// when there is none, and that value goes to the builder's GetDeckColor and GetDeckReaper.
		for (int i=0;i<ids.Count;i+=1)
		{
			CardInfo reaper = gc.LoadCardID(ids[i]);
			if (reaper == null)
				continue;

			if (reaper.categoryID == TYPE.Orb)
			{
				setCardID = reaper.setCardID;
				break;
			}
		}

		// Stored in the same uuids/ids JSON shape that ImportDeckButton reads, for example
		// {"uuids":[],"ids":[12,40]}.
		string strCardList = "{\"uuids\":[],\"ids\":[" + String.Join(",", uuids.ToArray()) + "]}";

		// Add the new deck to our list
		DeckBuilderScript deckBuilderScript = gc.deckBuilderScreen.GetComponent<DeckBuilderScript>();
		importedDeck.account_deck_name = importDeckData.name;
		importedDeck.account_deck_id = deckId;
		importedDeck.account_deck_cardlist = strCardList;
		// The new deck is stored as not valid, "0".
		importedDeck.account_deck_valid = "0";
		importedDeck.account_deck_colors = deckBuilderScript.GetDeckColor(setCardID);
		importedDeck.account_deck_reaper = deckBuilderScript.GetDeckReaper(setCardID);
		// Add throws if gc.decks already has this id.
		gc.decks.Add(deckId, importedDeck);

		// Change the screen
		gc.currentDeckId = deckId;
		gc.currentDeck = importedDeck;
		DeckScript deckScript = Instantiate(deckPrefab, playerDeckView.transform).GetComponent<DeckScript>();
		deckScript.deckInfo = importedDeck;
		deckScript.deckNameText.text = importedDeck.account_deck_name;

		LayoutRebuilder.ForceRebuildLayoutImmediate(playerDeckView.GetComponent<RectTransform>());

		// The import screen closes only here; any failed reply leaves it open.
		importScreen.SetActive(false);
	}

    public void SelectDeck()
    {
        // A selected deck that is not among the player's own but has deck data is cloned. The
        // clone request is answered later, so the screen switches right away and CloneDeckCallback
        // changes the selection when the reply comes.
        if (gc.currentDeckId != 0 && !gc.decks.ContainsKey(gc.currentDeckId) && gc.currentDeck != null)
        {
            // It's someone else's deck, we need to clone it
            CloneDeckButton();
        }
        
        PlayGameScript playGameScript = gc.playScreen.GetComponent<PlayGameScript>();
        // PlayGameScript.Update is called directly before the play screen is shown.
        playGameScript.Update();

        gc.playScreen.SetActive(true);
        gameObject.SetActive(false);
    }

    public void ShowSharedScreen()
    {
        // The notice is shown until CloseSharedScreen has stored 1 under "shared".
        if (!PlayerPrefs.HasKey("shared") || 
        	PlayerPrefs.GetInt("shared") != 1)
        {
            sharedNotifScreen.SetActive(true);
            return;
        }

        sharedNotifScreen.SetActive(false);
    }

    public void CloseSharedScreen()
    {
        sharedNotifScreen.SetActive(false);
        PlayerPrefs.SetInt("shared", 1);
        // Saved at once so the dismissal is on disk now rather than only at a later save.
        PlayerPrefs.Save();
    }
}

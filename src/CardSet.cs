/*
 * Holds one set of cards keyed by unique ID, created either empty or from a CSV in which each row
 * that has an ID becomes a Card. The CSV constructor fills cardSet, tracks the lowest and highest
 * ID as the set's range, and then regenerates keyword and ability text that contains "%CARD". It
 * then looks up foreground and middleground sprite arrays through Addressables under the set name
 * plus "FG" or "MG" and loads them asynchronously into dictionaries. init becomes true when the FG
 * lookup finds nothing or when either sprite load succeeds. GetCard checks this set first and
 * otherwise asks the game controller to load the card.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Serialization;
using UnityEngine.UI;

[System.Serializable]
public class CardSet
{
    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc;
    public string setName;
    public uint setID;
    public Dictionary<uint, Card> cardSet;    //Translation cardSetID --> Card

    public Dictionary<int, Sprite> cardFgSprites;
    public Dictionary<int, Sprite> cardMgSprites;

    public uint setMinRange;
    public uint setMaxRange;

    public bool init;

    public CardSet(GameControllerScript gcs, uint id, string name)
    {
        gc = gcs;
        setName = name;
        setID = id;

        cardSet = new Dictionary<uint, Card>();
        cardFgSprites = new Dictionary<int, Sprite>();
        cardMgSprites = new Dictionary<int, Sprite>();

        // Gives an empty range: for id 3, setMinRange is 3001 and setMaxRange 3000, so CardExists
        // rejects every ID until the range is widened.
        setMinRange = id * 1000 + 1;
        setMaxRange = setMinRange-1;

        init = false;
    }

    public CardSet(GameControllerScript gcs, uint id, TextAsset csv)
    {
        gc = gcs;

        CSVParserScript p = new CSVParserScript(csv,1);

        // With no rows, setID is 0, cardSet and the sprite dictionaries stay null, and init stays
        // false.
        if (p.csvData.Count == 0)
        {
            Debug.Log("Card Set "+id+" is empty!");
            setID = 0;
            return;
        }

        setID = id;
        setName = p.csvData[0][0];
        cardSet = new Dictionary<uint, Card>();

        // Starting min high and max at 0 lets the first parsed ID replace both; IDs 5003 and 5001
        // give the range 5001..5003. If no row has an ID, min stays above max and the range is
        // empty.
        setMinRange = 100000000;
        setMaxRange = 0;

        init = false;

        // Rows are read from last to first, and row 0 counts too if it has an ID. uint.Parse
        // throws on a non-numeric ID, and Dictionary.Add throws on a duplicate ID.
        for (int i=(p.csvData.Count - 1); i >= 0;i--)  
        {
            // A row shorter than three columns holds no ID and is skipped.
            if ((p.csvData[i].Count > (int)CARDFIELD.CardUniqueID) && (p.csvData[i][(int)CARDFIELD.CardUniqueID] != ""))
            {
                Card c = new Card(gc, this, p.csvData[i]);
                cardSet.Add(uint.Parse(p.csvData[i][(int)CARDFIELD.CardUniqueID]),c);

                if (uint.Parse(p.csvData[i][(int)CARDFIELD.CardUniqueID]) < setMinRange) 
                {
                    setMinRange = uint.Parse(p.csvData[i][(int)CARDFIELD.CardUniqueID]);
                }
                if (uint.Parse(p.csvData[i][(int)CARDFIELD.CardUniqueID]) > setMaxRange)
                {
                    setMaxRange = uint.Parse(p.csvData[i][(int)CARDFIELD.CardUniqueID]);
                }
            }
        }

        // Second pass, run only after every row is in cardSet.
        foreach (KeyValuePair<uint, Card> entry in cardSet) {
            Card c = entry.Value;
            // If keywordsStr contains %CARD we find the card itself AND add it's keywords to the instance.
            if (c.cardInfo.keywordsStr.Contains("%CARD"))
            {
                c.cardInfo.keywordsStr = Card.GenerateKeywordsString(gcs, c.cardInfo);
            }
            if (c.cardInfo.abilitiesStr.Contains("%CARD"))
            {
                c.cardInfo.abilitiesStr = Card.GenerateAbilitiesString(gcs, c.cardInfo);
            }
        }

        try
        {
            string setSpriteFGString = setName + "FG";
            string setSpriteMGString = setName + "MG";

            // Checking that the key has a location before loading keeps a missing asset from
            // starting a load. A missing FG asset still sets init, so the set counts as ready
            // without sprites.
            Addressables.LoadResourceLocationsAsync(setSpriteFGString).Completed += validateAsync1 =>
            {
                if (validateAsync1.Status != AsyncOperationStatus.Succeeded || validateAsync1.Result.Count <= 0)
                {
                    // No foreground sprite for this card set
                    Debug.Log("Error: " + setSpriteFGString + " does not exist.");
                    init = true;
                }
                else
                {
                    Addressables.LoadAssetAsync<Sprite[]>(setSpriteFGString).Completed += LoadSpritesFGWhenReady;
                }
            };

            // A missing MG asset only logs and leaves init as it is.
            Addressables.LoadResourceLocationsAsync(setSpriteMGString).Completed += validateAsync2 =>
            {
                if (validateAsync2.Status != AsyncOperationStatus.Succeeded || validateAsync2.Result.Count <= 0)
                {
                    // No middleground sprite for this card set
                    Debug.Log("Error: " + setSpriteMGString + " does not exist.");
                    return;
                }
                else
                {
                    Addressables.LoadAssetAsync<Sprite[]>(setSpriteMGString).Completed += LoadSpritesMGWhenReady;
                }
            };
        }
        catch (Exception)
        {
            Debug.Log("Error: No sprites for set " + setName);
        }
    }

    /// <summary>
    /// Each sprite is keyed by the integer after its first underscore, so "X_12" and "X_12_b" both
    /// give key 12. A name with no underscore or a non-numeric part throws, as does a repeated key.
    /// A failed load changes nothing.
    /// </summary>
    private void LoadSpritesFGWhenReady(AsyncOperationHandle<Sprite[]> handleToCheck)
    {
        if (handleToCheck.Status == AsyncOperationStatus.Succeeded)
        {
            // A new dictionary replaces any earlier one, so earlier entries are dropped.
            cardFgSprites = new Dictionary<int, Sprite>();
            for (int i = 0; i < handleToCheck.Result.Length; i++)
            {
                string[] tmp = handleToCheck.Result[i].name.Split('_');
                cardFgSprites.Add(int.Parse(tmp[1]), handleToCheck.Result[i]);
            }
            init = true;
        }
    }

    private void LoadSpritesMGWhenReady(AsyncOperationHandle<Sprite[]> handleToCheck)
    {
        if (handleToCheck.Status == AsyncOperationStatus.Succeeded)
        {
            cardMgSprites = new Dictionary<int, Sprite>();
            for (int i = 0; i < handleToCheck.Result.Length; i++)
            {
                string[] tmp = handleToCheck.Result[i].name.Split('_');
                cardMgSprites.Add(int.Parse(tmp[1]), handleToCheck.Result[i]);
            }
            init = true;
        }
    }

    public bool CardExists(uint cardSetID)
    {
        // The range test rejects IDs outside min..max before the dictionary lookup.
        if (cardSetID < setMinRange || cardSetID > setMaxRange)
        {
            return false;
        }

        if (!cardSet.ContainsKey(cardSetID))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns a local card when it exists. Otherwise gc.LoadCardID may give info whose sourceSet
    /// is another set, and the card is looked up in that set's dictionary. It returns null when the
    /// card is found nowhere.
    /// </summary>
    public Card GetCard(uint cardSetID)
    {
        if (!CardExists(cardSetID))
        {
            // First step: try dynamic loading. Maybe the card does not yet exist simply because it was not yet required.
            CardInfo info = gc.LoadCardID(cardSetID);
            
            if (info != null && info.sourceSet != null && info.sourceSet.cardSet!=null)
            {
                info.sourceSet.cardSet.TryGetValue(cardSetID, out Card card);

                if (card != null)
                {
                    return card;
                }
                else
                {
                    Debug.Log("Card does not exist " + cardSetID);
                }
            }
            return null;
        }

        else
        {
            cardSet.TryGetValue(cardSetID, out Card c);
            return c;
        }
    }
}

using System;
using UnityEngine;
using UnityEngine.Events;
using Application = UnityEngine.Device.Application;
using Debug = UnityEngine.Debug;
using Random = System.Random;

public struct DECKCARD {
    public uint amount;
    public uint setCardID;

    /// <summary>
    /// Pairs a card's index in the CardUnit list with how many copies the deck holds, unlike
    /// DECKCARDID, which tracks one copy per entry.
    /// </summary>
    public DECKCARD(uint n, uint cuID) {
        amount = n;
        setCardID = cuID;
    }
}

#region DECKCARDID

[Serializable]
public struct DECKCARDID {
    /// <summary>
    /// Counts copies of the same setCardID starting at 1.
    /// </summary>
    public uint deckCardID;
    public uint setCardID;

    /// <summary>
    /// The ID of a card which is unique within the context of a deck. The first Serra's Realm would have ID 1, the second would have ID 2,
    /// the fourth would have 4 and so on.
    /// </summary>
    /// <param name="deID">ID unique within the context of the deck</param>
    /// <param name="cuID">ID of card in the CardUnit list</param>
    public DECKCARDID(uint deID, uint cuID) {
        deckCardID = deID;
        setCardID = cuID;
    }
}

#endregion

#region DECK

[Serializable]
public class DeckInfoClass {
    public uint account_deck_id;
    public string account_deck_name;
    public string account_deck_cardlist; //"card_id_card_number_card_id_card_number_card_id_card_number_card_id_card_number";
    public string account_deck_colors;
    public uint account_deck_reaper;
    public string account_deck_valid;
    /// <summary>
    /// Only the values 0, 1 and 2 carry meaning here; the field stays an int rather than an enum so
    /// it maps directly onto the serialized record.
    /// </summary>
    public int account_deck_shared; //0 is not shared, 1 is shared but no opponent, 2 both players
    public string account_deck_state; //PUBLIC, PROTECTED OR PRIVATE
}

#endregion

#region SHAREDCARD

[Serializable]
public class SharedCardInfo {
    public uint card_id;
}

#endregion

/// <summary>
/// A deck card list as JSON: {"uuids":["a","b"],"ids":[12,12]}.
/// </summary>
[Serializable]
public class DeckData
{
    public string[] uuids;
    public uint[] ids;
}

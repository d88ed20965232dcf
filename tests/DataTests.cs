/*
 * Parses a deck list the way the server sends it: an array whose card list is itself JSON inside a
 * string. It then checks that this nested string survives a JsonUtility round trip unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class DataTests
{
    [Fact]
    public void DeckInfoListRoundTripsThroughJsonHelper()
    {
        string json = "[{\"account_deck_id\":57,\"account_deck_name\":\"Mine\",\"account_deck_cardlist\":\"{\\\"uuids\\\":[\\\"a\\\"],\\\"ids\\\":[1001,1001]}\",\"account_deck_colors\":\"B\",\"account_deck_reaper\":1001,\"account_deck_valid\":\"1\",\"account_deck_shared\":2,\"account_deck_state\":\"PUBLIC\"}]";
        DeckInfoClass[] decks = JsonHelper.FromJson<DeckInfoClass>(json);
        Assert.Single(decks);
        Assert.Equal(57u, decks[0].account_deck_id);
        Assert.Equal(2, decks[0].account_deck_shared);
        // The card list string is parsed a second time, this time into DeckData.
        DeckData list = JsonHelper.FromJson<DeckData>(decks[0].account_deck_cardlist)[0];
        Assert.Equal(new uint[] { 1001, 1001 }, list.ids);
        Assert.Equal("a", list.uuids[0]);
        DeckInfoClass back = JsonUtility.FromJson<DeckInfoClass>(JsonUtility.ToJson(decks[0]));
        Assert.Equal(decks[0].account_deck_cardlist, back.account_deck_cardlist);
    }
}

/*
 * Tests the client's deck list and deck builder against the fixture's server. AsGuest signs a new
 * guest in, waits for its account to reach the server and lets the test give it decks or cards
 * there. It then opens the deck list and runs the test's lines. Deck builds a deck record, Give
 * replaces an account's decks and Stored copies them back, both under a lock on the server's deck
 * map. The asserts read the screens and the decks the server stored after the run.
 */
using System.Text.RegularExpressions;
using Xunit;
using static ScreenText;

[Collection("server")]
public class DeckJobsTests
{
    readonly ServerFixture fixture;
    public DeckJobsTests(ServerFixture fixture) { this.fixture = fixture; }

    const string Mine = "Canvas/DeckSelect/playerDeckView/deckPrefab(Clone)/deckNameText: ";

    /// <summary>A new guest signs in; on the server, prepare gets its account; then the lines run on the deck list (opened from the play screen).</summary>
    string AsGuest(Client client, Action<Account> prepare, params string[] lines)
    {
        // The callback returns null until the account for the stored guest name exists and has a
        // public key. Any failure of the lookup counts as not ready yet.
        return client.Run(new[] { "click AccountScript.PlayAsGuest", "wait 5" }, () =>
        {
            Account a = null;
            try { a = fixture.Server.Accounts.ByGuestName(client.Pref("loginGuest")); } catch (Exception) { }
            if (a == null || a.PubKey == "") return null;
            prepare(a);
            return new[] { "click LobbyScript.playButton", "wait 1", "click PlayGameScript.selectDeck", "wait 1.5" }.Concat(lines).ToArray();
        });
    }

    /// <summary>
    /// A random id in [1000, 100000000) keeps decks apart. A deck with no state text is valid "1";
    /// any state text makes it "0".
    /// </summary>
    static DeckInfoClass Deck(string name, string state = "") => new DeckInfoClass { account_deck_id = (uint)Random.Shared.Next(1000, 100000000),
        account_deck_name = name, account_deck_cardlist = "{\"uuids\":[],\"ids\":[1002,1003,1003]}", account_deck_colors = "B", account_deck_reaper = 1001,
        account_deck_valid = state == "" ? "1" : "0", account_deck_state = state };

    /// <summary>
    /// Give replaces the account's whole list instead of adding to it.
    /// </summary>
    void Give(Account a, params DeckInfoClass[] decks) { lock (fixture.Server.Decks) fixture.Server.Decks[a.Id] = decks.ToList(); }

    /// <summary>
    /// Returns a copy taken under the lock.
    /// </summary>
    List<DeckInfoClass> Stored(Account a) { lock (fixture.Server.Decks) return fixture.Server.Decks[a.Id].ToList(); }

    [Fact]
    public void ListsMyAndTheSharedDecksAndSelectsOne()
    {
        var client = new Client();
        string screen = AsGuest(client, a => Give(a, Deck("Alpha"), Deck("Beta", "Deck is illegal for play. Cause : DECKSIZE")), "show",
            "click DeckSelectScript.confirmButton", "click DeckScript[Beta].OnClick", "wait 1", "click DeckSelectScript.ToggleSharedDecks", "show",
            "click DeckSelectScript.confirmButton", "wait 1", "show");
        // The screen is cut at the refused confirm. shows[0] is the list before any selection;
        // shows[1] is after Beta was picked and the shared view toggled.
        string[] shows = screen.Split("DeckSelectScript.confirmButton is not interactable\n");    // nothing was selected yet
        Assert.Contains("Canvas/DeckSelect/sharedDeckView/deckPrefab(Clone)/deckNameText: Season Sampler\n", shows[0]);
        Assert.Contains("Canvas/DeckSelect/sharedDeckView/deckPrefab(Clone)/shared: Shared\n", shows[0]);
        Assert.Contains("Canvas/DeckSelect/sharedDeckText: Shared Season Decks (1):\n", shows[0]);
        Assert.Contains(Mine + "Alpha\n", shows[0]);
        Assert.Contains(Mine + "Beta\nCanvas/DeckSelect/playerDeckView/deckPrefab(Clone)/invalid: Invalid\n", shows[0]);
        Assert.Contains("Canvas/DeckSelect/playerDeckText: Your Decks (2):\n", shows[0]);
        Assert.DoesNotContain("sharedDeckView", shows[1]);    // collapsed
        Assert.Contains("Canvas/DeckSelect/validStateText: Deck is illegal for play. Cause : DECKSIZE\n", shows[1]);
        // Collapsing the shared decks is stored as a pref.
        Assert.Equal("0", client.Pref("visibleSharedDecks"));
        Assert.Equal("Beta", Line(screen, "Canvas/Play/selectedDeck/deckNameText"));
        Assert.DoesNotContain("Canvas/DeckSelect/", screen.Substring(screen.LastIndexOf("Canvas/Play/selectedDeck")));
    }

    /// <summary>
    /// Each card name becomes that many double-click lines, so ("Plain", 2) gives two clicks on the
    /// Plain card.
    /// </summary>
    static IEnumerable<string> Add(params (string card, int times)[] cards) =>
        cards.SelectMany(c => Enumerable.Repeat("click CardUIScript[" + c.card + "].OnCardDoubleClick", c.times));

    [Fact]
    public void BuildsADeckFromOwnedAndSharedCardsAndSavesIt()
    {
        Account me = null;
        List<RNFT> fogs = null, mends = null;
        // The builder is opened and shrunk, filtered by library and by search with the counts
        // shown, and the filters are reset before the deck is named.
        var lines = new List<string> { "click DeckSelectScript.CreateNewDeck", "wait 1", "type DeckBuilderScript.scaleSlider 0.5", "type DeckBuilderScript.libraryFilter 1",
            "show DeckBuilderScript.cardListParent.transform.childCount", "type DeckBuilderScript.libraryFilter 2", "type DeckBuilderScript.searchFilter Echo",
            "show DeckBuilderScript.searchFilter.text", "show DeckBuilderScript.cardListParent.transform.childCount", "type DeckBuilderScript.searchFilter ",
            "type DeckBuilderScript.libraryFilter 0", "type DeckBuilderScript.deckName Hybrid" };
        lines.AddRange(Add(("Plain", 4), ("Lantern", 1), ("Pale", 1), ("Dusk", 1)));    // 1 owned + 2 more copies, a shared card, the orb replaces the reaper
        lines.AddRange(new[] { "click DeckCardItemScript[Plain].OnPointerEnter", "click DeckCardItemScript[Plain].DecreaseCount",    // the entering click is swallowed
            "click DeckCardItemScript[Lantern].OnPointerEnter", "show DeckBuilderScript.hoverCard.originalCard.cardName.text", "show DeckBuilderScript.hoverCard.helpView.keywords.Count" });
        lines.AddRange(new[] { "wait 1", "show", "show DeckBuilderScript.deckCount.color", "click DeckBuilderScript.SaveDeck", "wait 1.5", "show",
            "click DeckScript[Hybrid].OnClick", "wait 1" });    // the saved deck is the selected one: a second click edits it
        // The edit adds 15 cards to the 5 already saved, which reaches 20, the count that shows
        // white.
        lines.AddRange(Add(("Lantern", 2), ("Rust", 3), ("Stone", 3), ("Sudden", 3), ("Small", 3), ("Thick", 1)));
        lines.AddRange(new[] { "wait 1", "show DeckBuilderScript.deckCount.text", "show DeckBuilderScript.deckCount.color", "click DeckBuilderScript.SaveDeck", "wait 1.5",
            "show", "click DeckScript[Hybrid].OnClick", "wait 1" });
        // One more Thick card is added and the deck is saved again.
        lines.AddRange(Add(("Thick", 1)).Append("click DeckBuilderScript.SaveDeck").Append("wait 1.5").Append("show"));
        // The Old deck is opened with a double click and saved unchanged.
        lines.AddRange(new[] { "wait 3", "click DeckScript[Old].OnClick", "click DeckScript[Old].OnClick", "wait 1", "click DeckBuilderScript.SaveDeck", "wait 1.5" });
        // the set also holds a card referencing an unknown card, cards referencing each other and a row without an id
        string set = Path.Combine(fixture.Server.DataDir, "sets", "1.csv"), given = File.ReadAllText(set);
        // Rows are appended to the set file for this run. finally writes the original text back,
        // so other tests load the set unchanged.
        File.AppendAllText(set, string.Concat(new[] { (1010, 1099), (1011, 1012), (1012, 1013), (1013, 1012) }.Select(c =>
            "Sample,1," + c.Item1 + ",9,4,Ally,Common,3,Echo " + c.Item1 + ",Ally,%B,1,,AA_TRANSFORM C:%B T:" + c.Item2 + "\n")) + "Notes,draft\n");
        var client = new Client();
        string screen;
        try
        {
            screen = AsGuest(client, a =>
            {
                me = a;
                // One copy each of two cards, then two copies each of two more. The lists of the
                // latter are kept for the asserts.
                foreach (uint id in new uint[] { 1006, 1008 }) fixture.Server.Mine(a.PubKey, RTYPE.R_CARD, id);
                mends = fixture.Server.Mine(a.PubKey, RTYPE.R_CARD, 1007, 2);
                fogs = fixture.Server.Mine(a.PubKey, RTYPE.R_CARD, 1009, 2);
                // the chain burns the second copy without the client hearing of it
                fixture.Server.RecordTx(Chain.TxLine(TXID.TX_BURN, "1,elsewhere,1,0,1," + fogs[1].Print() + ",0,0"));
                DeckInfoClass old = Deck("Old");
                old.account_deck_cardlist = "{\"uuids\":[\"" + mends[1].UUID + "\"],\"ids\":[]}";    // the second copy
                Give(a, old);
            }, lines.ToArray());
        }
        finally { File.WriteAllText(set, given); }

        Assert.Contains("\n4\n", screen);    // the "Owned" filter lists the four mined cards
        Assert.Contains("\nEcho\n4\n", screen);
        Assert.Contains("\nLantern Keeper\n1\n", screen);    // the help of the hovered card alone
        Assert.Equal("0.5", client.Pref("deckListSize"));
        const string item = "Canvas/DeckBuilder/deckListParent/deckCardPrefab(Clone)/";
        Assert.Contains(item + "cardCounterText: 1\n" + item + "cardNameText: Dusk Orb\n", screen);
        Assert.Contains(item + "cardCounterText: 3\n" + item + "cardNameText: Plain Buckler\n", screen);
        Assert.Contains(item + "cardCounterText: 1\n" + item + "cardNameText: Lantern Keeper\n", screen);
        Assert.DoesNotContain(item + "cardNameText: Pale Warden", screen);
        Assert.Contains("Canvas/DeckBuilder/deckCount: 5\nRGBA(1.000, 0.000, 0.000, 1.000)\n", screen);    // red below DECKCARDS (20)
        Assert.Contains("Canvas/DeckSelect/validStateText: Deck is illegal for play. Cause : DECKSIZE\n", screen);
        // The part between the 20-card count shown in white and the next "DECK IS ILLEGAL" lists
        // Hybrid with no invalid mark.
        string legal = screen.Split("20\nRGBA(1.000, 1.000, 1.000, 1.000)\n")[1].Split("DECK IS ILLEGAL")[0];
        Assert.Contains(Mine + "Hybrid\n", legal);
        Assert.DoesNotContain("Invalid", legal);
        Assert.Equal("Illegal card UUIDs, triggered a resync of your library...", Line(screen, "Canvas/DeckSelect/validStateText"));
        // Saving the Old deck left its uuid list unchanged.
        Assert.Equal(new[] { mends[1].UUID }, JsonHelper.FromJson<DeckData>(Stored(me).Single(d => d.account_deck_name == "Old").account_deck_cardlist)[0].uuids);
        DeckInfoClass stored = Stored(me).Single(d => d.account_deck_name == "Hybrid");
        // The server stores Hybrid as invalid with INVNFTS, and the list still holds the copy that
        // was burned on the chain.
        Assert.Equal(("Hybrid", "0", "Deck is illegal for play. Cause : INVNFTS"), (stored.account_deck_name, stored.account_deck_valid, stored.account_deck_state));
        Assert.Contains(fogs[1].UUID, stored.account_deck_cardlist);
    }

    [Fact]
    public void DeletesADeck()
    {
        Account me = null;
        // The first delete has nothing selected; the second one removes Beta.
        string screen = AsGuest(new Client(), a => Give(me = a, Deck("Alpha"), Deck("Beta")), "click DeckSelectScript.DeleteDeckButton",
            "click DeckScript[Beta].OnClick", "click DeckSelectScript.DeleteDeckButton", "wait 1", "show");
        Assert.Contains("Canvas/DeckSelect/playerDeckText: Your Decks (1):\n", screen);
        Assert.Contains(Mine + "Alpha\n", screen);
        Assert.DoesNotContain(Mine + "Beta", screen);
        Assert.Equal("Alpha", Assert.Single(Stored(me)).account_deck_name);
    }

    [Fact]
    public void ClonesADeckAndASharedDeckOnSelect()
    {
        Account me = null;
        // The first clone has nothing selected. Then Alpha is cloned, and selecting the shared
        // Season deck and confirming makes a clone of it.
        string screen = AsGuest(new Client(), a => Give(me = a, Deck("Alpha")), "click DeckSelectScript.CloneDeckButton",
            "click DeckScript[Alpha].OnClick", "click DeckSelectScript.CloneDeckButton", "wait 1", "show",
            "click DeckScript[Season].OnClick", "click DeckSelectScript.confirmButton", "wait 1.5", "show");
        Assert.Contains("No deck selected", screen);
        Assert.Contains(Mine + "AlphaClone\n", screen);
        Assert.Contains("Canvas/DeckSelect/playerDeckText: Your Decks (2):\n", screen);
        Assert.Equal("Season SamplerClone", Line(screen, "Canvas/Play/selectedDeck/deckNameText"));
        List<DeckInfoClass> stored = Stored(me);
        Assert.Equal(new[] { "Alpha", "AlphaClone", "Season SamplerClone" }, stored.Select(d => d.account_deck_name));
        // The clone has the same card list as its source.
        Assert.Equal(stored[0].account_deck_cardlist, stored[1].account_deck_cardlist);
        Assert.Contains("1009,1009", stored[2].account_deck_cardlist);
    }

    [Fact]
    public void ExportsAndImportsADeckAsJson()
    {
        Account me = null;
        // Selecting Alpha and opening import shows Alpha exported as JSON. The first import names
        // card 1099 and is refused; the second one is stored.
        string screen = AsGuest(new Client(), a => Give(me = a, Deck("Alpha")), "click DeckScript[Alpha].OnClick", "click DeckSelectScript.ImportDeckButton", "show",
            "type DeckSelectScript.importInput {\"name\":\"Copied\",\"ids\":[1002,1003,1099]}", "click DeckSelectScript.importButton",
            "type DeckSelectScript.importInput {\"name\":\"Copied\",\"ids\":[1002,1003,1003]}", "click DeckSelectScript.importButton", "wait 1.5", "show");
        Assert.Contains("Canvas/DeckSelect/importScreen/importInput: {\"name\":\"Alpha\",\"ids\":[1002,1003,1003]}\n", screen);
        Assert.Single(Regex.Matches(screen, "DeckSelectScript.importButton is not interactable"));    // 1099 is no known card
        Assert.Contains(Mine + "Copied\n", screen);
        Assert.Contains("Canvas/DeckSelect/playerDeckText: Your Decks (2):\n", screen);
        DeckInfoClass copied = Stored(me)[1];
        // The imported deck takes its name and ids from the JSON, with colours B and reaper 1001.
        Assert.Equal(("Copied", "{\"uuids\":[],\"ids\":[1002,1003,1003]}", "B", 1001u), (copied.account_deck_name, copied.account_deck_cardlist, copied.account_deck_colors, copied.account_deck_reaper));
    }
}

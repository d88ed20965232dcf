/*
 * Exercises the client's chain features against the fixture's server: block sync, rewards, packs
 * and the collection, card actions, the market and token transfers. Each test signs in fresh
 * guests and shapes the chain on the server with Deposit, Mine and RecordTx. It then runs the
 * client's command lines and checks the screen text, the logged messages and the saved checkpoint.
 * Balances are in thousandths of a token, so a deposit of 5000 shows as 5 in goldText. Several
 * tests split the output at "commands: show" and check each part on its own.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using Xunit;
using static ScreenText;

/// <summary>Chain sync, rewards, collection, market and tokens, through the program and the stand-in chain.</summary>
[Collection("server")]
public class ChainJobsTests
{
    readonly ServerFixture fixture;
    StandInServer Server => fixture.Server;
    public ChainJobsTests(ServerFixture fixture) { this.fixture = fixture; }

    /// <summary>
    /// Path prefixes of the bank panel in the lobby and of the collection's action panel, placed
    /// before field names in the asserts.
    /// </summary>
    const string Bank = "Canvas/Lobby/Bank/", Action = "Canvas/Collection/Action/";
    const string Lobby = "click CollectionScript.MessageBoxCancel", Lobby2 = "key Cancel";    // back from the collection (Esc)

    /// <summary>A new guest, its encoded and its raw public key.</summary>
    static (Client, string, string) Guest()
    {
        var c = new Client();
        string key = Line(c.PlayAsGuest(), "Canvas/Lobby/accountPublicKeyText");
        // Both forms of the key are returned. The server's Deposit, Mine and transaction lines
        // take the raw key, while screen fields, typed receivers and checkpoint file names use the
        // encoded one.
        return (c, key, RCrypto.Decode(key));
    }

    /// <summary>
    /// A hash of a new Guid, used as a uuid or as a key that nothing else on the chain holds.
    /// </summary>
    static string Uuid() => RCrypto.GenerateHash(Guid.NewGuid().ToString());

    static RCheckPoint Checkpoint(Client c, string key)
    {
        // Reads the checkpoint the client saved for this encoded key with BinaryFormatter. The
        // sync test later writes it back the same way to move lastBlock.
        using var f = File.OpenRead(Path.Combine(c.DataDir, "checkpoint" + key + ".dat"));
        return (RCheckPoint)new BinaryFormatter().Deserialize(f);
    }

    [Fact]
    public void SyncReplaysBlocksTakesLiveTxAndResyncsAndRewardsAreClaimed()
    {
        var (c, enc, key) = Guest();
        // The chain gets a deposit, a transfer between two unrelated keys and two blocks mined to
        // this key. The first sync therefore has three events for this account and one that
        // belongs to others.
        Server.Deposit(key, 5000);
        Server.RecordTx(Chain.TxLine(TXID.TX_GOLD, "2," + Uuid() + "," + Uuid() + ",1," + Uuid() + ",0,sig,1,1,1,1000,1000,0"));    // between two others
        Server.Mine(key, RTYPE.R_PACK, 1);
        Server.Mine(key, RTYPE.R_XP, 300);
        // the blocks come with an empty line after their first tx line
        Func<uint, List<string>> catchUp = Server.Notifs.CatchUp;
        // Each block text the client catches up on gets an extra empty line after its first
        // transaction, so "\nTransactions: 2\nA\nB" becomes "\nTransactions: 2\nA\n\nB". The
        // original delegate is restored in finally, so later tests on the shared server see
        // unchanged blocks.
        Server.Notifs.CatchUp = b => catchUp(b).Select(f => Regex.Replace(f, "(\nTransactions: \\d+\n[^\n]*\n)", "$1\n")).ToList();
        string s;
        try
        {
            s = c.Run("wait 1.5", "show", "show CheckpointScript.notifAreaGroup.childCount", "click LobbyScript.RewardClaim", "wait 1", "show",
                "key Cancel", "key Cancel", "wait 1", "mark", "show");    // Esc closes the popup, then the reward banner
        }
        finally { Server.Notifs.CatchUp = catchUp; }
        Assert.Contains("publicKeyField: " + enc + "\n3\n", s);    // popups for the deposit and the two block rewards, none for the others' transfer
        // The 5000 deposited shows as 5.
        Assert.Equal("5", Line(s, Bank + "goldText"));
        Assert.Equal("1", Line(s, Bank + "packsText"));
        Assert.Equal("300", Line(s, Bank + "xpText"));
        Assert.Contains("msg: Won Block Reward: Pack!", s);
        // Two rewards wait before the claim: the pack block and the XP block.
        Assert.Equal("2", Line(s, "Canvas/Lobby/rewardCounter/rewardCounterText"));
        Assert.DoesNotContain("rewardCounterText", s.Split("commands: show").Last());    // the badge hid with its count
        Assert.Equal("Sample Booster Pack", Line(s, "Canvas/Lobby/rewardPackText"));
        // The checkpoint is read back from disk, so the dismissed popups must have been saved
        // there as well.
        Assert.Empty(Checkpoint(c, enc).myNotifications);    // dismissed and saved

        // a live tx once the client has synced, then a client ahead of the chain is resynced
        var clock = System.Diagnostics.Stopwatch.StartNew();
        s = c.Run(new[] { "wait 5" }, () =>
        {
            if (clock.Elapsed.TotalSeconds < 8) return null;
            Server.Mine(Uuid(), RTYPE.R_XP, 10);    // another account's block closes while this one is online
            Server.Deposit(key, 2000);
            return new[] { "wait 1.5", "show" };
        });
        // 5 from the first deposit plus 2 now gives 7.
        Assert.Equal("7", Line(s, Bank + "goldText"));
        Assert.Contains("msg: Tokens received 2", s);
        Assert.Equal("7", Line(c.Run("wait 3", "show"), Bank + "goldText"));    // the deposit seen live is counted once after a restart

        RCheckPoint cp = Checkpoint(c, enc);
        // The height is kept so the resync can be checked against it later.
        uint height = cp.lastBlock;
        // lastBlock is moved past the chain's height, so the next start finds the client ahead of
        // the chain and must resync. Afterwards lastBlock must be back at or above the height it
        // had before.
        cp.lastBlock = 999;
        using (var f = File.Create(Path.Combine(c.DataDir, "checkpoint" + enc + ".dat"))) new BinaryFormatter().Serialize(f, cp);
        s = c.Run("wait 3", "show");
        Assert.DoesNotContain("Trying to connect to notifs server", s);    // the connection made on the resync was kept
        // The resync neither loses nor doubles the gold and XP already counted.
        Assert.Equal("7", Line(s, Bank + "goldText"));
        Assert.Equal("300", Line(s, Bank + "xpText"));
        Assert.True(Checkpoint(c, enc).lastBlock >= height);
    }

    [Fact]
    public void ChoiceRewardGivesThePickedCardAndTheXpOfTheOthers()
    {
        var (c, _, key) = Guest();
        // One choice offers a pack, a card and 200 XP. A second choice offers a single card.
        var pack = new RNFT(RTYPE.R_PACK, Uuid(), 1, 1, 0, 0, "", "");
        var card = new RNFT(RTYPE.R_CARD, Uuid(), 1003, 1, 0, 0, "", "");
        var xp = new RNFT(RTYPE.R_XP, Uuid(), 200, 0, 0, 0, "", "");
        var only = new RNFT(RTYPE.R_CARD, Uuid(), 1009, 1, 0, 0, "", "");
        Server.RecordTx(Chain.TxLine(TXID.TX_GAME, "3,0," + key + ",0,42,0,0,3," + pack.Print() + "," + card.Print() + "," + xp.Print() + ",sig,3,50,10,20,1"));
        Server.RecordTx(Chain.TxLine(TXID.TX_GAME, "3,0," + key + ",0,43,0,0,1," + only.Print() + ",sig,1,30,1"));    // a choice of one card: no effects to wait for
        // The first choice picks the Lantern card. The second picks the Thick card from the
        // one-card choice. Each half ends with a mark before its last show.
        string s = c.Run("click LobbyScript.RewardClaim", "wait 1", "show", "click MultiCardUIScript[Lantern].FocusCard", "wait 1",
            "click RewardChoiceScript.OnConfirm", "show", "wait 3", "show", "mark",
            "click LobbyScript.RewardClaim", "wait 1", "show", "click MultiCardUIScript[Thick].FocusCard", "wait 1",
            "click RewardChoiceScript.OnConfirm", "wait 3", "mark", "show");
        // After the split, part[0] is checked for the first choice, part[1] for the popup of the
        // one-card choice, and part[2] for the result of picking from it.
        string[] part = s.Split("commands: show");
        s = part[0];
        Assert.Contains("RewardChoice/container/xpPrefab(Clone)/child: 200 XP", s);
        Assert.Contains("fireballFXPrefab(Clone)/child/xpText: 50XP", s);
        // Picking the card leaves the pack unclaimed: one card, no pack, and the XP named in the
        // message.
        Assert.Equal("1", Line(s, Bank + "cardsText"));
        Assert.Equal("0", Line(s, Bank + "packsText"));
        Assert.Equal("70", Line(s, Bank + "xpText"));
        Assert.Contains("msg: Chose item 1 was successful, received 70Xp.", s);
        Assert.DoesNotContain("RewardChoice", s.Substring(s.LastIndexOf(Bank + "goldText")));    // the popup closed
        Assert.Contains("RewardChoice/container/cardPrefab(Clone)/cardsParent/cardUIPrefab(Clone)/cardName: Thick Fog", part[1]);
        // The one-card pick adds the second card.
        Assert.Equal("2", Line(part[2], Bank + "cardsText"));
        Assert.Contains("msg: Chose item 0 was successful, received 0Xp.", part[2]);
        Assert.DoesNotContain("RewardChoice", part[2]);    // the one-card choice closed as well
    }

    [Fact]
    public void PacksAreBoughtOpenedAndTheCollectionIsBrowsed()
    {
        var (c, _, key) = Guest();
        // With no tokens yet, the buy dialog refuses.
        string s = c.Run("click LobbyScript.OnClickCollection", "wait 1", "click CollectionScript.BuyPackButton", "wait 1", "show");
        Assert.Equal("Not enough Tokens", Line(s, "Canvas/BuyPack/errorText"));

        // 12000 is 12 tokens.
        Server.Deposit(key, 12000);
        Server.Mine(key, RTYPE.R_CARD, 1009);
        // The pack count goes up twice to 3 and back down to 2. The two packs are bought and
        // opened, then the collection is filtered and searched, and one card's level is changed
        // before returning to the lobby.
        s = c.Run("click LobbyScript.OnClickCollection", "wait 1", "click CollectionScript.BuyPackButton", "click BuyPackScript.moreButton",
            "click BuyPackScript.moreButton", "wait 1", "mark", "show", "mark", "click BuyPackScript.lessButton",
            "wait 1", "show", "click BuyPackScript.buyButton", "wait 2", "click SimpleCloseScript.OnCancelEvent",
            "click PackUIScript.OnPointerClick", "click PackUIScript.OnPointerClick", "wait 1", "click Button[Open].onClick", "wait 1",
            "click ActionOptionTextScript[Open].moreButton", "click ActionOptionTextScript[Open].confirmButton", "wait 2", "show",
            "click NewCardsScript.OnCancelEvent", "click CollectionScript.MessageBoxCancel", "type CollectionScript.rarityFilter 3",
            "type CollectionScript.searchFilter fog", "wait 1", "show CollectionScript.searchFilter.text", "show", "click CardUIScript[Thick].OnClick", "wait 1.5",
            "click ActionScript.ChangeLevel 1", "wait 1", "show", Lobby, Lobby2, "wait 1", "show");
        string three = s.Split("commands: show")[1];    // 3 packs cost 15 of the 12 tokens
        Assert.Equal("Buy 3 Season Packs", Line(three, "Canvas/BuyPack/buyButtonText"));
        Assert.Equal("Not enough Tokens", Line(three, "Canvas/BuyPack/errorText"));
        // One step back to 2 packs fits the balance, and the price shown is 10 tokens.
        Assert.Equal("Buy 2 Season Packs", Line(s, "Canvas/BuyPack/buyButtonText"));
        Assert.Equal("Price: 10 Tokens", Line(s, "Canvas/BuyPack/packPriceText"));
        Assert.Contains("msg: Pack was purchased successfully.", s);
        Assert.Contains("msg: Pack opened successfully.", s);
        // Ten card names appear on the new-cards screen after the opening.
        Assert.Equal(10, s.Split('\n').Count(l => l.StartsWith("Canvas/NewCards/") && l.Contains("/cardName: ")));
        // The slice starts at the shown search text "fog" and ends where the action panel first
        // appears, so it holds only the filtered grid.
        string browsed = s.Substring(s.IndexOf("\nfog\n"));
        browsed = browsed.Substring(0, browsed.IndexOf(Action));    // the filtered grid, before the item is clicked
        Assert.All(browsed.Split('\n').Where(l => l.Contains("/cardName: ")), l => Assert.EndsWith("Thick Fog", l));
        Assert.Contains("Thick Fog", browsed);
        Assert.Equal("Upgrade 1 / Rare", Line(s, Action + "currentLevelText"));
        // No sale price is recorded for this card, so the last price reads 0.000.
        Assert.Equal("0.000", Line(s, Action + "lastPriceText"));
    }

    [Fact]
    public void CardsAreUpgradedSentAndBurned()
    {
        // The other guest is made first so that its encoded key can be typed as a receiver.
        var (other, otherKey, _) = Guest();
        var (c, _, key) = Guest();
        // Three copies of one card and 100 XP allow one upgrade but not a second one.
        Server.Mine(key, RTYPE.R_CARD, 1003, 3);
        Server.Mine(key, RTYPE.R_XP, 100);
        // The sends go first to a malformed key, then to a key that decodes but is refused, then
        // to the other guest. After that one copy is burned.
        string s = c.Run("click LobbyScript.OnClickCollection", "wait 1", "click CardUIScript[Lantern].OnClick", "wait 1",
            "click Button[Upgrade].onClick", "wait 1", "click ActionOptionTextScript[Upgrade].confirmButton", "wait 2",
            "click Button[Upgrade].onClick", "wait 1", "show ActionOptionTextScript[Upgrade].confirmButton.interactable",
            "click Button[Send].onClick", "type ActionOptionTextScript[Send].input BAD1KEY", "click ActionOptionTextScript[Send].confirmButton", "wait 1.5",
            "click Button[Send].onClick", "type ActionOptionTextScript[Send].input MIRAOKAF", "click ActionOptionTextScript[Send].confirmButton", "wait 3",
            Lobby, "click CardUIScript[Lantern].OnClick", "wait 1",    // the refusal cleared the selection: closed and opened again
            "click Button[Send].onClick", "type ActionOptionTextScript[Send].input " + otherKey, "click ActionOptionTextScript[Send].confirmButton", "wait 2",
            "click Button[Burn].onClick", "wait 1", "click ActionOptionTextScript[Burn].confirmButton", "wait 2",
            "click CardUIScript[Lantern].OnClick", "wait 1", "show", Lobby, Lobby2, "wait 1", "show");    // the tile left: the upgraded copy
        Assert.Contains("\nFalse\n", s);    // no XP left to upgrade again
        Assert.Contains("msg: Upgrade was successful.", s);
        Assert.Contains("msg: Sending item was successful.", s);
        Assert.Contains("msg: Burning items was successful, received 10Xp.", s);
        Assert.Equal("Upgrade 1 / Common", Line(s, Action + "currentLevelText"));
        Assert.Equal(64, Line(s, Action + "uuidText").Length);    // the upgraded copy
        Assert.Equal("1", Line(s, Bank + "cardsText"));    // MIRAOKAF decodes but is no public key: the chain refused that send
        s = other.Run("show");
        Assert.Equal("1", Line(s, Bank + "cardsText"));    // one copy sent: the bad key sent nothing (else the burn had none left)
        Assert.Contains("msg: Received an item successfully.", s);
    }

    [Fact]
    public void OffersAndDemandsAreMatchedAndCancelled()
    {
        var (seller, _, sellerKey) = Guest();
        var (buyer, _, buyerKey) = Guest();
        Server.Mine(sellerKey, RTYPE.R_CARD, 1005, 3);
        Server.Deposit(buyerKey, 20000);
        // open is the shared opening for each account: wait, open the collection, show all cards
        // and select the Stone card.
        string[] open = { "wait 2", "click LobbyScript.OnClickCollection", "type CollectionScript.allToggle 1", "wait 1", "click CardUIScript[Stone].OnClick", "wait 1.5" };
        // The seller offers one copy at 2.5, then switches to another copy, offers it at 9 and
        // removes that offer.
        string s = seller.Run(open.Concat(new[] {
            "click Button[Sell].onClick", "type ActionOptionTextScript[Place].input 2.5", "click ActionOptionTextScript[Place].confirmButton", "wait 2", "show",
            "click ActionScript.ChangeUUID 1", "click Button[Sell].onClick", "type ActionOptionTextScript[Place].input 9", "click ActionOptionTextScript[Place].confirmButton", "wait 2",
            "click MarketTagScript[9.000].OnClick", "wait 1", "click Button[Remove].onClick", "wait 1", "show ActionOptionTextScript[Remove].text.text", "click ActionOptionTextScript[Remove].confirmButton", "wait 2", "show", Lobby, Lobby2, "wait 1", "show" }).ToArray());
        Assert.Contains("msg: Offer was placed on the market.", s);
        Assert.Contains("infoText/infoTextText: Your card is up for sale for: 2.500G", s);
        Assert.Contains("\nRemove your offer to sell this card.\n", s);
        Assert.Contains("msg: Offer was cancelled.", s);
        // Only the 9.000 offer is gone after the removal. The 2.5 offer stays, and the buyer later
        // sees it as For Sale (1).
        Assert.DoesNotContain("amountText: 9.000", s.Substring(s.LastIndexOf(Bank + "goldText")));

        // The buyer takes the 2.5 offer, bids 1 and 0.5, then removes the 0.5 bid, which leaves
        // the bid of 1 on the market.
        s = buyer.Run(open.Concat(new[] { "show", "click MarketTagScript[For].OnClick", "wait 1", "click ActionOptionTextScript[Place].confirmButton", "wait 2",
            "click Button[Bid].onClick", "type ActionOptionTextScript[Place].input 1", "click ActionOptionTextScript[Place].confirmButton", "wait 2",
            "click Button[Bid].onClick", "type ActionOptionTextScript[Place].input 0.5", "click ActionOptionTextScript[Place].confirmButton", "wait 2",
            "click MarketTagScript[.500].OnClick", "wait 1", "click Button[Remove].onClick", "wait 1", "show ActionOptionTextScript[Remove].text.text", "click ActionOptionTextScript[Remove].confirmButton", "wait 2", "show", Lobby, Lobby2, "wait 1", "show" }).ToArray());
        Assert.Contains(Action + "marketOfferGroup/marketTagPrefab(Clone)/kindText: For Sale (1)", s);
        Assert.Contains("msg: Item was purchased.", s);
        Assert.Contains("msg: Demand was placed on the market.", s);
        Assert.Contains("\nRemove your offer to buy this card.\n", s);
        Assert.Contains("msg: Demand was cancelled.", s);
        Assert.Equal("16", Line(s, Bank + "goldText"));    // 20 - 2.5 - fee 0.125 - bid 1 - fee 0.05 (the cancelled bid of 0.5 came back)
        Assert.Equal("2.500", Line(s, Action + "lastPriceText"));

        // The seller fills the buyer's remaining bid of 1 from the Wanted tag.
        s = seller.Run(open.Concat(new[] { "click MarketTagScript[Wanted].OnClick", "wait 1", "click ActionOptionTextScript[Place].confirmButton", "wait 2", "show", Lobby, Lobby2, "wait 1", "show" }).ToArray());
        Assert.Contains("msg: Sold item successfully.", s);
        Assert.Contains("msg: Item was sold.", s);
        // 3.500 is 2.500 from the sale plus 1.000 from the bid. The fees were taken from the
        // buyer.
        Assert.Equal("3", Line(s, Bank + "goldText"));
        Assert.Equal(".500", Line(s, Bank + "goldFractionText"));
    }

    [Fact]
    public async Task TokensAreSentDepositIsUnpaidAndWithdrawIsSent()
    {
        var (other, otherKey, _) = Guest();
        var (c, enc, key) = Guest();
        // 31461 is 31.461 tokens.
        Server.Deposit(key, 31461);
        // The send dialog is tried with a bad key, with too many tokens, with a lone minus and
        // with Max, and then 5 is sent. Next come the deposit warning and payment link. The
        // withdraw dialog is tried the same way, 10.148 is withdrawn, and Max is read once more on
        // the smaller balance.
        string s = c.Run("click Button[Send].onClick", "wait 1", "type SendGoldScript.targetInput BAD1KEY", "type SendGoldScript.amountInput 5", "wait 1", "show",
            "type SendGoldScript.targetInput " + otherKey, "type SendGoldScript.amountInput 100", "wait 1", "show",
            "type SendGoldScript.amountInput -", "wait 1", "mark", "show", "mark", "click SendGoldScript.OnMax", "wait 1", "mark", "show", "mark",
            "type SendGoldScript.amountInput 5", "wait 1", "click SendGoldScript.continueButton", "wait 2", "click SimpleCloseScript.OnCancelEvent",
            "click Button[Deposit].onClick", "type DepositGoldScript.amountInput 3", "wait 1", "show DepositGoldScript.warning.activeSelf",
            "type DepositGoldScript.amountInput 10", "click DepositGoldScript.buyButton", "click SimpleCloseScript.OnCancelEvent",
            "click Button[Withdraw].onClick", "type WithdrawGoldScript.amountInput 5", "wait 1", "show",
            "type WithdrawGoldScript.amountInput -", "wait 1", "mark", "show", "mark", "click WithdrawGoldScript.OnMax", "wait 1", "mark", "show", "mark",
            "type WithdrawGoldScript.amountInput 10.148", "wait 1", "click WithdrawGoldScript.wireButton", "wait 2", "click WithdrawGoldScript.OnMax", "wait 1", "mark", "show", "mark");
        Assert.Contains("errorText: Error: Invalid receiver public Key", s);
        Assert.Contains("errorText: Error: Not enough tokens", s);
        // 5 plus a fee of 0.05.
        Assert.Contains("msg: Tokens sent -5.05", s);
        Assert.Contains("\nTrue\n", s);    // 3 is not a deposit amount
        // The payment link names the amount and the encoded key. The server's page for that link
        // reports it unpaid, since nothing was paid.
        Assert.Contains("https://cardgame.example/payments/index.php?amount=10&target=" + enc, s);
        Assert.Contains("unpaid", await new HttpClient().GetStringAsync("http://" + ServerFixture.Address + "/payments/index.php?amount=10&target=" + enc));
        string[] part = s.Split("commands: show");
        Assert.Null(Line(part[1], "Canvas/SendGold/errorText"));    // a lone sign is no amount: no error left from 100
        Assert.Equal("31.149", Line(part[3], "Canvas/SendGold/amountInput"));    // Max on 31.461: 31.150 + fee 0.312 would pass it
        Assert.Null(Line(part[3], "Canvas/SendGold/errorText"));
        Assert.Null(Line(part[5], "Canvas/Withdraw/errorText"));    // nor the one left from 5
        Assert.Equal("26.149", Line(part[7], "Canvas/Withdraw/amountInput"));    // Max on 26.411: 26.150 + fee 0.262 would pass it
        Assert.Equal("26.410T", Line(part[7], "Canvas/Withdraw/totalFeeText"));
        Assert.Null(Line(part[7], "Canvas/Withdraw/errorText"));
        Assert.Equal("16.002", Line(part[9], "Canvas/Withdraw/amountInput"));    // Max on 16.162: 16.002 + fee 0.160 is the whole balance
        Assert.Equal("16.162T", Line(part[9], "Canvas/Withdraw/totalFeeText"));
        Assert.Null(Line(part[9], "Canvas/Withdraw/errorText"));
        Assert.Contains("Canvas/Withdraw/errorText: Error: Must be at least 10.", s);
        // 10.148 plus a fee of 0.101 gives 10.249.
        Assert.Contains("msg: Tokens sent -10.249", s);
        Assert.Equal("16", Line(s, Bank + "goldText"));    // 31.461 - 5.05 - 10.249, and no deposit arrived
        Assert.Equal(".162", Line(s, Bank + "goldFractionText"));
        s = other.Run("show");
        // The receiver gets the 5 without the fee.
        Assert.Contains("msg: Tokens received 5", s);
    }
}

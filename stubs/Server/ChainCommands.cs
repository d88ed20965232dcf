// Stand-in for the game's chain and billing servers (not the real service): signed commands, tx lines, blocks, market book, payment page.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

/// <summary>
/// The chain: each signed command becomes a tx line, pushed as PUSH_TX to the accounts it
/// names and gathered into the open block, which Mine seals with its TX_MINER. Every member locks Notifs, as the
/// notification socket does while it sends a client's catch-up.
/// </summary>
public partial class StandInServer
{
    readonly List<RBlock> blocks = new List<RBlock>();
    readonly List<List<string>> blockLines = new List<List<string>>();
    /// <summary>Tx lines of the block being gathered (height blocks.Count + 1).</summary>
    readonly List<string> openLines = new List<string>();
    int lastTxId;

    /// <summary>An order of the market book: an offer (Nft = the item) or a demand (Nft = type, id and level wanted).</summary>
    class Order { public string Hash, Key; public RNFT Nft; public uint Amount, Fee; }
    readonly List<Order> offers = new List<Order>();
    readonly List<Order> demands = new List<Order>();
    readonly Dictionary<string, uint> lastPrices = new Dictionary<string, uint>();
    /// <summary>Open reward choices (TX_GAME with choice 1) by their tx hash.</summary>
    readonly Dictionary<string, TxDataGame> choices = new Dictionary<string, TxDataGame>();

    partial void AddChainCommands()
    {
        Notifs.CatchUp = CatchUp;
        Commands["OPENPACK"] = (f, a) =>
        {
            List<string> inputs = Csv(F(f, "inputs"));
            List<RNFT> packs = Nfts(F(f, "packs"));
            string pub = Sender(f);
            return Signed(f, a, pub + string.Concat(inputs) + string.Concat(packs.Select(p => p.Data())), () =>
            {
                var cards = new List<RNFT>();
                foreach (RNFT p in packs) { cards.AddRange(PackCards(p)); }
                return Chain.TxLine(TXID.TX_PACKOPEN, "1," + pub + "," + Chain.List(inputs) + "," + Prints(packs) + ",0," + Prints(cards) + "," + F(f, "signature"));
            });
        };
        Commands["UPGRADE"] = (f, a) =>
        {
            List<string> inputs = Csv(F(f, "inputs"));
            List<RNFT> nfts = Nfts(F(f, "nfts"));
            List<string> txos = Csv(F(f, "txos"));
            string pub = Sender(f), change = F(f, "changeXp");
            return Signed(f, a, pub + string.Concat(inputs) + string.Concat(nfts.Select(n => n.Data())) + txos.Count + string.Concat(txos) + change, () =>
                Chain.TxLine(TXID.TX_UPGRADE, "1," + pub + "," + Chain.List(inputs) + "," + Prints(nfts) + "," + Chain.List(txos) + "," + F(f, "signature") + "," + change));
        };
        Commands["SEND"] = (f, a) =>
        {
            List<string> inputs = Csv(F(f, "inputs"));
            List<RNFT> nfts = Nfts(F(f, "nfts"));
            List<string> addrs = Csv(F(f, "addresses"));
            string pub = Sender(f), target = addrs.Count > 1 ? addrs[1] : "";
            return Signed(f, a, pub + string.Concat(nfts.Select(n => n.Data())) + target + string.Concat(inputs), () => !PubKey(target) ? null :
                Chain.TxLine(TXID.TX_SEND, "2," + pub + "," + target + "," + Chain.List(inputs) + "," + Prints(nfts) + "," + F(f, "signature")));
        };
        Commands["BURN"] = (f, a) =>
        {
            List<string> inputs = Csv(F(f, "inputs"));
            List<RNFT> nfts = Nfts(F(f, "nfts"));
            string pub = Sender(f), xp = F(f, "xp");
            return Signed(f, a, pub + string.Concat(nfts.Select(n => n.Data())) + string.Concat(inputs) + xp, () =>
                Chain.TxLine(TXID.TX_BURN, "1," + pub + "," + Chain.List(inputs) + "," + Prints(nfts) + "," + xp + "," + F(f, "signature")));
        };
        Commands["OFFER"] = Offer;
        Commands["DEMAND"] = Demand;
        Commands["CANCEL"] = Cancel;
        Commands["GOLD"] = (f, a) =>
        {
            List<string> addrs = Csv(F(f, "addresses"));
            string pub = Sender(f), target = addrs.Count > 1 ? addrs[1] : "", amount = F(f, "amount"), fee = F(f, "fee");
            uint change = Change(f);
            return Signed(f, a, pub + Spent(f) + (UInt(amount) + UInt(fee)) + (change > 0 ? pub + change : "") + target + amount, () => !PubKey(target) ? null :
                Chain.TxLine(TXID.TX_GOLD, "2," + pub + "," + target + "," + Inputs(f) + "," + F(f, "signature") + "," + Outputs(f) + "," + amount + "," + fee));
        };
        Commands["WITHDRAW"] = (f, a) =>
        {
            string pub = Sender(f), amount = F(f, "amount"), fee = F(f, "fee");
            return Signed(f, a, Spent(f) + (UInt(amount) + UInt(fee)) + "0" + Change(f) + pub, () =>
                Chain.TxLine(TXID.TX_WITHDRAW, "1," + pub + "," + F(f, "withdrawID") + "," + Inputs(f) + "," + amount + "," + fee + "," + Outputs(f) + "," + F(f, "signature")));
        };
        Commands["BUYPACK"] = (f, a) =>
        {
            string pub = Sender(f), amount = F(f, "amount");
            return Signed(f, a, Spent(f) + amount + pub, () =>
            {
                var packs = new List<RNFT>();
                for (uint i = 0; i < UInt(amount) / (uint)Setting("PACKPRICE"); i++) { packs.Add(NewNft(RTYPE.R_PACK, (uint)Setting("LATESTSETID"), 0)); }
                return Chain.TxLine(TXID.TX_BUYPACK, "1," + pub + "," + Inputs(f) + "," + F(f, "signature") + "," + Prints(packs) + "," + Outputs(f) + "," + amount);
            });
        };
        Commands["CHOICE"] = (f, a) =>
        {
            string pub = Sender(f), input = F(f, "input"), choice = F(f, "choice"), xp = F(f, "xp");
            return Signed(f, a, pub + input + choice + xp, () =>
            {
                // the winner of that game picks one of its NFTs; the XP of the others is the change
                if (!choices.TryGetValue(input, out TxDataGame g) || g.addresses[1 + g.winner] != pub || !int.TryParse(choice, out int i)
                    || i < 0 || i >= g.nfts.Count || xp != g.burnXPs.Where((x, n) => n != i).Sum(x => (long)x).ToString()) { return null; }
                choices.Remove(input);
                return Chain.TxLine(TXID.TX_CHOICE, "1," + pub + "," + input + "," + choice + ",1," + g.nfts[i].Print() + "," + xp + "," + F(f, "signature"));
            });
        };
        Commands["FETCHMARKET"] = (f, a) =>
        {
            string item = F(f, "type") + " " + F(f, "setid") + " " + F(f, "level");
            lock (Notifs)
            {
                // MarketCallback reads the first line as the LASTPRICE header, whatever it is: so it is always sent
                lastPrices.TryGetValue(item, out uint last);
                string reply = "LASTPRICE\n" + last + "\n";
                reply += "OFFERS\n" + Levels(offers, item, false) + "DEMANDS\n" + Levels(demands, item, true);
                return reply;
            }
        };
    }

    /// <summary>Records a paid TX_DEPOSIT of amount (thousandths of a token) to this raw public key.</summary>
    public void Deposit(string pubKey, uint amount)
    {
        RecordTx(Chain.TxLine(TXID.TX_DEPOSIT, "1," + pubKey + ",1," + amount + ",1," + NewHash() + "," + amount + "," + (blocks.Count + 1)));
    }

    /// <summary>
    /// Seals the open block with a TX_MINER that gives this raw public key count NFTs of the type: cards (id = card id),
    /// packs (id = set id) or XP (id = amount), at that level. Returns the NFTs.
    /// </summary>
    public List<RNFT> Mine(string pubKey, RTYPE type, uint id, int count = 1, int level = 0)
    {
        var nfts = new List<RNFT>();
        for (int i = 0; i < count; i++) { nfts.Add(NewNft(type, id, level)); }
        lock (Notifs)
        {
            RecordTx(Chain.TxLine(TXID.TX_MINER, "1," + pubKey + "," + nfts.Count + "," + string.Join(",", nfts.Select(n => n.Print())) + "," + NewHash()));
            blocks.Add(Chain.Seal(blocks.Count == 0 ? null : blocks[^1], openLines, (uint)Setting("LATESTSETID")));
            blockLines.Add(new List<string>(openLines));
            openLines.Clear();
        }
        return nfts;
    }

    /// <summary>Puts a tx line into the open block and pushes it as PUSH_TX to each account it names (a TX_MINER to every account online).</summary>
    public void RecordTx(string txLine)
    {
        lock (Notifs)
        {
            string[] fields = txLine.Split(',');
            if (fields[1] == ((int)TXID.TX_GAME).ToString())
            {
                var g = new TxDataGame(RCrypto.GenerateHash(txLine), fields.Skip(1).ToArray());
                if (g.choice == 1) { choices[g.txHash] = g; }
            }
            openLines.Add(txLine);
            string frame = (int)PUSHTYPE.PUSH_TX + " " + (blocks.Count + 1) + " " + txLine;
            if (fields[1] == ((int)TXID.TX_MINER).ToString()) { Notifs.PushAll(frame); return; }
            foreach (string key in Chain.Addresses(txLine).Distinct())
            {
                Account a = Accounts.ByPubKey(key);
                if (a != null) { Notifs.Push(a.Id, frame); }
            }
        }
    }

    /// <summary>
    /// PLAYERID's catch-up: the blocks after lastBlock (or an empty one at lastBlock: the last block sent is the final
    /// one), then the open block's lines as PUSH_TX. A client ahead of the chain is told to resync.
    /// </summary>
    List<string> CatchUp(uint lastBlock)
    {
        var frames = new List<string>();
        if (lastBlock > blocks.Count)
        {
            frames.Add((int)PUSHTYPE.PUSH_RESYNC + " " + blocks.Count);
            return frames;
        }
        int max = blocks.Count - (int)lastBlock;
        for (int i = 0; i < max; i++)
        {
            int h = (int)lastBlock + i;
            frames.Add((int)PUSHTYPE.PUSH_BLOCK + " " + (i + 1) + " " + max + "\n" + Chain.BlockText(blocks[h], blockLines[h]));
        }
        if (max == 0)
        {
            frames.Add((int)PUSHTYPE.PUSH_BLOCK + " 1 1\n" + Chain.BlockText(Chain.EmptyBlock(lastBlock), new List<string>()));
        }
        if (openLines.Count > 0)
        {
            frames.Add(string.Join("\n", openLines.Select(l => (int)PUSHTYPE.PUSH_TX + " " + (blocks.Count + 1) + " " + l)));
        }
        return frames;
    }

    /// <summary>
    /// A signed command: its tx id (the reply). When the signature over text checks against the sender's key (the
    /// first address) and line gives a tx line, that line goes on the chain; otherwise PUSH_FAILED follows the reply.
    /// </summary>
    string Signed(IFormCollection f, Account a, string text, Func<string> line)
    {
        lock (Notifs)
        {
            string id = (++lastTxId).ToString();
            string tx = Verify(Sender(f), text, F(f, "signature")) ? line() : null;
            if (tx != null)
            {
                RecordTx(tx);
                return id;
            }
            Console.WriteLine("Chain: refused " + F(f, "msg") + " " + id);
            a ??= Accounts.ByPubKey(Sender(f));
            if (a != null)
            {
                // after the client has read the reply and keyed its pending entry with this id
                Task.Delay(1000).ContinueWith(t => Notifs.Push(a.Id, (int)PUSHTYPE.PUSH_FAILED + " " + id));
            }
            return id;
        }
    }

    /// <summary>ECDSA secp256k1 over SHA-256 of the text, DER hex signature (as RCrypto.GetSignature makes), against the hex public key.</summary>
    static bool Verify(string pubKey, string text, string signature)
    {
        try
        {
            X9ECParameters curve = SecNamedCurves.GetByName("secp256k1");
            var key = new ECPublicKeyParameters(curve.Curve.DecodePoint(RCrypto.HexStringToByteArray(pubKey)), new ECDomainParameters(curve.Curve, curve.G, curve.N, curve.H));
            var rs = (Asn1Sequence)Asn1Object.FromByteArray(RCrypto.HexStringToByteArray(signature));
            var signer = new ECDsaSigner();
            signer.Init(false, key);
            return signer.VerifySignature(SHA256.HashData(Encoding.UTF8.GetBytes(text)), ((DerInteger)rs[0]).Value, ((DerInteger)rs[1]).Value);
        }
        catch (Exception) { return false; }
    }

    static string F(IFormCollection f, string key) => (string)f[key] ?? "";
    static List<string> Csv(string s) => s == "" ? new List<string>() : s.Split(',').ToList();
    static uint UInt(string s) => uint.TryParse(s, out uint v) ? v : 0;
    static string Sender(IFormCollection f) => Csv(F(f, "addresses")).FirstOrDefault() ?? "";
    /// <summary>A target the chain takes: a public key of 64 to 66 hex characters (as SendGoldScript requires).</summary>
    static bool PubKey(string s) => s.Length >= 64 && s.Length <= 66 && s.All(Uri.IsHexDigit);

    /// <summary>NFTs from comma-joined RNFT.Print() texts (6 fields each).</summary>
    static List<RNFT> Nfts(string prints)
    {
        string[] p = prints.Split(',');
        var list = new List<RNFT>();
        for (int i = 0; i + 5 < p.Length; i += 6)
        {
            list.Add(new RNFT((RTYPE)int.Parse(p[i]), p[i + 1], uint.Parse(p[i + 2]), uint.Parse(p[i + 3]), int.Parse(p[i + 4]), uint.Parse(p[i + 5]), "", ""));
        }
        return list;
    }

    static string Prints(List<RNFT> nfts) => Chain.List(nfts.Select(n => n.Print()).ToList());

    /// <summary>The gold inputs as a tx line has them: "n,tx1,i1,tx2,i2…".</summary>
    static string Inputs(IFormCollection f)
    {
        List<string> txs = Csv(F(f, "inputTransactions")), idx = Csv(F(f, "inputIndexes"));
        return txs.Count + string.Concat(txs.Select((t, i) => "," + t + "," + idx[i]));
    }

    /// <summary>The gold inputs as the signed texts have them (CheckpointScript.JoinImplode): count + Σ(tx + index).</summary>
    static string Spent(IFormCollection f)
    {
        List<string> txs = Csv(F(f, "inputTransactions")), idx = Csv(F(f, "inputIndexes"));
        return txs.Count + string.Concat(txs.Select((t, i) => t + idx[i]));
    }

    /// <summary>"nK,keys…,nAm,amounts…" of the form's outputs.</summary>
    static string Outputs(IFormCollection f) => Chain.List(Csv(F(f, "outputKeys"))) + "," + Chain.List(Csv(F(f, "outputAmounts")));

    /// <summary>The change: the form's output to key 0.</summary>
    static uint Change(IFormCollection f)
    {
        List<string> keys = Csv(F(f, "outputKeys")), amounts = Csv(F(f, "outputAmounts"));
        return (uint)keys.Select((k, i) => k == "0" ? UInt(amounts[i]) : 0).Sum(x => (long)x);
    }

    /// <summary>A setting of data/settings.txt as a number.</summary>
    float Setting(string key)
    {
        foreach (string line in File.ReadAllLines(Path.Combine(DataDir, "settings.txt")))
        {
            if (line.StartsWith(key + ":")) { return float.Parse(line.Substring(key.Length + 1), CultureInfo.InvariantCulture); }
        }
        return 0;
    }

    /// <summary>The cards of one pack, at random from its set's file: 5/4/1, 4/4/2, 0/5/5, 0/0/10 commons/uncommons/rares by level.</summary>
    List<RNFT> PackCards(RNFT pack)
    {
        int[][] counts = { new[] { 5, 4, 1 }, new[] { 4, 4, 2 }, new[] { 0, 5, 5 }, new[] { 0, 0, 10 } };
        var byRarity = new Dictionary<char, List<uint>> { ['C'] = new List<uint>(), ['U'] = new List<uint>(), ['R'] = new List<uint>() };
        foreach (string row in File.ReadAllLines(Path.Combine(DataDir, "sets", pack.ID + ".csv")).Skip(1))
        {
            string[] c = row.Split(',');
            if (c.Length > 6 && c[2] != "" && c[6] != "" && byRarity.TryGetValue(c[6][0], out List<uint> ids)) { ids.Add(uint.Parse(c[2])); }
        }
        var cards = new List<RNFT>();
        int[] n = counts[Math.Clamp(pack.level, 0, 3)];
        foreach ((char r, int k) in new[] { ('C', n[0]), ('U', n[1]), ('R', n[2]) })
        {
            for (int i = 0; i < k && byRarity[r].Count > 0; i++) { cards.Add(NewNft(RTYPE.R_CARD, byRarity[r][Random.Shared.Next(byRarity[r].Count)], 0)); }
        }
        return cards;
    }

    /// <summary>A new NFT of the set with a fresh 64-character UUID.</summary>
    static RNFT NewNft(RTYPE type, uint id, int level)
    {
        return new RNFT(type, NewHash(), id, 1, level, 0, "", "");
    }

    static string NewHash()
    {
        return RCrypto.PrintByteArray(RandomNumberGenerator.GetBytes(32));
    }

    /// <summary>OFFER: a new offer, or the sale of the item to the best demand at or above its price.</summary>
    string Offer(IFormCollection f, Account a)
    {
        RNFT nft = Nfts(F(f, "nft")).FirstOrDefault() ?? new RNFT();
        string pub = Sender(f), input = F(f, "inputTransaction"), amount = F(f, "amount"), sig = F(f, "signature");
        return Signed(f, a, pub + input + nft.Data() + amount, () =>
        {
            Order d = demands.Where(o => Item(o.Nft) == Item(nft) && o.Key != pub && o.Amount >= UInt(amount)).OrderByDescending(o => o.Amount).FirstOrDefault();
            if (d == null)
            {
                string line = Chain.TxLine(TXID.TX_OFFER, "1," + pub + "," + input + "," + sig + "," + amount + ",0,0,0,0," + nft.Print() + ",,0");
                Book(offers, new Order { Hash = RCrypto.GenerateHash(line), Key = pub, Nft = nft, Amount = UInt(amount) }, true);
                return line;
            }
            // sold at the demand's amount, paid to the seller (key 0); the buyer (key 1) gets the item
            Book(demands, d, false, true);
            return Chain.TxLine(TXID.TX_OFFER, "2," + pub + "," + d.Key + "," + input + "," + sig + "," + d.Amount + ",0,0,1,0,1," + d.Amount + "," + nft.Print() + "," + d.Hash + ",1");
        });
    }

    /// <summary>DEMAND: a new demand, or the purchase of the cheapest offer at or below its amount.</summary>
    string Demand(IFormCollection f, Account a)
    {
        RNFT want = Nfts(F(f, "nft")).FirstOrDefault() ?? new RNFT();
        string pub = Sender(f), amount = F(f, "amount"), fee = F(f, "fee"), sig = F(f, "signature");
        return Signed(f, a, pub + Spent(f) + amount + fee + want.Data(), () =>
        {
            Order o = offers.Where(x => Item(x.Nft) == Item(want) && x.Key != pub && x.Amount <= UInt(amount)).OrderBy(x => x.Amount).FirstOrDefault();
            if (o == null)
            {
                string line = Chain.TxLine(TXID.TX_DEMAND, "1," + pub + "," + Inputs(f) + "," + sig + "," + amount + "," + fee + "," + Change(f) + "," + Outputs(f) + "," + want.Print() + ",,0");
                Book(demands, new Order { Hash = RCrypto.GenerateHash(line), Key = pub, Nft = want, Amount = UInt(amount), Fee = UInt(fee) }, true);
                return line;
            }
            // traded at the offer's price, paid to the seller (key 1); the rest of the amount comes back with the change
            // to the buyer (key 0), who gets the offered item
            Book(offers, o, false, true);
            uint change = Change(f) + UInt(amount) - o.Amount;
            string outputs = (change > 0 ? "2,0,1,2," + change + "," : "1,1,1,") + o.Amount;
            return Chain.TxLine(TXID.TX_DEMAND, "2," + pub + "," + o.Key + "," + Inputs(f) + "," + sig + "," + amount + "," + fee + "," + change + ","
                + outputs + "," + o.Nft.Print() + "," + o.Hash + ",1");
        });
    }

    /// <summary>CANCEL: takes the sender's offer (the item comes back) or demand (amount and fee come back) off the book.</summary>
    string Cancel(IFormCollection f, Account a)
    {
        string pub = Sender(f), input = F(f, "inputTransaction"), sig = F(f, "signature");
        bool offer = F(f, "type") == ((int)RTYPE.R_OFFER).ToString();
        List<Order> side = offer ? offers : demands;
        Order o;
        lock (Notifs) { o = side.Find(x => x.Hash == input && x.Key == pub); }
        string text = o == null ? "" : offer ? input + o.Nft.UUID + pub : input + pub;
        return Signed(f, a, text, () =>
        {
            if (o == null || !side.Contains(o)) { return null; }
            Book(side, o, false);
            return Chain.TxLine(TXID.TX_CANCEL, "1," + pub + "," + input + "," + sig + "," + F(f, "type") + ","
                + (offer ? "0,0," : "1,0,1," + (o.Amount + o.Fee) + ",") + o.Nft.Print());
        });
    }

    /// <summary>"&lt;type&gt; &lt;id&gt; &lt;level&gt;": what FETCHMARKET asks for.</summary>
    static string Item(RNFT nft) => (int)nft.type + " " + nft.ID + " " + nft.level;

    /// <summary>"count:price" lines of one side of an item's book, by price.</summary>
    static string Levels(List<Order> side, string item, bool descending)
    {
        var levels = side.Where(o => Item(o.Nft) == item).GroupBy(o => o.Amount);
        levels = descending ? levels.OrderByDescending(g => g.Key) : levels.OrderBy(g => g.Key);
        return string.Concat(levels.Select(g => g.Count() + ":" + g.Key + "\n"));
    }

    /// <summary>
    /// Adds an order to (or, for a trade or cancel, takes it from) its side of the book, and pushes the new count at its
    /// price to the sockets showing that item (PUSH_MARKET); a trade's price also becomes the item's last price.
    /// </summary>
    void Book(List<Order> side, Order o, bool add, bool trade = false)
    {
        if (add) { side.Add(o); } else { side.Remove(o); }
        string item = Item(o.Nft);
        if (trade) { lastPrices[item] = o.Amount; }
        int count = side.Count(x => Item(x.Nft) == item && x.Amount == o.Amount);
        TXID txid = side == offers ? TXID.TX_OFFER : TXID.TX_DEMAND;
        Notifs.PushMarket(o.Nft.ID + " " + o.Nft.level, (int)PUSHTYPE.PUSH_MARKET + " " + (int)txid + " " + count + " " + o.Amount + (trade ? " 1" : " 0"));
    }

    partial void MapChain(WebApplication app)
    {
        // the billing page: nothing is ever paid here (only a test's own Deposit call pays)
        app.MapGet("/payments/index.php", (HttpContext ctx) =>
            Text("Payment of " + ctx.Request.Query["amount"] + " tokens to " + ctx.Request.Query["target"] + ": unpaid"));
    }
}

// Stand-in for the game's servers (not the real service): decks per account, the shared season decks and the free cards.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

public partial class StandInServer
{
    /// <summary>Each account's decks by account id, kept in memory; every use locks this object.</summary>
    public readonly Dictionary<uint, List<DeckInfoClass>> Decks = new Dictionary<uint, List<DeckInfoClass>>();
    uint lastDeckId = 100;

    partial void AddDeckCommands()
    {
        Commands["GETSHAREDCARDS"] = (f, a) => File.ReadAllText(Path.Combine(DataDir, "sharedcards.json"));
        Commands["LISTSHAREDDECKS"] = (f, a) => File.ReadAllText(Path.Combine(DataDir, "shareddecks.json"));
        Commands["GETDECKS"] = (f, a) =>
        {
            lock (Decks) { return JsonConvert.SerializeObject(MyDecks(f, a) ?? new List<DeckInfoClass>()); }
        };
        Commands["SAVEDECK"] = SaveDeck;
        Commands["DELETEDECK"] = (f, a) =>
        {
            lock (Decks) { MyDecks(f, a)?.RemoveAll(d => d.account_deck_id.ToString() == f["did"]); }
            return "OK";
        };
        Commands["CLONEDECK"] = (f, a) =>
        {
            lock (Decks)
            {
                List<DeckInfoClass> mine = MyDecks(f, a);
                if (mine == null) { return "FAILED"; }
                var all = new List<DeckInfoClass>(mine);
                all.AddRange(JsonConvert.DeserializeObject<DeckInfoClass[]>(File.ReadAllText(Path.Combine(DataDir, "shareddecks.json"))));
                DeckInfoClass from = all.Find(d => d.account_deck_id.ToString() == f["did"]);
                if (from == null) { return "FAILED"; }
                DeckInfoClass copy = JsonConvert.DeserializeObject<DeckInfoClass>(JsonConvert.SerializeObject(from));
                copy.account_deck_id = ++lastDeckId;
                copy.account_deck_name += "Clone";
                copy.account_deck_shared = 0;
                mine.Add(copy);
                return copy.account_deck_id.ToString();
            }
        };
    }

    /// <summary>
    /// SAVEDECK {pk, did (0 = new), dname, dcolor, dreaper, dlist (owned UUIDs), dextra (free card ids)}:
    /// "LEGAL - id" or "ILLEGAL causes id"; causes DECKSIZE (fewer cards than DECKCARDS) and INVNFTS (a UUID pk does not own).
    /// </summary>
    string SaveDeck(IFormCollection f, Account a)
    {
        string[] uuids = Split(f["dlist"]);
        string[] ids = Split(f["dextra"]);
        var causes = new List<string>();
        if (uuids.Length + ids.Length < DeckCards()) { causes.Add("DECKSIZE"); }
        HashSet<string> owned = OwnedUuids(f["pk"]);
        if (Array.Exists(uuids, u => !owned.Contains(u))) { causes.Add("INVNFTS"); }

        lock (Decks)
        {
            List<DeckInfoClass> mine = MyDecks(f, a);
            if (mine == null) { return "FAILED"; }
            DeckInfoClass deck = mine.Find(d => d.account_deck_id.ToString() == f["did"]);
            if (deck == null)
            {
                deck = new DeckInfoClass { account_deck_id = ++lastDeckId };
                mine.Add(deck);
            }
            deck.account_deck_name = f["dname"];
            deck.account_deck_colors = f["dcolor"].ToString();
            uint.TryParse(f["dreaper"], out deck.account_deck_reaper);
            deck.account_deck_cardlist = JsonConvert.SerializeObject(new DeckData { uuids = uuids, ids = Array.ConvertAll(ids, uint.Parse) });
            deck.account_deck_valid = causes.Count == 0 ? "1" : "0";
            deck.account_deck_state = causes.Count == 0 ? "" : "Deck is illegal for play. Cause : " + string.Join(",", causes);
            return (causes.Count == 0 ? "LEGAL -" : "ILLEGAL " + string.Join(",", causes)) + " " + deck.account_deck_id;
        }
    }

    /// <summary>The decks of the session's account, else of the account of the form's pk (null when there is none).</summary>
    List<DeckInfoClass> MyDecks(IFormCollection f, Account a)
    {
        a ??= Accounts.ByPubKey(f["pk"]);
        if (a == null) { return null; }
        if (!Decks.TryGetValue(a.Id, out List<DeckInfoClass> mine)) { Decks[a.Id] = mine = new List<DeckInfoClass>(); }
        return mine;
    }

    int DeckCards()
    {
        foreach (string line in File.ReadAllLines(Path.Combine(DataDir, "settings.txt")))
        {
            if (line.StartsWith("DECKCARDS:")) { return int.Parse(line.Substring(10)); }
        }
        return 0;
    }

    /// <summary>
    /// The card UUIDs that key owns: the chain's tx lines in order, each card print ("1,uuid,id,print,level,artist") going
    /// to the address that gets it (a send's target, a sale's buyer, a game's winner; none for a burn or an open offer).
    /// </summary>
    HashSet<string> OwnedUuids(string pubKey)
    {
        var owners = new Dictionary<string, string>();
        lock (Notifs)
        {
            foreach (string line in blockLines.SelectMany(b => b).Concat(openLines))
            {
                string[] f = line.Split(',');
                List<string> to = Chain.Addresses(line);
                string gets = (TXID)int.Parse(f[1]) switch
                {
                    TXID.TX_SEND => to[1],
                    TXID.TX_BURN => null,
                    TXID.TX_OFFER => to.Count > 1 ? to[1] : null,
                    TXID.TX_GAME => to[1 + new TxDataGame("", f.Skip(1).ToArray()).winner],
                    _ => to[0],
                };
                for (int i = 3; i + 5 < f.Length; i++)
                {
                    if (f[i] == ((int)RTYPE.R_CARD).ToString() && f[i + 1].Length == 64) { owners[f[i + 1]] = gets; }
                }
            }
        }
        return new HashSet<string>(owners.Where(o => o.Value == pubKey).Select(o => o.Key));
    }

    static string[] Split(string list) => string.IsNullOrEmpty(list) ? new string[0] : list.Split(',');
}

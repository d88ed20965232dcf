// Stand-in for the game's servers (not the real service): friends, match making (PUSH_GAME) and a game server that plays scripted matches.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

/// <summary>A match the stand-in set up: who plays whom, the script it plays, and every message the client sent in it.</summary>
public class Match
{
    public uint Id;
    public Account Player;
    public uint OppId;
    public string OppName;
    public GAMEFORMAT Format;
    public string Script;
    public bool Cancelled, Pushed, Ended;
    /// <summary>How many times the player's game socket joined the match (2 after a reconnect).</summary>
    public int Joins;
    /// <summary>"NAME args" of each message the client sent on the game socket, in order.</summary>
    public readonly List<string> Received = new List<string>();
}

/// <summary>
/// Friends are kept per account. A START*GAME answers a game id and, MatchDelay seconds later (unless CANCELGAME came first),
/// pushes the match line on the player's notification socket. The opponent is the friend (friendly), "Sparky" (bot) or
/// "Rival" (standard), all played by the script: /game/ plays data/games/match.log (bot, standard) or concede.log (friendly).
/// A player who leaves a match before its end is sent its PUSH_GAME again, and on its return reconnect.log (the board as a
/// MEGACOMMAND, then the rest of a match).
/// A script is a server log: a "#SERVERGAME;x;p1Id;p1Name;p2Id;p2Name" header, then "&lt;µs&gt;;Out|In;P1|P2;x;&lt;json&gt;" lines.
/// The client is P1: its Out lines are sent at once, its In lines wait for a client message of that id; P2 lines are the
/// opponent's side and are skipped. The header's ids and P2 name in args are replaced by the real ones.
/// At a win or a loss the winner's TX_GAME reward goes to the chain (GameTx).
/// </summary>
public partial class StandInServer
{
    public const uint BotId = 1000000;
    public double MatchDelay = 3;
    public readonly List<Match> Matches = new List<Match>();
    readonly Dictionary<uint, List<uint>> friends = new Dictionary<uint, List<uint>>();
    int gamePort;

    partial void AddGameCommands()
    {
        Commands["REFRESHFRIENDS"] = RefreshFriends;
        Commands["ADDFRIEND"] = AddFriend;
        Commands["DELFRIEND"] = (f, a) =>
        {
            if (a != null && uint.TryParse(f["args"], out uint id)) { lock (friends) { Friends(a).Remove(id); } }
            return "OK";
        };
        Commands["STARTFRIENDLYGAME"] = (f, a) => StartMatch(f, a, GAMEFORMAT.FRIENDLY);
        Commands["STARTSTANDARDGAME"] = (f, a) => StartMatch(f, a, GAMEFORMAT.STANDARD);
        Commands["STARTBOTGAME"] = (f, a) => StartMatch(f, a, GAMEFORMAT.BOT);
        Commands["CANCELGAME"] = (f, a) =>
        {
            lock (Matches) { foreach (Match m in Matches.Where(m => m.Player == a && !m.Pushed)) { m.Cancelled = true; } }
            return "OK";
        };
    }

    partial void MapGame(WebApplication app)
    {
        gamePort = new Uri(app.Urls.First()).Port;
        app.Map("/game/", (HttpContext ctx) => PlayMatch(ctx));
    }

    List<uint> Friends(Account a)
    {
        if (!friends.TryGetValue(a.Id, out List<uint> list)) { friends[a.Id] = list = new List<uint>(); }
        return list;
    }

    /// <summary>REFRESHFRIENDS: a JSON array of {account_id, account_name, account_online}; online = its notification socket is open.</summary>
    string RefreshFriends(IFormCollection form, Account a)
    {
        if (a == null) { return "FAILED"; }
        List<uint> ids;
        lock (friends) { ids = Friends(a).ToList(); }
        var list = new JArray();
        foreach (Account f in ids.Select(Accounts.ById).Where(f => f != null))
        {
            // an empty frame is skipped by the client; Push tells whether the socket is open
            list.Add(new JObject { ["account_id"] = f.Id, ["account_name"] = f.Name, ["account_online"] = Notifs.Push(f.Id, "") ? 1 : 0 });
        }
        return list.ToString(Newtonsoft.Json.Formatting.None);
    }

    /// <summary>ADDFRIEND {args=name}: the friend's id, or FAILED for an unknown name (or oneself).</summary>
    string AddFriend(IFormCollection form, Account a)
    {
        Account f = Accounts.ByName(form["args"]);
        if (a == null || f == null || f == a) { return "FAILED"; }
        lock (friends)
        {
            if (!Friends(a).Contains(f.Id)) { Friends(a).Add(f.Id); }
        }
        return f.Id.ToString();
    }

    /// <summary>START*GAME {pkey, deck[, opp][, mirror]}: a new game id, or FAILED without a deck (or when opp is not a friend).</summary>
    string StartMatch(IFormCollection form, Account a, GAMEFORMAT format)
    {
        if (a == null || !uint.TryParse(form["deck"], out uint deck) || deck == 0) { return "FAILED no deck"; }
        var m = new Match { Player = a, Format = format, Script = format == GAMEFORMAT.FRIENDLY ? "concede.log" : "match.log" };
        if (format == GAMEFORMAT.FRIENDLY)
        {
            uint.TryParse(form["opp"], out uint opp);
            Account friend;
            lock (friends) { friend = Friends(a).Contains(opp) ? Accounts.ById(opp) : null; }
            if (friend == null) { return "FAILED not a friend"; }
            m.OppId = friend.Id;
            m.OppName = friend.Name;
        }
        else
        {
            m.OppId = format == GAMEFORMAT.BOT ? BotId : BotId + 1;
            m.OppName = format == GAMEFORMAT.BOT ? "Sparky" : "Rival";
        }
        lock (Matches)
        {
            m.Id = 42 + (uint)Matches.Count;
            Matches.Add(m);
        }
        Task.Run(async () =>
        {
            await Task.Delay(TimeSpan.FromSeconds(MatchDelay));
            lock (Matches)
            {
                if (m.Cancelled) { return; }
                m.Pushed = true;
            }
            PushMatch(m);
        });
        return m.Id.ToString();
    }

    /// <summary>A player who left a match that has not ended gets its PUSH_GAME again once its notification socket is open.</summary>
    void Rejoin(Match m)
    {
        Task.Run(async () =>
        {
            do { await Task.Delay(TimeSpan.FromSeconds(MatchDelay)); } while (!Notifs.Push(m.Player.Id, ""));
            await Task.Delay(1000);    // after the catch-up frames of a new socket
            PushMatch(m);
        });
    }

    /// <summary>PUSH_GAME ip:port:gameId:pId:pAvatar:pName:oppId:oppAvatar:oppName on the player's notification socket.</summary>
    void PushMatch(Match m)
    {
        // the stand-in opponents play the sample reaper; a friend's deck is not known here
        string line = "play1.gameservers.example:" + gamePort + ":" + m.Id + ":" + m.Player.Id + ":0:" + m.Player.Name + ":" + m.OppId + ":"
            + (m.Format == GAMEFORMAT.FRIENDLY ? 0 : 1001) + ":" + m.OppName;
        bool sent = Notifs.Push(m.Player.Id, (int)PUSHTYPE.PUSH_GAME + " " + line);
        Console.WriteLine("Game " + m.Id + " " + (sent ? "pushed: " : "not pushed (no notification socket): ") + line);
    }

    /// <summary>The game socket: "PLAYERID &lt;id&gt; &lt;verify&gt;", then the player's match script (see the class summary).</summary>
    async Task PlayMatch(HttpContext ctx)
    {
        if (!ctx.WebSockets.IsWebSocketRequest)
        {
            ctx.Response.StatusCode = 400;
            return;
        }
        using WebSocket ws = await ctx.WebSockets.AcceptWebSocketAsync();
        string[] hello = (await Notifs.Receive(ws) ?? "").Split(' ');
        Account a = hello.Length == 3 && hello[0] == "PLAYERID" && uint.TryParse(hello[1], out uint id) ? Accounts.ById(id) : null;
        Match m;
        lock (Matches) { m = Matches.LastOrDefault(x => x.Player == a && a.Verify == hello[2] && x.Pushed && !x.Ended); }
        if (m == null)
        {
            await ws.CloseOutputAsync(WebSocketCloseStatus.PolicyViolation, "no game", CancellationToken.None);
            return;
        }
        string script = m.Joins++ > 0 ? "reconnect.log" : m.Script;
        string[] lines = File.ReadAllLines(Path.Combine(DataDir, "games", script));
        string[] header = lines[0].Split(';');
        // the script's player ids and opponent name become the real ones (whole words only)
        var names = new Dictionary<string, string> { [header[2]] = m.Player.Id.ToString(), [header[4]] = m.OppId.ToString(), [header[5]] = m.OppName };
        var words = new Regex(@"\b(" + string.Join("|", names.Keys.Select(Regex.Escape)) + @")\b");
        string result = null;
        foreach (string line in lines.Skip(1).TakeWhile(l => result == null))
        {
            string[] f = line.Split(';', 5);
            if (f.Length < 5 || f[2] != "P1") { continue; }
            JObject msg = JObject.Parse(f[4]);
            string msgId = (string)msg["msgId"];
            if (f[1] == "Out")
            {
                msg["args"] = words.Replace((string)msg["args"] ?? "", w => names[w.Value]);
                if (msgId.StartsWith("RESULT")) { result = msgId; }
                if (!await SendText(ws, msg.ToString(Newtonsoft.Json.Formatting.None) + "<NRSPLIT>")) { Rejoin(m); return; }
                continue;
            }
            // In: wait for the client's message of that id; others (chat, hover, ...) are only recorded, but a concede
            // ends any game as a loss, as concede.log does
            while (true)
            {
                string frame = await Notifs.Receive(ws);
                if (frame == null) { Rejoin(m); return; }
                List<string> got = Record(m, frame);
                if (got.Any(x => x.Split(' ')[0] == msgId)) { break; }
                if (got.Contains("CONCEDE")) { result = "RESULTLOST"; await SendText(ws, "{\"msgId\":\"RESULTLOST\",\"args\":\"\",\"expected\":[]}<NRSPLIT>"); break; }
            }
        }
        m.Ended = true;
        lock (m.Received) { Console.WriteLine("Game " + m.Id + " ended: " + result + "; the client sent: " + string.Join(" | ", m.Received)); }
        if (result == "RESULTWIN" || result == "RESULTLOST") { RecordTx(GameTx(m, result == "RESULTWIN" ? 0 : 1, string.Join("\n", lines))); }
        while (await Notifs.Receive(ws) is string rest) { Record(m, rest); }
    }

    /// <summary>Adds each client message of a frame (JSON MSG objects with an int msgId, each followed by &lt;NRSPLIT&gt;) as "NAME args".</summary>
    static List<string> Record(Match m, string frame)
    {
        var got = new List<string>();
        foreach (string part in frame.Split("<NRSPLIT>", StringSplitOptions.RemoveEmptyEntries))
        {
            JObject r = JObject.Parse(part);
            got.Add((((MSGID)(int)r["msgId"]).ToString() + " " + (string)r["args"]).TrimEnd());
        }
        lock (m.Received) { m.Received.AddRange(got); }
        return got;
    }

    /// <summary>
    /// The TX_GAME line of a match: addresses game server, player 1, player 2; the winner (0 = player 1)
    /// gets a card, or after a standard (ranked) game a choice of a card, a pack or XP, each with the XP paid for the others.
    /// </summary>
    string GameTx(Match m, int winner, string script)
    {
        Account opp = m.Format == GAMEFORMAT.FRIENDLY ? Accounts.ById(m.OppId) : null;
        string addresses = "3,GAMESERVER," + m.Player.PubKey + "," + (opp != null ? opp.PubKey : m.OppName.ToUpperInvariant());
        var nfts = new List<RNFT> { NewNft(RTYPE.R_CARD, 1003, 0) };
        string burnXps = "0";
        if (m.Format == GAMEFORMAT.STANDARD)
        {
            nfts = new List<RNFT> { NewNft(RTYPE.R_CARD, 1004, 0), NewNft(RTYPE.R_PACK, 1, 0), NewNft(RTYPE.R_XP, 50, 0) };
            burnXps = "3,10,50,50";
        }
        return Chain.TxLine(TXID.TX_GAME, addresses + "," + m.Id + "," + RCrypto.GenerateHash(script) + "," + winner + "," + nfts.Count + ","
            + string.Join(",", nfts.Select(n => n.Print())) + ",standin," + burnXps + "," + (m.Format == GAMEFORMAT.STANDARD ? 1 : 0));
    }

    /// <summary>False when the socket has gone.</summary>
    static async Task<bool> SendText(WebSocket ws, string text)
    {
        try { await ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None); }
        catch (Exception) { return false; }
        return true;
    }
}

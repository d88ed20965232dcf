// Stand-in for the game's servers (not the real service): the notification websocket /notifs/.
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

/// <summary>
/// Accepts "PLAYERID &lt;playerID&gt; &lt;verify&gt; &lt;pubKey&gt; &lt;lastBlock&gt; &lt;platform&gt;", answers with the server
/// status and the CatchUp frames (ending with a final block, so the client ends its sync), then keeps the socket per
/// account for Push and notes its "SUBSCRIBE &lt;itemId&gt; &lt;level&gt;" for PushMarket.
/// </summary>
public class Notifs
{
    readonly Accounts accounts;
    readonly Dictionary<uint, NotifSocket> sockets = new Dictionary<uint, NotifSocket>();

    /// <summary>
    /// The frames after the status for a client at this lastBlock (the chain sets it); they are sent under a lock on
    /// this object, which the chain also holds while it pushes, so no line is missed or sent twice.
    /// </summary>
    public Func<uint, List<string>> CatchUp = lastBlock =>
        new List<string> { (int)PUSHTYPE.PUSH_BLOCK + " 1 1\n" + Chain.BlockText(Chain.EmptyBlock(lastBlock), new List<string>()) };

    public Notifs(Accounts accounts)
    {
        this.accounts = accounts;
    }

    public async Task Handle(HttpContext ctx)
    {
        if (!ctx.WebSockets.IsWebSocketRequest)
        {
            ctx.Response.StatusCode = 400;
            return;
        }
        using WebSocket ws = await ctx.WebSockets.AcceptWebSocketAsync();
        string hello = await Receive(ws);
        string[] p = (hello ?? "").Split(' ');
        Account a = null;
        if (p.Length >= 5 && p[0] == "PLAYERID" && uint.TryParse(p[1], out uint id)) { a = accounts.ById(id); }
        if (a == null || a.Verify != p[2])
        {
            Console.WriteLine("Notif: refused " + hello);
            try { await ws.CloseOutputAsync(WebSocketCloseStatus.PolicyViolation, "bad PLAYERID", CancellationToken.None); }
            catch (Exception) { }
            return;
        }
        uint.TryParse(p[4], out uint lastBlock);

        var client = new NotifSocket(ws);
        lock (this)
        {
            lock (sockets) { sockets[a.Id] = client; }
            client.Send((int)PUSHTYPE.PUSH_SERVERSTATUS + " 0 up").GetAwaiter().GetResult();
            foreach (string frame in CatchUp(lastBlock)) { client.Send(frame).GetAwaiter().GetResult(); }
        }

        // later frames: SUBSCRIBE <itemId> <level> (the client never unsubscribes; the last one is the item it shows)
        string msg;
        while ((msg = await Receive(ws)) != null)
        {
            if (msg.StartsWith("SUBSCRIBE ")) { client.Item = msg.Substring(10).Trim(); }
        }
        lock (sockets)
        {
            if (sockets.TryGetValue(a.Id, out NotifSocket c) && c == client) { sockets.Remove(a.Id); }
        }
    }

    /// <summary>Sends one frame to the account's notification socket; false when it has none open.</summary>
    public bool Push(uint accountId, string frame)
    {
        NotifSocket c;
        lock (sockets) { sockets.TryGetValue(accountId, out c); }
        if (c == null) { return false; }
        c.Send(frame).GetAwaiter().GetResult();
        return true;
    }

    /// <summary>Sends one frame to every open socket.</summary>
    public void PushAll(string frame) => PushMarket(null, frame);

    /// <summary>Sends one frame to every socket whose last SUBSCRIBE was this "&lt;itemId&gt; &lt;level&gt;" (to every socket when item is null).</summary>
    public void PushMarket(string item, string frame)
    {
        List<NotifSocket> all;
        lock (sockets) { all = new List<NotifSocket>(sockets.Values); }
        foreach (NotifSocket c in all)
        {
            if (item == null || c.Item == item) { c.Send(frame).GetAwaiter().GetResult(); }
        }
    }

    /// <summary>One whole text or binary message as UTF-8, or null when the socket closes or fails.</summary>
    internal static async Task<string> Receive(WebSocket ws)
    {
        var buffer = new byte[4096];
        var data = new List<byte>();
        try
        {
            while (true)
            {
                WebSocketReceiveResult r = await ws.ReceiveAsync(buffer, CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close)
                {
                    await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    return null;
                }
                data.AddRange(new ArraySegment<byte>(buffer, 0, r.Count));
                if (r.EndOfMessage) { return Encoding.UTF8.GetString(data.ToArray()); }
            }
        }
        catch (Exception) { return null; }
    }
}

/// <summary>A socket with one send at a time.</summary>
public class NotifSocket
{
    readonly WebSocket ws;
    readonly SemaphoreSlim sending = new SemaphoreSlim(1, 1);
    /// <summary>"&lt;itemId&gt; &lt;level&gt;" of the last SUBSCRIBE, null before any.</summary>
    public string Item;

    public NotifSocket(WebSocket ws)
    {
        this.ws = ws;
    }

    public async Task Send(string frame)
    {
        await sending.WaitAsync();
        try
        {
            if (ws.State == WebSocketState.Open)
            {
                await ws.SendAsync(Encoding.UTF8.GetBytes(frame), WebSocketMessageType.Text, true, CancellationToken.None);
            }
        }
        catch (Exception) { }
        finally { sending.Release(); }
    }
}

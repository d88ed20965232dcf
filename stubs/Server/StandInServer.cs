// Stand-in for the game's servers (not the real service): the web server (/app/...) and the notification websocket, on loopback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

/// <summary>
/// One process, one port, serves the web calls (/app/...) and the notification websocket (/notifs/).
/// Accounts and sessions are kept in memory; replies are plain text in the format the client parses.
/// </summary>
public partial class StandInServer
{
    public readonly string DataDir;
    public readonly Accounts Accounts = new Accounts();
    public readonly Notifs Notifs;

    /// <summary>reapersMsg.php commands by their msg value; the account is the session's (null when there is none).</summary>
    public readonly Dictionary<string, Func<IFormCollection, Account, string>> Commands;

    /// <summary>The data folder copied beside the built program (Server.csproj copies stubs/Server/data there).</summary>
    public static string DefaultDataDir => Path.Combine(AppContext.BaseDirectory, "data");

    /// <summary>
    /// Runs until killed, on the port of the setting CARDGAME_STANDIN (host:port, default 8080) for the web calls,
    /// the notification socket and the game servers alike. The data folder is the first argument, else DefaultDataDir.
    /// </summary>
    public static void Main(string[] args)
    {
        string dataDir = args.Length > 0 ? args[0] : DefaultDataDir;
        string setting = Environment.GetEnvironmentVariable("CARDGAME_STANDIN") ?? "127.0.0.1:8080";
        int port = int.Parse(setting.Substring(setting.LastIndexOf(':') + 1));
        WebApplication app = Start(dataDir, port);
        Console.WriteLine("Stand-in server: http://127.0.0.1:" + port + "/app/, ws://127.0.0.1:" + port + "/notifs/, data " + dataDir);
        app.WaitForShutdown();
    }

    /// <summary>Starts the server on 127.0.0.1 at that port and returns the running app.</summary>
    public static WebApplication Start(string dataDir, int port)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var server = new StandInServer(dataDir);
        builder.Services.AddSingleton(server);

        WebApplication app = builder.Build();
        app.Urls.Add("http://127.0.0.1:" + port);
        app.UseWebSockets();
        server.Map(app);
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    public StandInServer(string dataDir)
    {
        DataDir = dataDir;
        Notifs = new Notifs(Accounts);
        Commands = new Dictionary<string, Func<IFormCollection, Account, string>>
        {
            ["SETTINGS"] = (f, a) => File.ReadAllText(Path.Combine(DataDir, "settings.txt")),
            ["NEWS"] = (f, a) => File.ReadAllText(Path.Combine(DataDir, "news.json")),
            ["REFRESHLOBBY2"] = RefreshLobby,
            ["SAVELASTTX"] = SaveLastTx,
        };
        AddLobbyCommands();
        AddChainCommands();
        AddDeckCommands();
        AddGameCommands();
    }

    // Each part of the stand-in (lobby, chain, decks, game) adds its commands and endpoints in a file of its own.
    partial void AddLobbyCommands();
    partial void AddChainCommands();
    partial void AddDeckCommands();
    partial void AddGameCommands();
    partial void MapLobby(WebApplication app);
    partial void MapChain(WebApplication app);
    partial void MapGame(WebApplication app);

    void Map(WebApplication app)
    {
        MapLobby(app);
        MapChain(app);
        MapGame(app);
        app.MapGet("/app/reapersVersion.txt", () => Text(File.ReadAllText(Path.Combine(DataDir, "version.txt")).Trim()));
        app.MapGet("/app/sets/{file}", (string file) =>
        {
            string path = Path.Combine(DataDir, "sets", Path.GetFileName(file));
            return File.Exists(path) ? Text(File.ReadAllText(path)) : Results.NotFound();
        });
        app.MapPost("/app/reapersMsg.php", async (HttpContext ctx) =>
        {
            IFormCollection form = await ReadForm(ctx);
            string msg = form["msg"];
            Account account = SessionAccount(ctx);
            if (msg != null && Commands.TryGetValue(msg, out var command))
            {
                return Text(command(form, account));
            }
            return Text("FAILED");
        });
        app.MapPost("/app/reapersRegister.php", async (HttpContext ctx) =>
        {
            IFormCollection form = await ReadForm(ctx);
            if (form["guest"] != "1") { return Text("FAILED"); }
            Account a = Accounts.NewGuest();
            Console.WriteLine("New guest " + a.Name + " (id " + a.Id + ")");
            SetSession(ctx, Accounts.NewSession(a));
            return Text("Success " + a.Id + " " + a.Name + " " + a.Verify);
        });
        app.MapPost("/app/reapersLogin.php", async (HttpContext ctx) =>
        {
            IFormCollection form = await ReadForm(ctx);
            string email = form["e"];
            string guest = form["g"];
            if (!string.IsNullOrEmpty(email))
            {
                string code = Accounts.NewLoginCode(email);
                Console.WriteLine("LOGIN CODE for " + email + ": " + code);
                return Text("Request");
            }
            if (!string.IsNullOrEmpty(guest))
            {
                Account g = Accounts.ByGuestName(guest);
                if (g == null) { return Text("FAILED unknown guest"); }
                SetSession(ctx, Accounts.NewSession(g));
                return Text(Accounts.SuccessLine(g));
            }
            // resume: the session id comes as the ReapersCookie header/cookie or the PHPSESSID cookie
            foreach (string sid in SessionIds(ctx))
            {
                Account s = Accounts.BySession(sid);
                if (s != null)
                {
                    SetSession(ctx, sid);
                    return Text(Accounts.SuccessLine(s));
                }
            }
            return Text("FAILED no session");
        });
        app.MapPost("/app/reapersValidate.php", async (HttpContext ctx) =>
        {
            IFormCollection form = await ReadForm(ctx);
            Account a = Accounts.CheckLoginCode(form["e"], form["v"]);
            if (a == null) { return Text("FAILED"); }
            SetSession(ctx, Accounts.NewSession(a));
            return Text(Accounts.SuccessLine(a));
        });
        app.MapPost("/app/reapersLogout.php", (HttpContext ctx) =>
        {
            foreach (string sid in SessionIds(ctx)) { Accounts.EndSession(sid); }
            return Text("OK");
        });
        app.Map("/notifs/", (HttpContext ctx) => Notifs.Handle(ctx));
    }

    /// <summary>REFRESHLOBBY2 {pubKey}: "&lt;lastNotificationHash&gt;,&lt;accountFirstBlock&gt;".</summary>
    string RefreshLobby(IFormCollection form, Account a)
    {
        a ??= Accounts.ByPubKey(form["pubKey"]);
        if (a == null) { return "FAILED"; }
        return a.LastTx + "," + a.FirstBlock;
    }

    /// <summary>SAVELASTTX {pubKey, encPubKey, lastTx} (each optional): stores them, answers the first block.</summary>
    string SaveLastTx(IFormCollection form, Account a)
    {
        a ??= Accounts.ByPubKey(form["pubKey"]);
        if (a == null) { return "FAILED"; }
        lock (Accounts)
        {
            if (!string.IsNullOrEmpty(form["pubKey"])) { a.PubKey = form["pubKey"]; }
            if (!string.IsNullOrEmpty(form["encPubKey"])) { a.EncPubKey = form["encPubKey"]; }
            if (!string.IsNullOrEmpty(form["lastTx"])) { a.LastTx = form["lastTx"]; }
        }
        return a.FirstBlock.ToString();
    }

    static IResult Text(string s) => Results.Text(s, "text/plain");

    static async Task<IFormCollection> ReadForm(HttpContext ctx)
    {
        return ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : FormCollection.Empty;
    }

    /// <summary>Candidate session ids of a request, in order: ReapersCookie header, ReapersCookie cookie, PHPSESSID cookie.</summary>
    static List<string> SessionIds(HttpContext ctx)
    {
        var ids = new List<string>();
        foreach (string sid in new string[] { ctx.Request.Headers["ReapersCookie"], ctx.Request.Cookies["ReapersCookie"], ctx.Request.Cookies["PHPSESSID"] })
        {
            if (!string.IsNullOrEmpty(sid)) { ids.Add(sid); }
        }
        return ids;
    }

    Account SessionAccount(HttpContext ctx)
    {
        foreach (string sid in SessionIds(ctx))
        {
            Account a = Accounts.BySession(sid);
            if (a != null) { return a; }
        }
        return null;
    }

    /// <summary>One Set-Cookie header (AccountScript.GetSessionCookie splits its value on ',' and ';').</summary>
    static void SetSession(HttpContext ctx, string sid)
    {
        ctx.Response.Headers["Set-Cookie"] = "PHPSESSID=" + sid + "; path=/";
    }
}

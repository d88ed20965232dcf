using System.Diagnostics;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The stand-in server, in this process, for every test that runs the program.</summary>
public sealed class ServerFixture : IDisposable
{
    public static readonly int Port = FreePort();
    public static string Address => "127.0.0.1:" + Port;
    public readonly WebApplication App = StandInServer.Start(StandInServer.DefaultDataDir, Port);

    public static int FreePort()
    {
        var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start();
        int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }
    public StandInServer Server => App.Services.GetRequiredService<StandInServer>();
    public void Dispose() { App.StopAsync().Wait(); }
}

[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<ServerFixture> { }

/// <summary>What the program's console printed.</summary>
public static class ScreenText
{
    /// <summary>The text at that path the last time the screen showed it.</summary>
    public static string Line(string screen, string path) =>
        screen.Split('\n').LastOrDefault(l => l.StartsWith(path + ": "))?.Substring(path.Length + 2);
}

/// <summary>Starts the program as its users do, in a data folder of its own, and types console lines into it.</summary>
public sealed class Client
{
    public readonly string DataDir = Directory.CreateTempSubdirectory("cardgame").FullName;
    /// <summary>The stand-in server it talks to (host:port).</summary>
    public string Address = ServerFixture.Address;

    /// <summary>Runs the program once with these console lines (then quit) and returns what it printed.</summary>
    public string Run(params string[] lines) { return Run(lines, () => new string[0]); }

    /// <summary>Runs the program with these lines, then with the lines that later gives once it gives any (then quit).</summary>
    public string Run(string[] lines, Func<string[]> later)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Program.dll"))
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
        };
        start.Environment["CARDGAME_STANDIN"] = Address;
        start.Environment["CARDGAME_DATA"] = DataDir;
        using Process p = Process.Start(start);
        Task<string> output = p.StandardOutput.ReadToEndAsync();
        p.StandardError.ReadToEndAsync();
        foreach (string line in lines.Prepend("wait 4")) p.StandardInput.WriteLine(line);
        string[] more;
        for (int i = 0; (more = later()) == null && i < 300; i++) Thread.Sleep(200);
        foreach (string line in (more ?? new string[0]).Append("quit")) p.StandardInput.WriteLine(line);
        p.StandardInput.Close();
        Assert.True(p.WaitForExit(120000), "the program did not quit");
        return output.Result;
    }

    /// <summary>Signs in as a new guest and returns what the lobby showed.</summary>
    public string PlayAsGuest() { return Run("click AccountScript.PlayAsGuest", "wait 5", "show"); }

    public string Pref(string key)
    {
        string prefs = File.ReadAllText(Path.Combine(DataDir, "playerprefs.json"));
        var all = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(prefs);
        return all.TryGetValue(key, out object v) ? v.ToString() : null;
    }
}

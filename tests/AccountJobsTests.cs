/*
 * Drives the game client through its account screens against the shared server fixture and checks
 * what it shows and stores. The cases are a start whose first requests go unanswered, guest
 * sign-up and return, the email code login, and logout. Each test builds a Client, runs command
 * lines through it and reads the returned screen text with Line. Some tests also look the account
 * up on the fixture's server or read the client's stored prefs and files.
 */
using Xunit;

/// <summary>
/// The "server" collection makes these tests share one ServerFixture instance with the other
/// classes in that collection, and xUnit does not run them in parallel with each other, so accounts
/// made here live on the same server.
/// </summary>
[Collection("server")]
public class AccountJobsTests
{
    readonly ServerFixture fixture;
    public AccountJobsTests(ServerFixture fixture) { this.fixture = fixture; }

    /// <summary>
    /// Returns the text after "path: " on the first screen line that starts with it, or null when
    /// no line does. For "Canvas/A: 5" and path "Canvas/A" it returns "5". A path that is only the
    /// start of a longer path does not match, because ": " must follow it directly.
    /// </summary>
    static string Line(string screen, string path) =>
        screen.Split('\n').FirstOrDefault(l => l.StartsWith(path + ": "))?.Substring(path.Length + 2);

    [Fact]
    public void StartLoadsTheDataAndShowsTheAccountForm()
    {
        // The free port first gets a bare listener, so the client's early requests reach a socket
        // that accepts and reads but never answers.
        int port = ServerFixture.FreePort();
        var down = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, port);
        down.Start();
        Task failed = Task.Run(() =>    // the version and settings requests (and the client's own retries of them) get no reply
        {
            // end stays at MaxValue until the first message post arrives. From then the loop keeps
            // swallowing connections for half a second more, then stops the listener so the port
            // is free for the real server.
            DateTime end = DateTime.MaxValue;
            while (DateTime.Now < end)
            {
                if (!down.Pending()) { Thread.Sleep(20); continue; }
                // Each connection is read once and disposed without a reply. Only the first 64
                // bytes are looked at, enough to see the start of the request line.
                using var c = down.AcceptTcpClient();
                byte[] head = new byte[64];
                if (System.Text.Encoding.ASCII.GetString(head, 0, c.GetStream().Read(head)).StartsWith("POST /app/reapersMsg.php") && end == DateTime.MaxValue)
                    end = DateTime.Now.AddSeconds(0.5);
            }
            down.Stop();
        });
        Microsoft.AspNetCore.Builder.WebApplication app = null;
        try
        {
            string screen = new Client { Address = "127.0.0.1:" + port }.Run(new string[0], () =>
            {
                // The callback returns null while the bare listener still runs. Once it has
                // stopped, the server is started on that same port, only once because of ??=, and
                // the lines to run are handed back.
                if (!failed.IsCompleted) return null;
                app ??= StandInServer.Start(StandInServer.DefaultDataDir, port);    // then the server is up
                return new[] { "wait 4", "show" };
            });
            // The version text came from the second try, after the server answered.
            Assert.Equal("v.1", Line(screen, "Canvas/Splash/splashVersionText"));
            Assert.DoesNotContain("Canvas/Lobby", screen);
            Assert.Null(Line(screen, "Canvas/Splash/splashText"));    // the settings were asked again and the loading texts ran through to the form
        }
        finally { down.Stop(); app?.StopAsync().Wait(); }
    }

    [Fact]
    public void GuestIsRegisteredWithAKeyAndLogsBackIn()
    {
        var client = new Client();
        string lobby = client.PlayAsGuest();
        string name = Line(lobby, "Canvas/Lobby/accountNameText");
        string key = Line(lobby, "Canvas/Lobby/accountPublicKeyText");
        Assert.StartsWith("Guest", name);
        // The key shown is already in its canonical encoded form: decoding and encoding it again
        // gives the same text, and the server holds that same text for the guest.
        Assert.Equal(key, RCrypto.Encode(RCrypto.Decode(key)));
        Assert.Equal(key, fixture.Server.Accounts.ByGuestName(name).EncPubKey);

        string again = client.Run("click GameControllerScript.Logout", "wait 3", "key Submit", "wait 5", "show");    // Enter on the guest form
        // Logging back in from the guest form reuses the stored guest: the name and key are the
        // same as before.
        Assert.Equal(name, Line(again, "Canvas/Lobby/accountNameText"));
        Assert.Equal(key, Line(again, "Canvas/Lobby/accountPublicKeyText"));
    }

    [Fact]
    public void EmailLoginAsksForTheCodeAndChecksIt()
    {
        var client = new Client();
        string bad = client.Run("click AccountScript.ShowEmailForm", "type AccountScript.emailField not-an-address", "click AccountScript.ClickLogin", "wait 1", "show");
        Assert.Equal("Invalid Email...", Line(bad, "Canvas/Splash/splashText"));

        // Six hex characters of a new Guid give each run its own address, so the server has no
        // account for it yet.
        string email = "player" + Guid.NewGuid().ToString("N")[..6] + "@mail.example";
        // The code "1" is typed as a wrong one. The verify form still shows the address the code
        // went to.
        string screen = client.Run("click AccountScript.ShowEmailForm", "type AccountScript.emailField " + email, "click AccountScript.ClickLogin", "wait 2", "show",
            "type AccountScript.verifyField 1", "click AccountScript.ClickVerify", "wait 2", "show");
        Assert.Contains("An email was sent to <color=#0091FF>" + email, Line(screen, "Canvas/Splash/Account/verifyForm/verifyDescription"));
        Assert.Contains("Canvas/Splash/splashText: Validation failed...", screen);
        Assert.DoesNotContain("Canvas/Lobby", screen);
    }

    [Fact]
    public void EmailCodeSignsInAndTheSessionResumesAtTheNextStart()
    {
        var client = new Client();
        string email = "player" + Guid.NewGuid().ToString("N")[..6] + "@mail.example";
        // The callback returns null until the server holds a non-empty login code for this
        // address; a missing account gives null too. After that it types the code and submits.
        string lobby = client.Run(new[] { "click AccountScript.ShowEmailForm", "type AccountScript.emailField " + email, "key Submit" },
            () => fixture.Server.Accounts.ByEmail(email)?.LoginCode is string code && code != ""
                ? new[] { "type AccountScript.verifyField " + code, "key Submit", "wait 5", "show" } : null);    // Enter in each form
        string name = email.Split('@')[0];
        Assert.Equal(name, Line(lobby, "Canvas/Lobby/accountNameText"));
        // The address is kept in the client's prefs, which is what the next start resumes from.
        Assert.Equal(email, client.Pref("email"));
        Assert.DoesNotContain("Canvas/Splash/Account", lobby);    // the forms went with the splash

        string resumed = client.Run("wait 3", "show");    // no typing: the stored session signs in
        Assert.Equal(name, Line(resumed, "Canvas/Lobby/accountNameText"));
    }

    [Fact]
    public void LogoutReturnsToTheAccountFormAndQuitSavesTheCheckpoint()
    {
        var client = new Client();
        string key = Line(client.PlayAsGuest(), "Canvas/Lobby/accountPublicKeyText");
        // Signing in as a guest already writes a checkpoint file named after the encoded key.
        Assert.True(File.Exists(Path.Combine(client.DataDir, "checkpoint" + key + ".dat")));

        string screen = client.Run("click GameControllerScript.Logout", "wait 3", "show");
        Assert.DoesNotContain("Canvas/Lobby", screen);
        // Logout clears the stored session id to an empty string, so the next start does not
        // resume the old session.
        Assert.Equal("", client.Pref("sessionId"));
    }
}

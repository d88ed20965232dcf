using System.Runtime.Serialization.Formatters.Binary;
using Xunit;
using static ScreenText;

/// <summary>
/// Joins ServerCollection, so xUnit builds one ServerFixture for every class in the collection and
/// passes it to the constructor.
/// </summary>
[Collection("server")]
public class LobbyJobsTests
{
    readonly ServerFixture fixture;
    public LobbyJobsTests(ServerFixture fixture) { this.fixture = fixture; }
    /// <summary>
    /// Resolved from the running app's services on each access, so every test sees the same server
    /// object that answers the program.
    /// </summary>
    StandInServer Server => fixture.Server;

    const string Mark = "mark";    // an unknown console word: it prints the command list, which splits the output into steps
    /// <summary>
    /// Splits on the text the printed command list contains. With k Marks in a run the result has
    /// k+1 entries, and steps[0] is everything before the first Mark, as long as that text appears
    /// only where a Mark printed it.
    /// </summary>
    static string[] Steps(string screen) => screen.Split("commands: show");

    /// <summary>
    /// "N" formats the GUID as 32 hex digits without hyphens, and the first 6 are appended. For
    /// example "new" becomes something like "new3fa9c1", which keeps names and addresses apart
    /// across tests on the shared server.
    /// </summary>
    static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..6];

    /// <summary>A new guest signs in; once the server has its key, the later lines run.</summary>
    string AsGuest(Client client, Action<Account> prepare, params string[] lines)
    {
        // Client.Run calls the lambda every 200 ms, up to 300 times, until it returns a non-null
        // array. So the later lines wait for the server rather than for a fixed delay.
        return client.Run(new[] { "click AccountScript.PlayAsGuest", "wait 5" }, () =>
        {
            Account a = null;
            // Reading the prefs file or looking up the account can fail while the program is still
            // signing in. Any exception is treated as "not ready yet".
            try { a = Server.Accounts.ByGuestName(client.Pref("loginGuest")); } catch (Exception) { }
            // An account with an empty PubKey exists but has no key yet. Returning null keeps Run
            // polling.
            if (a == null || a.PubKey == "") return null;
            // Runs once, on the polling thread, before the lines are handed back. Because the
            // array is non-null, polling stops after this call.
            prepare(a);
            return lines;
        });
    }

    [Fact]
    public void GuestUpgradesThenChangesItsEmail()
    {
        // The script upgrades the guest to a named account, logs in again by e-mail code, then
        // changes the address.
        var client = new Client();
        string user = Unique("Robin"), email = user + "@mail.example", email2 = Unique("new") + "@mail.example";
        // After this call the address has an account. Its name then serves as a username that is
        // already in use.
        Server.Accounts.NewLoginCode("taken" + email);
        string taken = Server.Accounts.ByEmail("taken" + email).Name;
        // Three Marks in total (one here, two in the later lines) give four steps. The later lines
        // wait until the server holds a non-empty login code for the address, then type it into
        // the verify field.
        string screen = client.Run(new[] { "click AccountScript.PlayAsGuest", "wait 5", "click LobbyScript.RefreshSettings", "show",
            "type LobbyScript.guestUsernameInput guestFan", "key Tab", "show EventSystem.m_Selected.name", "type LobbyScript.guestEmailInput " + email, "click LobbyScript.RegisterButton", "show",
            "type LobbyScript.guestUsernameInput " + taken, "click LobbyScript.RegisterButton", "wait 1.5", "show",
            "type LobbyScript.guestUsernameInput " + user, "click LobbyScript.RegisterButton", "wait 3", Mark,
            "show", "click AccountScript.ShowEmailForm", "type AccountScript.emailField " + email, "click AccountScript.ClickLogin" },
            () => Server.Accounts.ByEmail(email)?.LoginCode is string code && code != "" ? new[] { "type AccountScript.verifyField " + code,
                "click AccountScript.ClickVerify", "wait 5", Mark, "click LobbyScript.RefreshSettings", "click LobbyScript.SettingsUpdateEmail", "wait 1.5", "show",
                "type LobbyScript.newEmailInput ", "click LobbyScript.SettingsUpdateEmail", "show",
                "type LobbyScript.newEmailInput " + email2, "click LobbyScript.SettingsUpdateEmail", "wait 3", Mark, "show" } : null);
        // steps[0] covers registration attempts, steps[1] the logout after registering, steps[2]
        // the e-mail login and the settings checks, steps[3] the logout after the address change.
        string[] steps = Steps(screen);
        // The guest's key shown before registering, compared later with the key shown after the
        // e-mail login.
        string key = Line(steps[0], "Canvas/Lobby/accountPublicKeyText");
        Assert.Contains("\nguestEmailInput\n", steps[0]);    // Tab moved to the next field
        Assert.Contains("Canvas/Lobby/guestInfo: Please enter a valid username!\n", steps[0]);
        Assert.Contains("Canvas/Lobby/guestInfo: FAILED! Username already taken\n", steps[0]);
        Assert.Contains("Canvas/Splash/Account/loginForm/emailField: " + email + "\n", steps[1]);    // logged out, the e-mail kept
        Assert.DoesNotContain("Canvas/Lobby", steps[1]);
        // Found under the second address, which proves the change reached the server.
        Account a = Server.Accounts.ByEmail(email2);
        Assert.Equal(user, a.Name);
        Assert.False(a.Guest);
        Assert.Equal(key, client.Pref("PublicKey" + a.Id));    // stored at registration under the guest's id, not id 0
        Assert.Null(client.Pref("PublicKey0"));

        Assert.Equal(user, Line(steps[2], "Canvas/Lobby/accountNameText"));
        Assert.Equal(key, Line(steps[2], "Canvas/Lobby/accountPublicKeyText"));
        Assert.DoesNotContain("read-only", steps[2]);    // the key pair was found on this device
        Assert.Contains("Canvas/Lobby/emailInfo: SUCCESS!\n", steps[2]);    // same address: only the newsletter choice
        // The same-address update stored the newsletter choice under the account id.
        Assert.True(Server.Newsletter[a.Id]);
        // The empty address typed into newEmailInput is rejected before anything reaches the
        // server.
        Assert.Contains("Canvas/Lobby/emailInfo: Enter a valid email!\n", steps[2]);
        Assert.Contains("Canvas/Splash/Account/loginForm/emailField: " + email2 + "\n", steps[3]);
        Assert.DoesNotContain("Canvas/Lobby", steps[3]);
        // The program also keeps the new address in its prefs after logging out.
        Assert.Equal(email2, client.Pref("email"));
    }

    [Fact]
    public void DeletedAccountIsForgotten()
    {
        // The same Client signs in as a guest again after the deletion, reusing whatever login the
        // prefs still hold.
        string screen = new Client().Run("click AccountScript.PlayAsGuest", "wait 5", "show", "click LobbyScript.ShowDeleteAccount",
            "click GameControllerScript.DeleteAccount", "wait 2", "click AccountScript.PlayAsGuest", "wait 2", "show");
        // The name is taken from the lobby shown before the deletion. The server must no longer
        // find that guest.
        Assert.Null(Server.Accounts.ByGuestName(Line(screen, "Canvas/Lobby/accountNameText")));
        Assert.Equal("Login failed...", Line(screen, "Canvas/Splash/splashText"));
    }

    /// <summary>A device that knows the guest's login but not its private key.</summary>
    static Client OtherDevice(Account a)
    {
        var client = new Client();
        // Only loginGuest is written, so the program can sign in as that guest but finds no
        // PrivateKey entry.
        File.WriteAllText(Path.Combine(client.DataDir, "playerprefs.json"), "{\"loginGuest\":\"" + a.Name + "\"}");
        return client;
    }

    [Fact]
    public void KeyIsImportedOrGeneratedOnADeviceWithoutIt()
    {
        // The component runs in the test's own process, which lets the test derive expected keys
        // the same way the program does.
        GenerateKeyScript keys = new UnityEngine.GameObject("keys").AddComponent<GenerateKeyScript>();
        // GenerateKeyPairNow returns the private and public key separated by one space.
        string[] pair = keys.GenerateKeyPairNow().Split(' ');    // made on the first device
        string priv = pair[0], pub = pair[1];
        // "f0" plus 60 zeros plus "01" gives 64 hex characters, the same length as a stored
        // private key.
        string high = "f0" + new string('0', 60) + "01";    // a key whose first byte is 0x80 or more
        // The server account is given the first device's public key in both forms: PubKey decoded,
        // EncPubKey as text.
        Account a = Server.Accounts.NewGuest();
        a.PubKey = RCrypto.Decode(pub);
        a.EncPubKey = pub;
        string[] toKeyScreen = { "click AccountScript.PlayAsGuest", "wait 5", "show", "click UnlockScript.UnlockLibrary", "click UnlockScreenScript.IHaveAKey" };

        var first = OtherDevice(a);
        // Three Marks give four steps: the invalid "xyz" with the sign-in, the too-short "00", the
        // high key and the real key, then a fresh pair generated and the lobby.
        string[] steps = Steps(first.Run(toKeyScreen.Concat(new[] { "type GenerateKeyScript.privateInputField xyz", "click GenerateKeyScript.PrivateChanged", Mark,
            "type GenerateKeyScript.privateInputField 00", "click GenerateKeyScript.PrivateChanged", "show", Mark,
            "type GenerateKeyScript.privateInputField " + high, "click GenerateKeyScript.PrivateChanged", "show",
            "type GenerateKeyScript.privateInputField " + priv, "click GenerateKeyScript.PrivateChanged", "show", Mark,
            "click GenerateKeyScript.RestartEnthropy", "wait 1", "click GenerateKeyScript.StopEnthropy", "click GenerateKeyScript.GoToLobby", "wait 2", "show" }).ToArray()));
        Assert.Contains("GameController/noPrivKeyNotif: WARNING: No private key found!\n", steps[0]);
        Assert.Contains("Canvas/GenerateKey/privKeyMessageText: NOT A VALID PRIVATE KEY!\n", steps[1]);
        // No public key is shown for an invalid private key.
        Assert.DoesNotContain("publicInputField", steps[1]);
        // The expected public key is computed in-process from the same 64-character input.
        Assert.Contains("Canvas/GenerateKey/publicInputField: " + keys.GenerateEnthropy(high) + "\n", steps[2]);    // a valid key, not a negative number
        Assert.Contains("Canvas/GenerateKey/publicInputField: " + pub + "\n", steps[2]);    // the public key derived from the typed private key
        Assert.Contains("Clipboard: Reapers Key Pair", steps[2]);
        // steps[3] follows RestartEnthropy/StopEnthropy and GoToLobby, so a new pair replaced the
        // imported one.
        string generated = Line(steps[3], "Canvas/Lobby/accountPublicKeyText");    // a key pair generated without a password
        Assert.NotEqual(pub, generated);
        // The server now holds the generated key, in both the text and the decoded form.
        Assert.Equal(generated, a.EncPubKey);
        Assert.Equal(RCrypto.Decode(generated), a.PubKey);
        // Without a password the private key is stored as its 64 plain hex characters.
        Assert.Equal(64, first.Pref("PrivateKey" + generated).Length);
        Assert.DoesNotContain("read-only", steps[3]);
        Assert.DoesNotContain("noPrivKeyNotif", steps[3]);

        // A second fresh device for the same guest, this time setting a password before copying
        // and going to the lobby.
        var second = OtherDevice(a);
        string screen = second.Run(toKeyScreen.Concat(new[] { "click GenerateKeyScript.RestartEnthropy", "wait 1", "click GenerateKeyScript.StopEnthropy",
            "type GenerateKeyScript.passwordInputField pw", "click GenerateKeyScript.CopyToClipboard", "click GenerateKeyScript.GoToLobby", "wait 2", "show" }).ToArray());
        string withPassword = Line(screen, "Canvas/Lobby/accountPublicKeyText");
        Assert.Equal(withPassword, a.EncPubKey);
        Assert.NotEqual(generated, withPassword);
        Assert.StartsWith("<ReapPrivEncr>", second.Pref("PrivateKey" + withPassword));
        // The screen prints clipboard newlines escaped, so the assertions look for a backslash
        // followed by n.
        Assert.Contains("Library password: pw\\n", screen);
        Assert.Contains("---Reapers Public Key---\\n" + withPassword + "\\n", screen);
    }

    [Fact]
    public void PasswordLocksAndUnlocksTheKeyPair()
    {
        var client = new Client();
        // 129 characters, the length the program must reject as too long.
        string tooLong = new string('x', 129);
        // Ten Marks give eleven steps. Text fields keep their contents between steps unless
        // retyped, and later steps rely on that.
        string[] steps = Steps(client.Run("click AccountScript.PlayAsGuest", "wait 5", "click LobbyScript.RefreshSettings", "click LobbyScript.ShowPrivateKey",
            "click LobbyScript.SettingsCopyClipboard", "show", Mark,
            "type LobbyScript.newLibraryPassword a", "type LobbyScript.confirmLibraryPassword b", "click LobbyScript.ChangeLibraryPassword", "show", Mark,
            "type LobbyScript.newLibraryPassword ", "type LobbyScript.confirmLibraryPassword ", "click LobbyScript.ChangeLibraryPassword", "show", Mark,
            "type LobbyScript.newLibraryPassword " + tooLong, "type LobbyScript.confirmLibraryPassword " + tooLong, "click LobbyScript.ChangeLibraryPassword", "show", Mark,
            "type LobbyScript.newLibraryPassword pw1", "type LobbyScript.confirmLibraryPassword pw1", "click LobbyScript.ChangeLibraryPassword", "wait 1", "show", Mark,
            "click UnlockScript.LockLibrary", "click LobbyScript.RefreshSettings", "click LobbyScript.ShowPrivateKey",
            "type UnlockScreenScript.passwordField nope", "key Submit", "click LobbyScript.ShowPrivateKey", "wait 1", "show", Mark,
            "type UnlockScreenScript.passwordField pw1", "key Submit", "click LobbyScript.ShowPrivateKey", "wait 1", "show", Mark,
            "type LobbyScript.oldLibraryPassword bad", "type LobbyScript.newLibraryPassword pw2", "type LobbyScript.confirmLibraryPassword pw2",
            "click LobbyScript.ChangeLibraryPassword", "show", Mark,
            "type LobbyScript.oldLibraryPassword pw1", "click LobbyScript.ChangeLibraryPassword", "show", Mark,
            "type LobbyScript.oldLibraryPassword ", "type LobbyScript.newLibraryPassword pw3", "type LobbyScript.confirmLibraryPassword pw3",
            "click LobbyScript.ChangeLibraryPassword", "show", Mark,
            "type LobbyScript.oldLibraryPassword pw2", "type LobbyScript.newLibraryPassword ", "type LobbyScript.confirmLibraryPassword ",
            "click LobbyScript.ChangeLibraryPassword", "wait 1", "show"));
        string key = Line(steps[0], "Canvas/Lobby/publicKeyField");
        string priv = Line(steps[0], "Canvas/Lobby/privateKeyField");
        Assert.Equal(64, priv.Length);
        Assert.Contains("Clipboard: Reapers Key Pair\\n", steps[0]);
        // The clipboard text for a key pair without a password, with the private and public key
        // blocks in this order.
        Assert.Contains("No Library Password!\\n\\n\\n---Reapers Private Key---\\n" + priv + "\\n---End Private Key---\\n\\n---Reapers Public Key---\\n" + key, steps[0]);
        Assert.Equal("New passwords don't match!", Line(steps[1], "Canvas/Lobby/libraryPasswordInfo"));
        // Both new fields are empty, which equals the current (absent) password.
        Assert.Equal("New password must be different!", Line(steps[2], "Canvas/Lobby/libraryPasswordInfo"));
        Assert.Equal("Password is too long!", Line(steps[3], "Canvas/Lobby/libraryPasswordInfo"));
        Assert.Equal("SUCCESS!", Line(steps[4], "Canvas/Lobby/libraryPasswordInfo"));
        Assert.DoesNotContain("does not have a password", steps[4]);
        // The wrong password "nope" left the library locked, so the private key field is not
        // printed.
        Assert.DoesNotContain("privateKeyField", steps[5]);    // locked, and the wrong password left it locked
        Assert.Equal(priv, Line(steps[6], "Canvas/Lobby/privateKeyField"));
        Assert.Equal("FAILED!", Line(steps[7], "Canvas/Lobby/libraryPasswordInfo"));
        // Only the old field was retyped, so the new and confirm fields still hold pw2 from the
        // previous step and pw1 changes to pw2.
        Assert.Equal("SUCCESS!", Line(steps[8], "Canvas/Lobby/libraryPasswordInfo"));
        Assert.Equal("FAILED!", Line(steps[9], "Canvas/Lobby/libraryPasswordInfo"));    // no old password given
        // Empty new fields with the right old password remove the password.
        Assert.Equal("SUCCESS!", Line(steps[10], "Canvas/Lobby/libraryPasswordInfo"));
        Assert.Contains("does not have a password", steps[10]);
        // Removing the password writes the private key back as plain hex under the public key.
        Assert.Equal(priv, client.Pref("PrivateKey" + key));    // stored plain again
    }

    [Fact]
    public void LobbyShowsNewsEventBalancesAndCardHelp()
    {
        var client = new Client();
        // The event file sits in the shared server's data folder. It is deleted in finally so
        // later tests see no running event.
        string eventFile = Path.Combine(Server.DataDir, "event.txt");
        File.WriteAllText(eventFile, "Spring:1500");
        string screen;
        try
        {
            // Before the lobby lines run, the preparation funds the guest's key: 1234567 units of
            // gold, 150 XP and card 1003 mined as block rewards.
            screen = AsGuest(client, a => { Server.Deposit(a.PubKey, 1234567); Server.Mine(a.PubKey, RTYPE.R_XP, 150); Server.Mine(a.PubKey, RTYPE.R_CARD, 1003); },
                "wait 4", "show", "click LobbyScript.HideNewsNotif", "click LobbyScript.RewardClaim", "click TutorialScript.ClosePopup", "click GameControllerScript.ShowEvent",
                "click LobbyScript.OnClickCollection", "wait 1.5", "click CardUIScript[1003].OnClick", "wait 1", "click CardUIScript[1003].OnClick", "wait 1",
                "click HelpScript[Can].Toggle", "wait 1", "show");
        }
        finally { File.Delete(eventFile); }
        Assert.Contains("Canvas/Lobby/newsScrollView/newsItemPrefab(Clone)/msg: Welcome to the stand-in server.\n", screen);
        Assert.Equal("1,500", Line(screen, "Canvas/Lobby/eventNotif/Event/scoreText"));    // eased in over some seconds
        // 1234567 is shown split into thousands-grouped units and a three-digit fraction: "1,234"
        // and ".567".
        Assert.Equal("1,234", Line(screen, "Canvas/Lobby/Bank/goldText"));
        Assert.Equal(".567", Line(screen, "Canvas/Lobby/Bank/goldFractionText"));
        Assert.Equal("150", Line(screen, "Canvas/Lobby/Bank/xpText"));
        Assert.Equal("1", Line(screen, "Canvas/Lobby/Bank/cardsText"));
        // Accepts 10:00 or any 09:mm, so a few seconds of countdown after the block do not fail
        // the test.
        Assert.Matches(@"^(10:00|09:\d\d)$", Line(screen, "Canvas/Lobby/BlockchainInfo/nextBlockInfo"));    // reset by the mined block
        Assert.Equal("No", Line(screen, "Canvas/Lobby/BlockchainInfo/blockQualifiedInfo"));
        Assert.Contains("/msg: Won Block Reward: Card!\n", screen);
        Assert.Equal("1", client.Pref("tutorial" + (int)TUTORIAL.REWARDXP));    // the XP reward's pop-up, closed
        Assert.Contains("Canvas/Collection/Action/card/helpView/content/keywordPrefab(Clone): Can only be blocked by cards with Flying\n", screen);

        // The checkpoint file is named after the account's public key.
        string key = Line(screen, "Canvas/Lobby/accountPublicKeyText");
        using FileStream file = File.OpenRead(Path.Combine(client.DataDir, "checkpoint" + key + ".dat"));
        // The file holds an RCheckPoint written with BinaryFormatter. Its lastNewsID records the
        // news the player has seen.
        Assert.Equal(2u, ((RCheckPoint)new BinaryFormatter().Deserialize(file)).lastNewsID);    // the news seen, saved at quit
    }

    [Fact]
    public void BugReportVolumesAndOnboarding()
    {
        var client = new Client();
        // The first SendBugReport has an empty report. The two activeSelf shows print False, then
        // True, between the OpenURL lines.
        string screen = client.Run("click AccountScript.PlayAsGuest", "wait 5", "click LobbyScript.SendBugReport", "show",
            "type LobbyScript.reportInput The deck list does not scroll", "type LobbyScript.includeGameToggle 1", "click LobbyScript.SendBugReport", "wait 1.5", "show",
            "click LobbyScript.RefreshSettings", "type LobbyScript.musicVolumeSlider 0.25", "type LobbyScript.sfxVolumeSlider 0.75",
            "click LobbyScript.CloseWelcomeScreen", "click LobbyScript.OnDiscord",
            "show LobbyScript.rulesPopup.activeSelf", "click LobbyScript.OpenRulesPopup", "show LobbyScript.rulesPopup.activeSelf", "click LobbyScript.OpenRules",
            "click LobbyScript.OpenWebPage https://cardgame.example/help", "click CollectionScript.CloseTutorialScreen");
        Assert.Contains("Canvas/Lobby/reportInfo: Invalid report\n", screen);
        Assert.DoesNotContain("eventNotif", screen);    // no event running
        Assert.Equal("Thank you!", Line(screen, "Canvas/Lobby/reportInfo"));    // with "include game" and no game played yet
        Dictionary<string, string> report = Server.BugReports.Last();
        Assert.Equal("The deck list does not scroll", report["bug"]);
        Assert.Equal(Line(screen, "Canvas/Lobby/accountPublicKeyText"), report["key"]);
        Assert.Contains("OpenURL: https://discord.gg/invite-code\nFalse\nTrue\nOpenURL: https://cardgame.example/rules.php\nOpenURL: https://cardgame.example/help\n", screen);
        // The volumes are stored as given, and each closed welcome screen, the opened invite and
        // the closed collection tutorial leave a "1" flag.
        Assert.Equal(("0.25", "0.75", "1", "1", "1"), (client.Pref("MusicVolume"), client.Pref("SFXVolume"), client.Pref("welcome"), client.Pref("discord"), client.Pref("collection")));

        // Same Client, so same data folder and prefs. SetMusicVolume stores the slider's value,
        // and ResetTutorial clears the onboarding flags.
        client.Run("wait 5", "click LobbyScript.SetMusicVolume", "click LobbyScript.ResetTutorial");    // the slider was set from the stored volume at start
        // Music stays at 0.25 because the slider was loaded from the stored value, and the three
        // flags are gone.
        Assert.Equal(("0.25", null, null, null), (client.Pref("MusicVolume"), client.Pref("welcome"), client.Pref("discord"), client.Pref("collection")));
    }

    [Fact]
    public void SetPlateLaysOutTheSetAndCapturesIt()
    {
        // No sign-in is needed. Init lays out the cards and asks for a screenshot.
        string screen = new Client().Run("click SetPlateScript.Init", "show");
        Assert.Matches("CaptureScreenshot: .*/ScreenShot.png\n", screen);
        // Counts every card row whose id begins with 100 and expects nine of them.
        Assert.Equal(9, screen.Split('\n').Count(l => l.StartsWith("Canvas/SetPlate/cardUIPrefab(Clone)/cardID: 100")));
        Assert.Contains("Canvas/SetPlate/cardUIPrefab(Clone)/cardName: Thick Fog\n", screen);
    }

    [Fact]
    public void NewerVersionStopsTheStartAndOffersTheDownload()
    {
        // A full copy of the default server data, so version.txt can be changed without touching
        // the shared server.
        string data = Directory.CreateTempSubdirectory("standin").FullName;
        foreach (string f in Directory.GetFiles(StandInServer.DefaultDataDir, "*", SearchOption.AllDirectories))
        {
            // Keeps each file's path relative to the data root, so subfolders are recreated in the
            // copy.
            string copy = Path.Combine(data, Path.GetRelativePath(StandInServer.DefaultDataDir, f));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(f, copy);
        }
        // One above the program's own VERSIONID, so the server reports a newer version.
        File.WriteAllText(Path.Combine(data, "version.txt"), (Program.VERSIONID + 1).ToString());
        int port = ServerFixture.FreePort();
        var app = StandInServer.Start(data, port);
        try
        {
            // This Client points at the second server instead of the shared one.
            string screen = new Client { Address = "127.0.0.1:" + port }.Run("show", "click GameControllerScript.UpdateAppButton");
            Assert.Equal("Please, download the latest version " + (Program.VERSIONID + 1), Line(screen, "Canvas/Splash/splashText"));
            Assert.Contains("OpenURL: https://cardgame.example/download.php\n", screen);
        }
        finally { app.StopAsync().Wait(); }
    }
}

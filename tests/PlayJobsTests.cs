using System.Net.WebSockets;
using System.Text;
using Xunit;
using static ScreenText;

/// <summary>Friends, formats, matches, the game, chat and concede, results and replays, through the program and the stand-in game server.</summary>
[Collection("server")]
public class PlayJobsTests
{
    readonly ServerFixture fixture;
    StandInServer Server => fixture.Server;
    public PlayJobsTests(ServerFixture fixture) { this.fixture = fixture; }

    /// <summary>
    /// The values that follow the colon in TAKEACTION messages, compared exactly as the server
    /// received them.
    /// </summary>
    const string PlayHash = "c12ce5e91f59c37cb47729d5ac3362443505f513066f72b02497c845e5d9ad5d", FlaskHash = "8b707b6a1a05c9843b6bcd9377c6491ac0922fecf4820bcda0658587029d4fa6";
    /// <summary>
    /// Row prefixes for cards in the player's hand and in the player's offense zone.
    /// </summary>
    const string Hand = "Canvas/Game/Player/handPos/cardPrefab(Clone)/", Field = "Canvas/Game/Player/battlefieldOffensePos/cardPrefab(Clone)/";

    /// <summary>A new guest on the play screen with a copy of the shared deck selected.</summary>
    static readonly string[] ToPlay = { "click AccountScript.PlayAsGuest", "wait 5", "click LobbyScript.playButton", "wait 1.5",
        "click PlayGameScript.selectDeck", "wait 2", "click DeckScript[Season].OnClick", "click DeckSelectScript.confirmButton", "wait 2" };

    /// <summary>
    /// Dropdown indexes used here: 1 standard, 2 friendly, 3 bot, 4 replay, 5 watch, as the match
    /// formats and the start-button checks below show.
    /// </summary>
    static string[] Start(int format) => ToPlay.Concat(new[] { "type FormatOptionScript.formatDropdown " + format, "click PlayGameScript.startGame" }).ToArray();

    /// <summary>The lines to type once the player has joined match number n (counting all the server made) that many times, else null.</summary>
    Func<string[]> Once(int n, params string[] lines) => Joined(n, 1, lines);
    /// <summary>
    /// Ready only when Matches has an entry at index n that has been joined at least joins times.
    /// For example, Joined(n, 2, …) waits for a rejoin after a quit.
    /// </summary>
    Func<string[]> Joined(int n, int joins, string[] lines) => () =>
        Server.Matches.Count > n && Server.Matches[n].Joins >= joins ? new[] { "wait 5" }.Concat(lines).ToArray() : null;

    /// <summary>A new account whose notification socket is open (online) while the returned socket lives.</summary>
    async Task<(Account, ClientWebSocket)> OnlineFriend()
    {
        Account a = Server.Accounts.NewGuest();
        var ws = new ClientWebSocket();
        // The socket stays connected until the caller disposes it. Disposing it takes the account
        // offline.
        await ws.ConnectAsync(new Uri("ws://" + ServerFixture.Address + "/notifs/"), default);
        // The PLAYERID line carries the account id and its Verify value, which the server uses to
        // mark that account online.
        await ws.SendAsync(Encoding.UTF8.GetBytes("PLAYERID " + a.Id + " " + a.Verify + " - 0 3"), WebSocketMessageType.Text, true, default);
        return (a, ws);
    }

    static string[] AddFriend(string name) => new[] { "click PlayGameScript.AddFriend", "type PlayGameScript.friendNameField " + name, "wait 1.5" };    // typed, then Enter

    [Fact]
    public async Task FriendsAreAddedRefusedRemovedAndAnOnlineOneIsPickedForAFriendlyGame()
    {
        // Creating and deleting a guest first leaves a gap just before the friend's id.
        Server.Accounts.Delete(Server.Accounts.NewGuest());    // an account deleted before the friends are created
        var (friend, online) = await OnlineFriend();
        Account away = Server.Accounts.NewGuest();
        int n = Server.Matches.Count;
        // Adds an unknown name, an offline account and the online friend. It then reads both
        // online flags, removes the offline one and checks the start button before and after
        // picking the friend. Finally it starts the friendly game, shows the wait room and
        // cancels.
        string screen = new Client().Run(ToPlay.Concat(AddFriend("Nobody")).Concat(new[] { "show" }).Concat(AddFriend(away.Name)).Concat(AddFriend(friend.Name))
            .Concat(new[] { "click PlayGameScript.RefreshFriends", "wait 2", "show PlayerTagScript[" + friend.Name + "].playerOnline", "show PlayerTagScript[" + away.Name + "].playerOnline",
                "click PlayerTagScript[" + away.Name + "].OnRemove", "type FormatOptionScript.formatDropdown 2", "wait 1", "show PlayGameScript.startGame.interactable",
                "click PlayerTagScript[" + friend.Name + "].OnClick", "wait 1", "show PlayGameScript.startGame.interactable", "show", "click PlayGameScript.startGame", "wait 1.5", "show", "click WaitRoomScript.cancelGame", "wait 1.5" }).ToArray());
        online.Dispose();
        string[] lines = screen.Split('\n');
        // The id just below the friend's belongs to the deleted account, so the adds worked
        // despite the gap.
        Assert.Null(Server.Accounts.ById(friend.Id - 1));    // both friends were added though an id before theirs is gone
        Assert.DoesNotContain("Nobody", screen);    // ADDFRIEND of an unknown name: FAILED, no row
        Assert.Equal(new[] { "True", "False", "False", "True" }, lines.Where(l => l == "True" || l == "False"));    // online flags; Start needs a picked friend
        // Taken from the last play-screen header, so only rows shown after the removal are
        // checked.
        string rows = screen.Substring(screen.LastIndexOf("Canvas/Play/accountNameText"));
        Assert.Contains("Canvas/Play/playerScrollView/playerTagPrefab(Clone)/playerNameText: " + friend.Name, rows);
        Assert.DoesNotContain(away.Name, rows);
        Assert.Equal(friend.Name, Line(screen, "Canvas/WaitRoom/oppName"));
        // The match the run created is friendly and paired with the picked friend.
        Assert.True(Server.Matches[n].Format == GAMEFORMAT.FRIENDLY && Server.Matches[n].OppId == friend.Id);
    }

    [Fact]
    public void FormatAndOptionsAreStoredAndTheStartButtonFollowsTheFormat()
    {
        // Prints the start button's interactable flag as a bare True or False line.
        const string Start = "show PlayGameScript.startGame.interactable";
        var c = new Client();
        // Start is clicked while format 5 disables it, so the program prints the not-interactable
        // message instead of starting.
        string screen = c.Run("click AccountScript.PlayAsGuest", "wait 5", "click LobbyScript.playButton", "wait 1", "type FormatOptionScript.formatDropdown 3", "wait 1", Start,
            "click PlayGameScript.selectDeck", "wait 1.5", "click DeckScript[Season].OnClick", "click DeckSelectScript.confirmButton", "wait 1", Start,
            "type FormatOptionScript.formatDropdown 2", "wait 1", Start, "type FormatOptionScript.formatDropdown 4", "wait 1", Start,
            "type FormatOptionScript.formatDropdown 5", "wait 1", Start, "click PlayGameScript.startGame", "type PlayGameScript.mirrorDeckToggle 1", "click PlayGameScript.OnHoverColor 2", "show");
        Assert.Equal(new[] { "False", "True", "False", "False", "False" }, screen.Split('\n').Where(l => l == "True" || l == "False"));    // bot without and with a deck, friendly without a friend, replay without a file, watch
        Assert.Contains("PlayGameScript.startGame is not interactable", screen);
        Assert.Equal("Blue [<sprite=2>]\\n\\nThe machines overflowing with electricity, evolving to be autonomous.", Line(screen, "Canvas/Play/colorTextZone"));
        Assert.Equal("5", c.Pref("PlayFormat"));
        Assert.Equal("1", c.Pref("MirrorDeck"));
        // A second run in the same data folder reads the stored format 5 and the mirror option
        // back into the controls.
        Assert.Contains("\n5\nTrue\n", c.Run("click LobbyScript.playButton", "wait 1", "show FormatOptionScript.formatDropdown.value", "show PlayGameScript.mirrorDeckToggle.isOn"));    // both come back
    }

    [Fact]
    public void StartingAGameOpensTheWaitRoomAndCancelReturnsToThePlayScreen()
    {
        int n = Server.Matches.Count;
        // A long delay so no opponent is matched. It is set back to 3 in finally, even if the run
        // throws.
        Server.MatchDelay = 60;    // no opponent comes while the rooms are looked at
        string screen;
        try
        {
            // Cancels a bot game, shows the play screen, then starts a standard game. The
            // 11-second wait lets the waiting text change before the second cancel.
            screen = new Client().Run(Start(3).Concat(new[] { "wait 1", "show", "click WaitRoomScript.cancelGame", "wait 1", "show",
                "type FormatOptionScript.formatDropdown 1", "click PlayGameScript.startGame", "wait 1", "show", "wait 11", "show", "click WaitRoomScript.cancelGame", "wait 1.5" }).ToArray());
        }
        finally { Server.MatchDelay = 3; }
        Assert.Contains("Canvas/WaitRoom/oppName: Sparky", screen);
        Assert.Contains("Canvas/WaitRoom/waitingText: Waiting for the game to start...", screen);
        // From the first wait-room timer, the search jumps to the first play-screen line after it,
        // which is the screen shown after the first cancel.
        string cancelled = screen.Substring(screen.IndexOf("Canvas/WaitRoom/timerText"));
        cancelled = cancelled.Substring(cancelled.IndexOf("Canvas/Play/"));
        Assert.StartsWith("Canvas/Play/selectedDeck/deckNameText: Season SamplerClone", cancelled);
        Assert.Contains("Canvas/WaitRoom/waitingText: Waiting for an opponent...", screen);
        // Line returns the last waitingText printed, the one after the long wait.
        Assert.Equal("If waiting time is too long, ask a friend to join!", Line(screen, "Canvas/WaitRoom/waitingText"));
        // Cancelled before any opponent came, so the bot match was never pushed.
        Assert.True(Server.Matches[n].Format == GAMEFORMAT.BOT && Server.Matches[n].Cancelled && !Server.Matches[n].Pushed);
        Assert.True(Server.Matches[n + 1].Format == GAMEFORMAT.STANDARD && Server.Matches[n + 1].Cancelled);
    }

    [Fact]
    public void AScriptedMatchIsPlayedFromTheHandlersToItsResult()
    {
        var c = new Client();
        int n = Server.Matches.Count;
        // Once(n, …) waits until the bot match created by this run has been joined, then plays a
        // fixed sequence of plays, payments, attacks, a choice and the end.
        string screen = c.Run(Start(3), Once(n,
            "show", "click GameScript.ConfirmButton", "click CardScript[Lantern].PlayCard", "wait 2", "show",
            "click GameScript.CancelPayCost", "wait 2", "click CardScript[Lantern].PlayCard", "wait 2",
            "click ReserveScript.ClickRemoveRessource 3", "click ReserveScript.ClickPayRessource 3", "show", "click GameScript.ConfirmPayCost", "wait 2",
            "click CardScript[Plain].PlayCard", "wait 2", "click CardScript[Lantern].OnCardSingleClick", "wait 2",
            "click CardScript[Small].PlayCard", "wait 2", "click GameScript.ConfirmPayCost", "wait 2", "key Step", "click CardScript[Small].OnCardSingleClick", "wait 2", "show GameScript.passButton.activeSelf",
            "click GameScript.PassButton", "wait 2", "key Step", "show",
            "click CardUIScript[Sudden].OnClick", "click ChoiceScript.submitButton", "wait 2", "show", "click AbilityScript[YES].OnClick", "wait 2",
            "click GameScript.ConfirmButton", "wait 2", "click CardScript[Lantern].OnCardSingleClick", "wait 2", "click CardScript[Lantern].OnCardSingleClick", "wait 2", "show",
            "click GameScript.PassButton", "wait 3", "show",
            "click GameScript.CloseGame", "wait 2", "show", "click CloseWindowScript[Back].Close", "wait 2", "show"));

        // The server keeps the program's messages in arrival order, so the expected list follows
        // the click order.
        Assert.Equal(new[] { "READY", "TAKEACTION 2:" + PlayHash, "CANCEL", "TAKEACTION 2:" + PlayHash, "PAYCOST 2 3", "TAKEACTION 4:" + PlayHash, "CARDHOVER 4 0",
            "TARGET 2", "PAYCOST 1 0", "TAKEACTION 3:" + PlayHash, "PAYCOST 1 0", "TAKEACTION 3:" + FlaskHash, "STACKSTEP", "SELECTCARD 7", "YES", "CONFIRM",
            "PICKATTACKERS 2", "PICKATTACKERS 2", "PASS" }, Server.Matches[n].Received);    // CONFIRM was not expected at first: not sent
        Assert.Contains(Hand + "cardName: Lantern Keeper", screen);
        Assert.Contains("Canvas/Game/Player/reserveText: Reserve (5)", screen);
        // The pay button text shows its escaped newline followed by the cost.
        Assert.Contains("Canvas/Game/payPopUp/payButton/payButtonText: Pay\\n2<sprite=3> ", screen);
        Assert.Contains("Canvas/Game/Player/PlayerReserve/tmpCostPopup/Symbol3: 2<sprite=3>", screen);
        Assert.Contains("Canvas/Game/Stack/abilityPrefab(Clone)/abilities: <sprite=17>: Gain 2<sprite=18>", screen);
        Assert.Contains("\nTrue\n", screen);    // step by step: Pass shows and sends the held STACKSTEP
        Assert.Contains("Canvas/Game/Choice/choiceParent/listCardPrefab(Clone)/cardName: Sudden Mend", screen);
        Assert.Contains("Canvas/Game/Choice/choiceParent/listAbilityPrefab(Clone)/abilities: YES", screen);
        Assert.Equal("Discard (2)", Line(screen, "Canvas/Game/Player/discardText"));
        Assert.Equal("2", Line(screen, "Canvas/Game/Opponent/battlefieldOffensePos/cardPrefab(Clone)/damageCounterText"));
        Assert.Contains("Canvas/Game/chatHistory/chatTextPrefab(Clone)/textLine: gg", screen);
        Assert.Equal("Victory!", Line(screen, "Canvas/Game/endGameVictory/endGameVictoryText"));
        Assert.True(Server.Matches[n].Ended);    // the bot game reached its end without chat
        // Everything after the last game line, which is the play screen and then the lobby.
        string back = screen.Substring(screen.LastIndexOf("Canvas/Game/"));
        Assert.Contains("Canvas/Play/selectedDeck/deckNameText: Season SamplerClone", back);    // the play screen, then the lobby with the reward
        Assert.Equal("Won Game Reward: Card!", Line(back, "Canvas/Lobby/historyScrollView/newsItemPrefab(Clone)/msg"));
        Assert.Equal("1", Line(back, "Canvas/Lobby/Bank/cardsText"));
    }

    [Fact]
    public void AGameLeftMidwayIsRejoinedFromItsWholeBoardAndItsChoiceRewardArrives()
    {
        var c = new Client();
        int n = Server.Matches.Count;
        // The first run plays one card and quits, leaving the standard match open on the server.
        c.Run(Start(1), Once(n, "click CardScript[Lantern].PlayCard", "wait 1"));    // a standard game, left by quitting
        // Same Client, same data folder. The lines wait for the match's second join, which is the
        // rejoin, then show the board the server sent.
        string screen = c.Run(new[] { "wait 1.5" }, Joined(n, 2, new[] { "show", "click GameScript.PassButton", "wait 3", "show",
            "click GameScript.CloseGame", "wait 1", "click CloseWindowScript[Back].Close", "wait 1.5", "show LobbyScript.gameRewardGroup.activeSelf", "show CheckpointScript.checkpoint.myChoices.Count" }));
        // The list covers both runs, so the rejoin added no message of its own before PASS.
        Assert.Equal(new[] { "READY", "TAKEACTION 2:" + PlayHash, "PASS" }, Server.Matches[n].Received);
        Assert.Contains(Field + "cardName: Lantern Keeper", screen);
        Assert.Contains(Field + "power: 2", screen);
        Assert.Contains(Hand + "cardName: Small Flask", screen);
        Assert.Equal("Rival", Line(screen, "Canvas/Game/Opponent/playerNameText"));
        Assert.Equal("Victory!", Line(screen, "Canvas/Game/endGameVictory/endGameVictoryText"));
        Assert.EndsWith("True\n1\n", screen);    // a game reward waits in the lobby: a choice
    }

    [Fact]
    public async Task ChatConcedeAbandonAndTheMenuEndAFriendlyGameInDefeat()
    {
        var (friend, online) = await OnlineFriend();
        int n = Server.Matches.Count;
        // The friendly game is started with the online friend picked. The menu is opened, abandon
        // is set, two chat lines are typed in quick succession and the game is conceded.
        string screen = new Client().Run(ToPlay.Concat(AddFriend(friend.Name)).Concat(new[] { "click PlayGameScript.RefreshFriends", "wait 2",
            "click PlayerTagScript[" + friend.Name + "].OnClick", "type FormatOptionScript.formatDropdown 2", "click PlayGameScript.startGame" }).ToArray(),
            Once(n, "click GameScript.OpenMenu", "show GameScript.menuPopup.activeSelf", "type GameScript.abandonToggle 1", "click GameScript.CloseMenu",
                "type GameScript.chatInput hello", "type GameScript.chatInput again", "wait 1", "show", "click GameScript.OpenMenu", "click GameScript.ConcedeButton", "wait 3", "show"));
        online.Dispose();
        // A bot game from a fresh Client. It is assumed to be the next match the server creates,
        // index n+1.
        string bot = new Client().Run(Start(3), Once(n + 1, "click GameScript.ConcedeButton", "wait 3", "show", "click GameScript.CloseGame", "wait 1.5", "show"));
        Assert.Contains("\nCanvas/Play/selectedDeck/", bot.Substring(bot.LastIndexOf("endGameDefeatText: Defeat...")));    // a bot game conceded: defeat, then the play screen
        // The second chat line was refused as too fast, so only "hello" reached the server.
        Assert.Equal(new[] { "READY", "ABANDON 1", "CHATMSG hello", "CONCEDE" }, Server.Matches[n].Received);
        Assert.Contains("\nTrue\n", screen);
        Assert.Contains("Canvas/Game/chatHistory/chatTextPrefab(Clone)/textLine: ***Too fast***", screen);
        Assert.Equal("Defeat...", Line(screen, "Canvas/Game/endGameDefeat/endGameDefeatText"));
    }

    /// <summary>A server log (ReplayScript's format) of a short game that ends in a draw.</summary>
    const string DrawLog = "#SERVERGAME;0;7001;Ann;7002;Bo\n"
        + "1000000;Out;P1;0;{\"msgId\":\"GAMESTART\",\"args\":\"7001\",\"expected\":[]}\n1000000;Out;P2;0;{\"msgId\":\"GAMESTART\",\"args\":\"7001\",\"expected\":[]}\n"
        + "1000000;Out;P1;0;{\"msgId\":\"CREATEDECK\",\"args\":\"1\",\"expected\":[]}\n1000000;Out;P1;0;{\"msgId\":\"CREATEOPDECK\",\"args\":\"51\",\"expected\":[]}\n"
        + "2000000;Out;P1;0;{\"msgId\":\"CHANGEZONE\",\"args\":\"1 7001 0 1002 0 7 3 51 7002 0 1002 0 7 3\",\"expected\":[]}\n"
        + "2000000;Out;P1;0;{\"msgId\":\"ARROWCREATE\",\"args\":\"1 1 99\",\"expected\":[]}\n"    // an arrow to a card id not on the board
        + "2000000;In;P1;0;{\"msgId\":\"CONCEDE\",\"args\":\"\",\"expected\":[]}\n3000000;Out;P1;0;{\"msgId\":\"RESULTDRAW\",\"args\":\"\",\"expected\":[]}\n";

    [Fact]
    public async Task APlayedGameIsRecordedListedReplayedSoughtAndDeletedAndAServerLogPlaysAsPlayer1()
    {
        // DrawLog is placed in the history folder before the run, so it appears among the replays
        // next to the game this run records.
        var (friend, online) = await OnlineFriend();
        var c = new Client();
        Directory.CreateDirectory(Path.Combine(c.DataDir, "history"));
        File.WriteAllText(Path.Combine(c.DataDir, "history", "draw.final"), DrawLog);
        int n = Server.Matches.Count;
        // Plays and concedes a friendly game, then opens replay format 4. It replays the recorded
        // game (option 1), then the server log (option 2) forwarded, and finally clears the
        // replays.
        string screen = c.Run(ToPlay.Concat(AddFriend(friend.Name)).Concat(new[] { "click PlayGameScript.RefreshFriends", "wait 2",
            "click PlayerTagScript[" + friend.Name + "].OnClick", "type FormatOptionScript.formatDropdown 2", "click PlayGameScript.startGame" }).ToArray(),
            Once(n, "type GameScript.chatInput say \"hi\" \\o/", "wait 1", "click GameScript.ConcedeButton", "wait 2", "click GameScript.CloseGame", "wait 1",
                "type FormatOptionScript.formatDropdown 4", "wait 1", "type FormatOptionScript.replayDropdown 1", "wait 1", "show",
                "click PlayGameScript.startGame", "wait 1", "click ReplayScript.OnPlay", "type ReplayScript.timeSlider 100", "wait 2", "show", "click ReplayScript.Close", "wait 1",
                "type FormatOptionScript.replayDropdown 2", "wait 1", "show FormatOptionScript.replayText.text", "show PlayGameScript.replayPlayer1Toggle.gameObject.activeSelf",
                "click PlayGameScript.startGame", "click ReplayScript.OnForward", "wait 3", "show", "show GameScript.sceneScale", "click ReplayScript.Close", "wait 1",
                "click FormatOptionScript.ClearReplays", "show FormatOptionScript.replayDropdown.options.Count", "show"));
        online.Dispose();
        // The expected replay title, built from the match id and the player's name.
        string name = Server.Matches[n].Player.Name, game = "Game #" + Server.Matches[n].Id + " by " + name;
        // Clearing the replays left the server log in place.
        Assert.True(File.Exists(Path.Combine(c.DataDir, "history", "draw.final")));
        Assert.StartsWith(game + "\\nPlayed on ", Line(screen, "Canvas/Play/FormatOptions/replayText"));
        // From the recorded game's "Played on" line onward.
        string replayed = screen.Substring(screen.IndexOf("Played on"));
        Assert.Contains(Field + "cardName: Dusk Orb", replayed);
        Assert.Contains(Hand + "cardName: Lantern Keeper", replayed);
        Assert.Contains("Canvas/Game/endGameDefeat/endGameDefeatText: Defeat...", replayed);
        // From the server log's title onward, covering its replay and the clearing.
        string server = replayed.Substring(replayed.IndexOf("Server draw\nPlayed on "));
        Assert.Contains("\nTrue\n", server);    // a server log: the play-as-player-1 toggle shows
        Assert.Contains("Canvas/Game/Player/playerNameText: Ann", server);
        Assert.Contains("Canvas/Game/Opponent/playerNameText: Bo", server);
        Assert.Contains("Canvas/Game/endGameDraw/endGameDrawText: Draw", server);
        Assert.Contains("Canvas/Game/Replay/multiplierText: 2x", server);
        // "\n2.25\n" is 6 characters long, so adding 6 starts just after the printed scene scale.
        string cleared = server.Substring(server.IndexOf("\n2.25\n") + 6);    // the second replay is scaled once, not twice
        // A newline is prepended so the count line matches even when it starts the text.
        Assert.Contains("\n2\nCanvas/", "\n" + cleared);    // after clearing: "Select a game..." and the server log
        Assert.Equal(name, Line(screen, "Canvas/Play/accountNameText"));
    }
}

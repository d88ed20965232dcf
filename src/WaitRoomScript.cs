/*
 * Shows the waiting room while a match is arranged and launches the game once the server describes
 * it. Init resets the panel and Update runs the elapsed-time display. WaitingRoomCallback parses
 * the server's colon-separated reply into the game controller's state and then starts
 * WaitForAnimation. That coroutine hides the cancel button, which makes later OnCancelEvent calls
 * do nothing, and after three seconds calls LaunchGame to connect and switch every screen to the
 * game view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class WaitRoomScript : MonoBehaviour
{
    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc;
    public GameObject matchHeader;
    public GameObject lightningObject; 
    public GameObject vsObject;
    public Image playerAvatar;
    public Image opponentAvatar;
    public Text playerName;
    public Text oppName;
    public Text waitingText;
    public GameObject loadingGroup;
    public Button cancelGame;
    public float timer;
    public float lastTimer;
    public Text timerText;

    public void Start()
    {
        timer = 0.0f;
        lastTimer = -5.0f;
    }

    public void Init()
    {
        // An avatar of 0 means none; otherwise the card's sprite field indexes its set's
        // foreground sprites.
        if (gc.playerAvatar != 0) { 
            CardInfo playerAvatarCard = gc.LoadCardID(gc.playerAvatar);
            playerAvatar.sprite = playerAvatarCard.sourceSet.cardFgSprites[playerAvatarCard.sprite];
            playerAvatar.gameObject.SetActive(true);
        } else {
            Debug.Log("No Player Reaper ID " + gc.playerAvatar);
            playerAvatar.sprite = null;
            playerAvatar.gameObject.SetActive(false);
        }
        if (gc.game.opponentAvatar != 0) { 
            CardInfo opponentAvatarCard = gc.LoadCardID(gc.game.opponentAvatar);
            opponentAvatar.sprite = opponentAvatarCard.sourceSet.cardFgSprites[opponentAvatarCard.sprite];
            opponentAvatar.gameObject.SetActive(true);
        } else {
            opponentAvatar.sprite = null;
            opponentAvatar.gameObject.SetActive(false);
        }
        lightningObject.SetActive(false);
        vsObject.SetActive(false);
        cancelGame.gameObject.SetActive(true);
        timerText.gameObject.SetActive(true);
        loadingGroup.SetActive(true);

        // In the standard format the player's event score is shown only during an ongoing event;
        // the opponent's score is revealed later by WaitForAnimation.
        if (gc.gameFormat == GAMEFORMAT.STANDARD)
        {
            waitingText.text = "Waiting for an opponent...";
            gc.eventWaitPlayerScore.SetActive(gc.ongoingEvent);
            gc.eventWaitOppScore.SetActive(false);
            gc.GetEventScore(false);
        } 
        else 
        {
            waitingText.text = "Waiting for the game to start...";
            gc.eventWaitPlayerScore.SetActive(false);
            gc.eventWaitOppScore.SetActive(false);
        }
        
        cancelGame.interactable = true;
        loadingGroup.SetActive(true);
        timer = 0.0f;
        timerText.text = gc.FormatTime(timer);
        gc.audioControl.ChangeSong(SONG.WAITING, false);
    }

    public void Update()
    {
        timer += Time.deltaTime;
        timerText.text = gc.FormatTime(timer);

        // Only the standard format switches to this hint, once more than ten seconds have passed.
        if (timer > 10.0f && gc.gameFormat == GAMEFORMAT.STANDARD)
        {
            waitingText.text = "If waiting time is too long, ask a friend to join!";
        }

        // Avatars are refreshed every frame so one set by WaitingRoomCallback after Init appears;
        // a zero avatar is not hidden here.
        if (gc.playerAvatar != 0) { 
            CardInfo playerAvatarCard = gc.LoadCardID(gc.playerAvatar);
            playerAvatar.sprite = playerAvatarCard.sourceSet.cardFgSprites[playerAvatarCard.sprite];
            playerAvatar.gameObject.SetActive(true);
        }
        if (gc.game.opponentAvatar != 0) { 
            CardInfo opponentAvatarCard = gc.LoadCardID(gc.game.opponentAvatar);
            opponentAvatar.sprite = opponentAvatarCard.sourceSet.cardFgSprites[opponentAvatarCard.sprite];
            opponentAvatar.gameObject.SetActive(true);
        }
    }

    public void WaitingRoomCallback(string args)
    {
        //GAMEIP:GAMEPORT:GAMEID:PLAYERID:PLAYERAVATAR:PLAYERNAME:OPPID:OPPAVATAR:OPPNAME[:PLAYERSCORE[:OPPSCORE]]
        if (args == "")
        {
            return;
        }

        // Fields are split on every colon, so a name containing one shifts all later fields.
        string[] argSplit = args.Split(':');

        // The first field is either a status word or the game host.
        if (argSplit[0] == "WAIT") 
        {
            Debug.Log ("Waiting for room " + gc.game.gameId + "...");
            return;
        }
        else if (argSplit[0] == "FAILED") 
        {
            Debug.Log ("Game " + gc.game.gameId +  " was canceled...");
            waitingText.text = "Game " + gc.game.gameId +  " was canceled...";
            OnCancelEvent();
            return;
        }

        // All nine required fields must be present before any of them is read by index.
        if (argSplit.Length < 9)
        {
            Debug.Log ("Wrong new game argument X" + args + "X");
            this.OnCancelEvent();
            return;
        }

        // Parse failures only clear this flag, so every malformed field is logged before the reply
        // is rejected as a whole.
        bool okMessage = true;

        string gameIp = "";
        int gamePort = 0;
        uint gameId = 0;
        uint playerId = 0;
        uint playerAvatar = 0;
        string firstPlayerName = "";

        uint oppId = 0;
        string oppName = "";
        uint oppAvatar = 0;

        int playerScore = 0;
        int oppScore = 0;

        if (!uint.TryParse(argSplit[2], out gameId))
        {
            Debug.Log("Malformed GameId? " + argSplit[2]);
            okMessage = false;
        }

        gameIp = argSplit[0];
        string[] gameIps = gameIp.Split('.');

        // Unless DEVPLAY is set, the host must have exactly three dot-separated labels and the
        // second and third must match fixed values.
        if(!(gc.DEVPLAY || gameIps.Length == 3 && gameIps[1] == "gameservers" && gameIps[2] == "example")) {
            Debug.Log("Malformed game server dns? " + gameIp);
            okMessage = false;
        }

        if (!int.TryParse(argSplit[1], out gamePort))
        {
            Debug.Log("Malformed Port? " + argSplit[1]);
            okMessage = false;
        }

        if (!uint.TryParse(argSplit[3], out playerId))
        {
            Debug.Log("Malformed PlayerID? " + argSplit[3]);
            okMessage = false;
        }

        if (!uint.TryParse(argSplit[4], out playerAvatar))
        {
            Debug.Log("Malformed PlayerAvatar? " + argSplit[4]);
            okMessage = false;
        }

        firstPlayerName = argSplit[5];

        if (!uint.TryParse(argSplit[6], out oppId))
        {
            Debug.Log("Malformed OppID? " + argSplit[6]);
            okMessage = false;
        }

        if (!uint.TryParse(argSplit[7], out oppAvatar))
        {
            Debug.Log("Malformed OppAvatar? " + argSplit[7]);
            okMessage = false;
        }

        oppName = argSplit[8];

        // Scores are optional; a missing or unparsable score stays 0.
        if (argSplit.Length > 9)
        {
            int.TryParse(argSplit[9], out playerScore);
        }

        if (argSplit.Length > 10)
        {
            int.TryParse(argSplit[10], out oppScore);
        }

        // The reply must name this player as either participant. If not, the game is torn down and
        // the player logged out even when the other fields were malformed.
        if ((playerId != gc.playerID) && (oppId != gc.playerID))
        {
            Debug.Log("Not our PlayerID? " + playerId + " or " + oppId);
            okMessage = false;
            this.OnCancelEvent();
            gc.game.DestroyGame();
            gc.playerID = 0;
            gc.Logout();
            return;
        }

        if (okMessage == true)
        {
            gc.game.gameId = gameId;
            gc.game.gameIp = gameIp;
            gc.game.gamePort = gamePort;

            //emergency if we don't retrieve the name
            if (oppName == "")
            {
                oppName = "Sparky";
            }

            // The reply names two players in either order, so fields are mapped from our point of
            // view. If our ID is OPPID, the opponent's name comes from PLAYERNAME and PLAYERSCORE
            // becomes oppScore.
            if (playerId == gc.playerID)
            {
                gc.game.opponentID = oppId;
                gc.game.opponentName = oppName;
                gc.oppScore = oppScore;
                gc.eventScore = playerScore;

                // Unknown card IDs become 0, so no avatar is drawn for them.
                if (gc.cardDefinitions.ContainsKey(oppAvatar) == true)
                {
                    gc.game.opponentAvatar = oppAvatar;
                }
                else
                {
                    gc.game.opponentAvatar = 0;
                }
            }
            else
            {
                gc.game.opponentID = playerId;
                gc.game.opponentName = firstPlayerName;
                gc.oppScore = playerScore;
                gc.eventScore = oppScore;
                if (gc.cardDefinitions.ContainsKey(playerAvatar) == true)
                {
                    gc.game.opponentAvatar = playerAvatar;
                }
                else
                {
                    gc.game.opponentAvatar = 0;
                }
            }

            this.oppName.text = gc.game.opponentName;
            gc.game.opponentScript.UpdatePlayerName(gc.game.opponentName);

            gc.audioControl.ChangeSong(SONG.NONE, false);

            //start waitForAnimation here (simple animation)
            StartCoroutine(WaitForAnimation());
        }
        else
        {
            Debug.Log("Starting Game Failed: " + args);
            this.OnCancelEvent();
        }
    }

    /// <summary>
    /// Hiding the cancel button here disables OnCancelEvent for the rest of the launch. The start
    /// sound plays at 0.5 seconds and the game launches 2.5 seconds later.
    /// </summary>
    public IEnumerator WaitForAnimation()
    {
        lightningObject.SetActive(true);
        vsObject.SetActive(true);
        cancelGame.gameObject.SetActive(false);
        timerText.gameObject.SetActive (false);
        loadingGroup.SetActive(false);

        if (gc.gameFormat == GAMEFORMAT.STANDARD)
        {
            gc.eventWaitOppScore.SetActive(gc.ongoingEvent);
        }
        else
        {
            gc.eventWaitOppScore.SetActive(false);
        }

        yield return new WaitForSeconds(0.5f);
        gc.audioControl.AddSfx(SFX.GAMESTART, false, vsObject.transform.position);
        gc.audioControl.FadeOut();

        yield return new WaitForSeconds(2.5f);
        // These are set before LaunchGame opens the connection.
        gc.game.waitingForConnection = true;
        gc.game.startTime = Time.time;
        gc.game.ReplayStart();
        LaunchGame();
    }

    public void OnCancelEvent()
    {
        // The cancel button doubles as the guard, so FAILED or malformed replies after the match
        // animation starts are ignored.
        if (cancelGame.gameObject.activeSelf == true)
        {
            // The server is told first, then any running game is ended and the play screen is
            // shown again.
            gc.SendWebServerMessage("CANCELGAME", null, null);

            if (gc.game.gameObject.activeSelf == true)
            {
                gc.game.EndGame();
            }

            //Show play screen
            var playScreen = gc.playScreen.GetComponent<PlayGameScript>();
            playScreen.Init();
            playScreen.gameObject.SetActive(true);
            this.gameObject.SetActive(false);
        }

    }

    public void LaunchGame()
    {
        // The connection flags are reset so the new connection starts clean.
        gc.game.lostConnection = false;
        gc.game.destroySocket = false;

        // A connection exception is only logged, and the switch to the game view still happens.
        try
        {
            //Attempt to connect
            gc.game.joinIPStr = gc.game.gameIp;
            gc.game.joinPortStr = gc.game.gamePort;
            gc.game.ListenForData();
        }
        catch (System.Exception ex)
        {
            Debug.Log("On client connect exception " + ex);
        }

        Rect rootCanvasRect = transform.parent.GetComponent<RectTransform>().rect;
        // The scale is the root canvas height over 480 and multiplies the current sceneScale; a
        // canvas 960 units tall doubles it.
        float scaleFactor = new Vector2(rootCanvasRect.width, rootCanvasRect.height).y / 480f;
        gc.game.sceneScale = gc.game.sceneScale * scaleFactor;
        gc.game.canvasScaler.scaleFactor = gc.game.sceneScale;
        gc.game.uiCamera.GetComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>().renderPostProcessing = false;
        gc.gameView.SetActive(true);
        gc.gameView.SetActive(true);

        gc.gameScreen.SetActive(true);
        gc.backgroundGameUI.SetActive(true);
        this.gameObject.SetActive(false);

        //Deactivate all other screens
        gc.lobbyScreen.SetActive(false);
        gc.playScreen.SetActive(false);
        gc.deckSelectScreen.SetActive(false);
        gc.collectionScreen.SetActive(false);
        gc.splashScreen.SetActive(false);

    }
}

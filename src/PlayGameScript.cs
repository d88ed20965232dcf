/*
 * Drives the pre-game play screen, where the player picks a game format, a deck, and (for friendly
 * games) an opponent from a friends list, then starts a game. Init restores saved choices once,
 * and Update runs every frame to keep the deck panels and the start button in line with the
 * current format, deck and opponent. Friend-list changes go to the web server through
 * gc.SendWebServerMessage, and the callbacks rebuild or edit the PlayerTagScript entries in
 * playerList. StartGame either opens the waiting room and asks the server for a game, with
 * WaitGameCallback storing the returned game id, or jumps straight into a replay file.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using UnityEngine.Rendering.Universal;
using TMPro;

public class PlayGameScript : MonoBehaviour
{
    /// <summary>
    /// One entry of the friends list as parsed from the REFRESHFRIENDS reply by JsonHelper;
    /// account_online equal to 1 marks the friend as online.
    /// </summary>
    [System.Serializable]
    public class PlayerTagClass
    {
        // This is necessary for the JSON utility to work.
        public uint account_id;
        public string account_name;
        public int account_online;
    }

    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc;

    public Text accountNameText;

    public bool initialized;

    public GameObject friendNamePopUp;
    public InputField friendNameField;
    public Button friendNameButton;

    public GameObject playerScrollView;
    public GameObject playerTagPrefab;
    /// <summary>
    /// Tags currently shown under playerScrollView; RefreshPlayersCallback destroys and rebuilds
    /// them, and RemoveFriend and AddFriendCallback edit them one at a time.
    /// </summary>
    public List<PlayerTagScript> playerList;
    /// <summary>
    /// Friend selected for a friendly game, set through SelectPlayer from PlayerTagScript.OnClick;
    /// Update keeps the start button disabled in FRIENDLY format while it is null.
    /// </summary>
    public PlayerTagScript opponent;

    public GameObject selectDeck;

    public GameObject selectedDeck;
    public DeckScript selectedDeckScript;

    public Button startGame;

    public FormatOptionScript formatOptions;

    public TextMeshProUGUI colorTextZone;
    public List<Texture> iconTextureList;

    public Image deckIcon;

    public Toggle mirrorDeckToggle;

    public Toggle replayPlayer1Toggle;

    public GameObject noConnectionPopup;
    public TextMeshProUGUI gameErrorText;

    /// <summary>
    /// Begins with no opponent and the deck selector shown instead of a selected deck.
    /// </summary>
    public void Start(){
        opponent = null;
        selectedDeck.SetActive(false);
        selectDeck.SetActive(true);
    }

    /// <summary>
    /// The account name is refreshed on every call, but everything after the initialized guard runs
    /// only once; StartGame calls Init again, which then only updates the name.
    /// </summary>
    public void Init(){
        accountNameText.text = gc.playerName;
        if(initialized){
            return;
        }
        initialized = true;
        
        // Clears the cached decks, so Update shows the deck selector until gc.decks is filled
        // again.
        gc.decks.Clear();
        RefreshFriends();
        startGame.interactable = false;
        friendNamePopUp.SetActive(false);

        // Restores the format saved by StartGame and the bot mirror flag saved by SaveBotMirror,
        // falling back to format 0 and mirror off when nothing is stored.
        if(PlayerPrefs.HasKey("PlayFormat")){
            int savedFormat = PlayerPrefs.GetInt("PlayFormat");
            formatOptions.Init(savedFormat);
        }else{
            formatOptions.Init(0);
        }
        if(PlayerPrefs.HasKey("MirrorDeck")){
            int mirrorInt = PlayerPrefs.GetInt("MirrorDeck");
            mirrorDeckToggle.isOn = (mirrorInt == 1);
        }else{
            mirrorDeckToggle.isOn = false;
        }

        replayPlayer1Toggle.isOn = true;

        noConnectionPopup.SetActive(false);

        gameErrorText.text = "";

        // Runs the per-frame logic once right away so panels and the start button match the
        // restored settings before the next frame.
        Update();

    }

    /// <summary>
    /// Runs every frame: first shows the chosen deck's name and its reaper card icon, then enables
    /// panels and the start button by format. The icon is cleared when the reaper id is 0 or the
    /// card has no source set.
    /// </summary>
    public void Update(){
        if(gc.currentDeckId != 0 && gc.decks.ContainsKey(gc.currentDeckId)){
            selectedDeckScript.deckInfo = gc.decks[gc.currentDeckId];
            selectedDeckScript.deckNameText.text = selectedDeckScript.deckInfo.account_deck_name;

            CardInfo reaper = gc.LoadCardID(selectedDeckScript.deckInfo.account_deck_reaper);

            if(selectedDeckScript.deckInfo.account_deck_reaper == 0 || reaper.sourceSet == null){
                deckIcon.sprite = null;
            }else{
                deckIcon.sprite = reaper.sourceSet.cardFgSprites[reaper.sprite];
            }
        }
        // BOT and STANDARD need only a deck id above 0; FRIENDLY also needs an opponent; REPLAY
        // needs a replay dropdown index above 0; WATCH never enables the start button; any other
        // format only switches the deck panels and leaves the button as it was.
        switch((GAMEFORMAT)formatOptions.formatDropdown.value){
            case GAMEFORMAT.BOT:
            case GAMEFORMAT.STANDARD:
                if(gc.currentDeckId > 0 && gc.decks.ContainsKey(gc.currentDeckId)){
                    selectedDeck.SetActive(true);
                    selectDeck.SetActive(false);
                }else{
                    selectedDeck.SetActive(false);
                    selectDeck.SetActive(true);
                }
                if(gc.currentDeckId > 0){
                    startGame.interactable = true;
                }else{
                    startGame.interactable = false;
                }
                break;
            case GAMEFORMAT.FRIENDLY:
                if(gc.currentDeckId > 0 && gc.decks.ContainsKey(gc.currentDeckId)){
                    selectedDeck.SetActive(true);
                    selectDeck.SetActive(false);
                }else{
                    selectedDeck.SetActive(false);
                    selectDeck.SetActive(true);
                }
                if(opponent != null && gc.currentDeckId > 0){
                    startGame.interactable = true;
                }else{
                    startGame.interactable = false;
                }
                break;
            case GAMEFORMAT.REPLAY:
                selectedDeck.SetActive(false);
                selectDeck.SetActive(false);
                if(formatOptions.replayDropdown.value > 0){
                    startGame.interactable = true;
                }else{
                    startGame.interactable = false;
                }
                break;
            case GAMEFORMAT.WATCH:
                selectedDeck.SetActive(false);
                selectDeck.SetActive(false);
                startGame.interactable = false;
                break;
            default:
                if(gc.currentDeckId > 0 && gc.decks.ContainsKey(gc.currentDeckId)){
                    selectedDeck.SetActive(true);
                    selectDeck.SetActive(false);
                }else{
                    selectedDeck.SetActive(false);
                    selectDeck.SetActive(true);
                }
                break;
        }
    }

    /// <summary>
    /// Submit only confirms the add-friend form while its popup is open; otherwise it does nothing.
    /// </summary>
    public void OnSubmit(){
        if(friendNamePopUp.activeSelf){
            AddFriendConfirm();
        }
    }

    /// <summary>
    /// Does nothing when not logged in; the friend list arrives asynchronously in
    /// RefreshPlayersCallback.
    /// </summary>
    public void RefreshFriends(){
        if(!gc.loggedIn){
            return;
        }
        gc.SendWebServerMessage("REFRESHFRIENDS", null, RefreshPlayersCallback);
    }

    /// <summary>
    /// Rebuilds the whole friend list from the server reply while keeping the selected opponent if
    /// that friend is still listed.
    /// </summary>
    void RefreshPlayersCallback(string args){
        // The opponent id is saved before the tags are destroyed, because opponent points to one
        // of those tags.
        uint currentOpponentId = 0;
        if(opponent != null){
            currentOpponentId = opponent.playerId;
        }
        opponent = null;
        
        for(int i = playerList.Count-1; i >= 0; i--){
            Destroy(playerList[i].gameObject);
        }
        playerList.Clear();
        
        
        PlayerTagClass[] playersJson = JsonHelper.FromJson<PlayerTagClass>(args);
        // If the reply cannot be parsed the list stays empty and no opponent remains selected.
        if(playersJson == null){
            return; // bad connection..
        }
        for(int i = 0; i < playersJson.Length; i++){
            // Entries with id 0 or an empty name are skipped.
            if(playersJson[i].account_id == 0 || playersJson[i].account_name == ""){
                continue;
            }
            GameObject tmpObj = Instantiate(playerTagPrefab, playerScrollView.transform);
            PlayerTagScript tmpScript = tmpObj.GetComponent<PlayerTagScript>();
            tmpScript.playScreen = this;
            
            tmpScript.playerId = playersJson[i].account_id;
            tmpScript.playerName = playersJson[i].account_name;
            if(playersJson[i].account_online == 1){
                tmpScript.playerOnline = true;
            }else{
                tmpScript.playerOnline = false;
            }

            playerList.Add(tmpScript);

            // Re-selects the previous opponent through the tag's own click handler, which ignores
            // offline friends, so an opponent who went offline stays unselected.
            if(tmpScript.playerId == currentOpponentId){
                tmpScript.OnClick();
            }
        }

    }

    /// <summary>
    /// Sends DELFRIEND without waiting for a reply and removes the local tag right away, stopping
    /// at the first tag with that id found from the end of the list.
    /// </summary>
    public void RemoveFriend(GameObject tag, uint friendID){
        if(!gc.loggedIn){
            return;
        }
        Debug.Log("Delete player " + friendID);
        Dictionary<string, string> args = new Dictionary<string, string>();
        args.Add("args", friendID.ToString());
        gc.SendWebServerMessage("DELFRIEND", args, null);
        for(int i = playerList.Count-1; i >= 0 ; i--){
            if(playerList[i].playerId == friendID){
                Destroy(playerList[i].gameObject);
                playerList.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Opens the add-friend popup with its field and button enabled and the keyboard focus placed
    /// in the field.
    /// </summary>
    public void AddFriend(){
        if(!gc.loggedIn){
            return;
        }
        friendNameField.interactable = true;
        friendNameButton.interactable = true;
        friendNamePopUp.SetActive(true);
        friendNameField.Select();
        friendNameField.ActivateInputField();
    }

    /// <summary>
    /// An empty name is ignored; otherwise the field and button are disabled until
    /// AddFriendCallback re-enables them, so the request cannot be sent twice while one is pending.
    /// </summary>
    public void AddFriendConfirm(){
        string friendName = friendNameField.text;
        if(friendName == ""){
            return;
        }
        System.Action<string> callback = AddFriendCallback;
        Dictionary<string, string> args = new Dictionary<string, string>();
        args.Add("args", friendName);
        gc.SendWebServerMessage("ADDFRIEND", args, callback);
        friendNameField.interactable = false;
        friendNameButton.interactable = false;
    }

    /// <summary>
    /// The reply is either "FAILED" or the new friend's numeric id; the popup closes in every case.
    /// </summary>
    void AddFriendCallback(string args){
        friendNamePopUp.SetActive(false);
        friendNameField.interactable = true;
        friendNameButton.interactable = true;
        if(args == "FAILED"){
            Debug.Log("Add friend failed...");
        }else{
            uint tmpId = 0;
            // A reply that is not a number leaves tmpId at 0, so no tag is added.
            uint.TryParse(args, out tmpId);
            if(tmpId != 0){
                Debug.Log("Add friend Success!");
                GameObject tmpObj = Instantiate(playerTagPrefab, playerScrollView.transform);
                PlayerTagScript tmpScript = tmpObj.GetComponent<PlayerTagScript>();
                tmpScript.playScreen = this;
                tmpScript.playerId = tmpId;
                // The name shown comes from the input field, not from the server reply.
                tmpScript.playerName = friendNameField.text;
                playerList.Add(tmpScript);
                tmpScript.OnClick();

            }
        }
    }

    public void SelectPlayer(PlayerTagScript selection){
        opponent = selection;
    }



    /// <summary>
    /// Stores the mirror toggle as 1 or 0 under the key Init reads back.
    /// </summary>
    public void SaveBotMirror(){
         int mirrorInt = (mirrorDeckToggle.isOn) ? 1 : 0;
        PlayerPrefs.SetInt("MirrorDeck", mirrorInt);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Requires a login and a live notification connection, then starts the format chosen in the
    /// dropdown. Network formats open the waiting room and wait for WaitGameCallback; REPLAY loads
    /// a local file and shows the game screen at once.
    /// </summary>
    public void StartGame(){
        if(!gc.loggedIn){
            return;
        }
        if(!gc.checkpoint.syncConnect){
            Debug.Log("Not connected to notification server...");
            gameErrorText.text = "Not connected to notification server...";
            noConnectionPopup.SetActive(true);
            return;
        }else{
            gameErrorText.text = "";
        }
        gc.playScreen.GetComponent<PlayGameScript>().Init();
        
        gc.gameFormat = (GAMEFORMAT)formatOptions.formatDropdown.value;
        // A deck id of 0 is rejected only for formats whose enum value is below REPLAY.
        if(gc.currentDeckId == 0 && gc.gameFormat < GAMEFORMAT.REPLAY){
            Debug.Log("Invalid deckID");
            return;
        }
        
        // The format is saved and the avatar set only when the deck id is found in gc.decks.
        if(gc.decks.ContainsKey(gc.currentDeckId)){
            gc.currentDeck = gc.decks[gc.currentDeckId];
            gc.playerAvatar = gc.currentDeck.account_deck_reaper;
            PlayerPrefs.SetInt("PlayFormat", (int)gc.gameFormat);
        }
        
        // FRIENDLY, STANDARD and BOT send the player's public key and deck id, and the server's
        // reply, a game id or a FAILED message, goes to WaitGameCallback.
        if (gc.gameFormat == GAMEFORMAT.FRIENDLY){
            gc.replayScript.gameObject.SetActive(false);
            gc.game.replay = false;

            ShowWaitingRoom(opponent.playerName, 0);
            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("pkey", gc.checkpoint.playerPublicKey);
            args.Add("opp", opponent.playerId.ToString());
            args.Add("deck", gc.currentDeckId.ToString());
            gc.SendWebServerMessage("STARTFRIENDLYGAME", args, WaitGameCallback); // calls back with gameId

            
            gc.audioControl.AddSfx(SFX.WORSHIP, true, transform.position);
        }else if (gc.gameFormat == GAMEFORMAT.STANDARD){
            gc.replayScript.gameObject.SetActive(false);
            gc.game.replay = false;

            ShowWaitingRoom("", 0);
            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("pkey", gc.checkpoint.playerPublicKey);
            args.Add("deck", gc.currentDeckId.ToString());
            gc.SendWebServerMessage("STARTSTANDARDGAME", args, WaitGameCallback); // calls back with gameId

            gc.audioControl.AddSfx(SFX.WORSHIP, true, transform.position);
        }else if (gc.gameFormat == GAMEFORMAT.BOT){
            gc.replayScript.gameObject.SetActive(false);
            gc.game.replay = false;
            
            ShowWaitingRoom("Sparky", 0);
            string mirrorInt = (mirrorDeckToggle.isOn) ? "1" : "0";
            
            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("pkey", gc.checkpoint.playerPublicKey);
            args.Add("deck", gc.currentDeckId.ToString());
            args.Add("mirror", mirrorInt);
            gc.SendWebServerMessage("STARTBOTGAME", args, WaitGameCallback); // calls back with gameId
        }else if (gc.gameFormat == GAMEFORMAT.REPLAY){
            gc.replayScript.gameObject.SetActive(true);
            gc.game.replay = true;

            // The selected dropdown text is used as the key into formatOptions.fileList to find
            // the replay file path.
            string fileName = formatOptions.replayDropdown.options[formatOptions.replayDropdown.value].text;
            string filePath = formatOptions.fileList[fileName];
            gc.game.uiCamera.GetComponent<UniversalAdditionalCameraData>().renderPostProcessing = false;

            gc.gameScreen.SetActive(true);
            gc.backgroundGameUI.SetActive(true);
            gc.gameView.SetActive(true);

            gc.replayScript.Init(filePath);
            gameObject.SetActive(false);

            Rect parentRect = gameObject.transform.parent.GetComponent<RectTransform>().rect;
            Vector2 screenDim = new Vector2(parentRect.width, parentRect.height);

            // 480p is reference scaling, so depending on resolution we scale factor to compare against base...
            float resScale =  screenDim.y / 480;
            // Multiplies the current scene scale by the parent canvas height relative to 480, e.g.
            // a height of 960 gives resScale 2 and doubles sceneScale, which then also becomes the
            // canvas scale factor.
            gc.game.sceneScale =  gc.game.sceneScale * resScale;
            gc.game.canvasScaler.scaleFactor =  gc.game.sceneScale;
            
            return;
        }else{
            Debug.Log("Game format not yet supported...");
        }
    }

    /// <summary>
    /// Passes the opponent's name and avatar to the game and the wait room, then shows only the
    /// wait screen, hiding the game screens and this play screen.
    /// </summary>
    void ShowWaitingRoom(string oppName, uint oppAvatar){
        gc.game.gameObject.SetActive(true);
        gc.game.opponentAvatar = oppAvatar;
        gc.game.opponentName = oppName;
        gc.game.opponentScript.UpdatePlayerName(gc.game.opponentName);
        WaitRoomScript waitRoomScript = gc.waitScreen.GetComponent<WaitRoomScript>();
        waitRoomScript.playerName.text = gc.playerName;
        waitRoomScript.oppName.text = gc.game.opponentName;
        waitRoomScript.Init();

        gc.waitScreen.SetActive(true);
        gc.gameScreen.SetActive(false);
        gc.backgroundGameUI.SetActive(false);
        gc.gameView.SetActive(false);
        
        gameObject.SetActive(false);
    }

    /// <summary>
    /// A reply starting with "FAILED" cancels the wait room and shows the server text; a reply that
    /// is not a number, or is 0, leaves gameId at 0; any other number becomes the game id and marks
    /// the game as not ended.
    /// </summary>
    void WaitGameCallback(string args){
        if(args.StartsWith("FAILED")){
            gc.waitScreen.GetComponent<WaitRoomScript>().OnCancelEvent();
            gameErrorText.text = "The game could not be started...\n" + args;
            Debug.Log("ERROR: The game could not be started "  + args);
            return;
        }
        uint tmpId = 0;
        if(!uint.TryParse(args, out tmpId)){
            Debug.Log("Invalid RoomId " + args);
            gc.game.gameId = 0;
            return;
        }
        if(tmpId == 0){
            gc.game.gameId = 0;
        }else{
            gc.game.gameId = tmpId;
            gc.game.gameEnded = false;
        }
    }

    /// <summary>
    /// Color codes 1 to 5 each set a description with its matching sprite tag; any other value
    /// keeps the previous text but still shows the text zone.
    /// </summary>
    public void OnHoverColor(int color)
    {
        if(color == 1){
            colorTextZone.text = "Black [<sprite=1>]\n\nThe color of the abyss, the unnatural from below.";
        }else if(color == 2){
            colorTextZone.text = "Blue [<sprite=2>]\n\nThe machines overflowing with electricity, evolving to be autonomous.";
        }else if(color == 3){
            colorTextZone.text = "Red [<sprite=3>]\n\nThe color of blood, human and animal fighting to exist.";
        }else if(color == 4){
            colorTextZone.text = "Yellow [<sprite=4>]\n\nThe color of energy, thriving on symbiosis.";
        }else if(color == 5){
            colorTextZone.text = "Purple [<sprite=5>]\n\nThe color of dreams, everything from above and beyond.";
        }
        colorTextZone.gameObject.SetActive(true);
    }

    public void OnExitColor()
    {
        
    }

}

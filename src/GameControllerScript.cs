/*
 * Runs the client's start-up, shared web messaging and top-level screen switching from one
 * persistent object. Awake hides the screens and shows the splash, Start picks the server and
 * calls Init, and Init requests the published version. ServerInitCoroutine, started from
 * SplashStartAnim, then polls flags that download coroutines and web callbacks set while settings,
 * strings and each card set load, waits for login and the checkpoint's public key, and opens the
 * lobby. Server commands go through two posting helpers that pass the trimmed reply to a callback,
 * and Update refreshes the notices every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.Universal;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using TMPro;
using System.IO;
using System.Text;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Globalization;


public class GameControllerScript : MonoBehaviour {

    /// <summary>
    /// Build number, shown on the splash as "v." plus the value; a larger number read from the
    /// server's version file blocks start-up in ServerInitCoroutine and turns on newVersionNotif in
    /// Update.
    /// </summary>
    public uint VERSIONID;

    public bool GOOGLEPLAY = false;
    public bool STEAMBUILD = false;
    public GameObject steamObject;

    public bool CARDEDITOR = false;
    public bool DEVPLAY = false;
    public string webServer;
    public string notifServer;
    /// <summary>
    /// Awake sets this from Application.internetReachability; while it is false, Update shows the
    /// no-internet notice ahead of any other connection message.
    /// </summary>
    public bool internetConnection = false;

    public CheckpointScript checkpoint;

    public bool wantsToQuit = false;

    public PlayerInput playerInput;

    // [MasterData]
    public List<CardSet> allSets; //all loaded sets

    /// <summary>
    /// Handshake flags with the download coroutines: ServerInitCoroutine clears the flag, starts
    /// the work, and polls until the worker sets it or sets loadFailed.
    /// </summary>
    public bool setIsLoaded = false;
    public bool shareIsLoaded = false;
    // Set when the strings, a card set or the shared cards fail to load; the start then stops.
    public bool loadFailed = false;

    public GameScript game;

    public GAMEFORMAT gameFormat;
    /// <summary>
    /// Filled from the LATESTSETID setting during start-up.
    /// </summary>
    public uint currentSetID = 00;

    public bool libraryKeyExists = false;
    public bool libraryIsSecure = false;

    public UnlockScript lockScript;

    public string playerEmail;
    public string playerName;
    /// <summary>
    /// Sent as "id" by DELETEACCOUNT and as "pid" by EVENTSCORE.
    /// </summary>
    public uint playerID;
    public uint playerAvatar;
    public string playerVerify;

    // [UI] Splash Screen
    public GameObject splashScreen;
    public GameObject splashLoading;
    public GameObject splashLoadingIcon;
    /// <summary>
    /// Minimum splash time in seconds: Init sets 0.4, each loading poll subtracts its wait, and
    /// whatever is left above zero is waited out before the lobby opens.
    /// </summary>
    public float splashTime;
    public Text splashText;
    public Text splashVersionText;

    // [UI] Audio Control
    public AudioControlScript audioControl;
    public float musicVolume;
    public float sfxVolume;

    // [UI] Account Control Canvas
    public AccountScript accountScript;

    // [REST] Server Control

    public bool settingsLoaded = false;
    /// <summary>
    /// True while a SETTINGS request is in flight; the reply handler or the failure action clears
    /// it, and ServerInitCoroutine resends when it finds it cleared without settingsLoaded.
    /// </summary>
    public bool settingsPending = false;
    /// <summary>
    /// Numeric values from the SETTINGS reply, keyed by name; LATESTSETID and MAXLEVEL must be
    /// present for start-up to get past the settings step.
    /// </summary>
    public Dictionary<string, float> settings = new Dictionary<string, float>();
    /// <summary>
    /// Names keyed by number, read from the lines after ARTISTS in the same SETTINGS reply.
    /// </summary>
    public Dictionary<uint, string> artists = new Dictionary<uint, string>();

   // [SESSION]
    public string sessionId;
    /// <summary>
    /// Init and ServerInitCoroutine clear this; start-up then waits until the login path outside
    /// this class sets it.
    /// </summary>
    public bool loggedIn = false;
    public bool sendingWebMessage = false;

    // [UI] Main Lobby Screen
    public GameObject lobbyScreen;
    public GenerateKeyScript keyScreen;

    // [UI] Play Screen
    public GameObject playScreen;

    // [UI] Wait Screen
    public GameObject waitScreen;

    // [UI] Game + UI Screen   
    public GameObject backgroundGameUI;    //Background
    public GameObject gameScreen;   
    public GameObject gameView;     //When not in game, we can disable it
    
    // [UI] Account Action Screen
    public GameObject accountActionScreen;

    // [UI] Unlock Blockchain File Screen
    public GameObject unlockScreen;

    // [UI] Cards Screen
    public GameObject cardsScreen;

    // [UI] Deck Builder Screen
    public GameObject deckSelectScreen;
    public GameObject deckBuilderScreen;

    // [UI] Card Collection
    public GameObject collectionScreen;

    // [UI] Blockchain
    public GameObject depositScreen;
    public GameObject withdrawScreen;
    public GameObject sendScreen;

    // [UI] Packs
    public GameObject packScreen;

    // [UI] Notifications
    public GameObject newVersionNotif;
    public GameObject noPrivKeyNotif;
    public GameObject connectionNotif;
    public GameObject oppDisconnectNotif;
    public GameObject blockchainNotif;
    public GameObject devmodeNotif;
    public GameObject exceptionNotif;

    // [STRINGS] Game Strings
    public bool stringsLoaded = false;
    public TextAsset stringsData;
    public CardStrings cardStrings;      

    // [SPRITES] Card Sprites
    public List<RARITYSPRITES> cardRaritySprites;
    public List<Sprite> equipSprites;           
    public List<Sprite> packSprites;
    public List<Sprite> packLevels;

    public List<Sprite> cardColorSprites;
    public List<Sprite> cardAttackSprites;
    public List<Sprite> cardStarSprites;

    // [USER] Deck Definition
    public uint currentDeckId = 0;
    /// <summary>
    /// Cache of card definitions by id, filled on demand by LoadCardID from the first loaded set
    /// holding the id; GetSharedCardsCallback sets the shared flag on its entries.
    /// </summary>
    public Dictionary<uint, Card> cardDefinitions = new Dictionary<uint, Card>();
    public Dictionary<uint, DeckInfoClass> sharedDecks = new Dictionary<uint, DeckInfoClass>();
    /// <summary>
    /// User decks by id; each newly added card set marks every deck with a non-empty card list as
    /// not valid.
    /// </summary>
    public Dictionary<uint, DeckInfoClass> decks = new Dictionary<uint, DeckInfoClass>();
    public DeckInfoClass currentDeck = null;
    /// <summary>
    /// Number from the server's version file, or VERSIONID when it can't be read; versionLoaded
    /// becomes true once either is stored.
    /// </summary>
    public uint webVersion;
    public bool versionLoaded = false;

    /// <summary>
    /// Taken from the MAXLEVEL setting through Convert.ToInt32, which rounds the float to the
    /// nearest integer.
    /// </summary>
    public int maxLevel;

    // [UI] Card Popup
    public NewCardsScript newCardsPopUp;

    // [REPLAY]
    public ReplayScript replayScript;

    // [EVENTS]
    public bool ongoingEvent = false;
    /// <summary>
    /// eventScore holds the server value and eventScoreLerp the shown value that Update eases
    /// toward it; oppScoreLerp is copied straight from oppScore.
    /// </summary>
    public int eventScore = 1000;
    public float eventScoreLerp = 1000f;
    public int oppScore = 1000;
    public float oppScoreLerp = 1000f;
    public GameObject eventNotif;
    public GameObject eventPrizePopUp;
    public GameObject eventWaitPlayerScore;
    public GameObject eventWaitOppScore;
    public GameObject eventGameEndScore;

    /// <summary>
    /// Sets starting values for the login, library, settings and deck state and creates empty
    /// collections, before any Unity callback runs.
    /// </summary>
    public GameControllerScript() {
        
        wantsToQuit = false;

        // Initialize Login Tokens
        loggedIn = false;
        sendingWebMessage = false;

        // Set Default Set for Library Building
        currentSetID = 00;

        // Initialize Library Key Information
        libraryIsSecure = false;
        libraryKeyExists = false;

        // Initialize Data Strings
        cardStrings = new CardStrings();

        settingsLoaded = false;
        settings = new Dictionary<string, float>();
        artists = new Dictionary<uint, string>();
        setIsLoaded = false;
        allSets = new List<CardSet>();

        cardDefinitions = new Dictionary<uint, Card>();

        //user decks
        sharedDecks = new Dictionary<uint, DeckInfoClass>();
        decks = new Dictionary<uint, DeckInfoClass>();

        currentDeckId = 0;
        currentDeck = null;
    }

    // Attach the custom handler to Unity's log event
    public void Awake()
    {
        Application.logMessageReceived += LogCaughtException; // Hook into logMessageReceived
        // Hooked here, not in the constructor, which Unity may run for objects that never awake.
        Application.wantsToQuit += WantsToQuit;
        // Keeps this controller and its state alive across scene loads.
        DontDestroyOnLoad(gameObject);

        //turn off all the UI screens
        // Action Screens
        depositScreen.SetActive(false);
        withdrawScreen.SetActive(false);
        sendScreen.SetActive(false);

        // Account Screen
        accountScript.gameObject.SetActive(false);

        // Lobby Screen
        lobbyScreen.SetActive(false);

        // Play Screen
        playScreen.SetActive(false);

        // Generate Key Screen
        keyScreen.gameObject.SetActive(false);

        // Unlock Screen
        unlockScreen.SetActive(false);

        // Global Wait Screen
        waitScreen.SetActive(false);

        // Game Screens
        gameScreen.SetActive(false);

        // The game screens stay off until GameInit turns them on.
        backgroundGameUI.SetActive(false);
        gameView.SetActive(false);

        // Account Action Screen
        accountActionScreen.SetActive(true);

        // Deck Build / Select
        deckSelectScreen.SetActive(false);

        // Splash
        splashScreen.SetActive(true);
        splashLoadingIcon.SetActive(true);
        splashLoading.SetActive(true);
        splashText.text = "Connecting to server...";

        depositScreen.SetActive(false);
        sendScreen.SetActive(false);
        withdrawScreen.SetActive(false);

        //Cards Screen
        packScreen.SetActive(false);

        // Notifications
        splashVersionText.text = "v." + VERSIONID.ToString();
        newVersionNotif.SetActive(false);
        noPrivKeyNotif.SetActive(false);
        connectionNotif.SetActive(false);
        oppDisconnectNotif.SetActive(false);
        devmodeNotif.SetActive(false);

        // Keeps coroutines and web requests running while the window is unfocused; the 30 fps cap
        // also paces Update and the score easing.
        Application.runInBackground = true;
        Application.targetFrameRate = 30;

        internetConnection = true;
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            internetConnection = false;
        }

        game.CameraShake(false);

        // Shown and target scores start equal, so nothing animates until a new score arrives.
        eventScore = 1000;
        eventScoreLerp = 1000f;
        oppScore = 1000;
        oppScoreLerp = 1000f;
    }

    /// <summary>
    /// Removes the quit handler so a destroyed controller is not called when the app quits.
    /// </summary>
    public void OnDestroy() {
        Application.wantsToQuit -= WantsToQuit;
    }

    //Method to handle log entry
    void LogCaughtException(string logText, string stackTrace, LogType logType)
    {
        // Only entries logged as LogType.Exception show the notice; errors, warnings and asserts
        // do not, and nothing here hides it again.
        if (logType == LogType.Exception)
        {
            exceptionNotif.SetActive(true);
        }
    }

    /// <summary>
    /// Reads the saved volumes, defaulting to 0.5 when a key is absent, and pushes each into both
    /// the lobby and in-game sliders; the music value stays local while the effects value is also
    /// kept in sfxVolume.
    /// </summary>
    public void SyncVolumes() {
        float musVol = 0.5f;

        if (PlayerPrefs.HasKey("MusicVolume")) {
            musVol = PlayerPrefs.GetFloat("MusicVolume");
        }

        lobbyScreen.GetComponent<LobbyScript>().musicVolumeSlider.value = musVol;
        game.musicVolumeSlider.value = musVol;

        sfxVolume = 0.5f;
        if (PlayerPrefs.HasKey("SFXVolume")) {
            sfxVolume = PlayerPrefs.GetFloat("SFXVolume");
        }

        lobbyScreen.GetComponent<LobbyScript>().sfxVolumeSlider.value = sfxVolume;
        game.sfxVolumeSlider.value = sfxVolume;
    }

    //Start Game
    public void Start() {
        SyncVolumes();
        
        audioControl.ChangeSong(SONG.INTRO, false);

        // DEVPLAY picks the server pair and whether the dev notice shows; with DEVPLAY on, every
        // request in this class also gets AcceptAllCertificatesSigned as its certificate handler.
        if (!DEVPLAY) {
            webServer = "cardgame.example";    //Where game is served remotely
            notifServer = "cardgame.example:4999";    //Where game is served remotely
            devmodeNotif.SetActive(false);
        }
        else {
            webServer = "192.168.1.128"; //Where game is served LOCALLY
            notifServer = "192.168.1.128:4999";    //Where game is served LOCALLY
            devmodeNotif.SetActive(true);
        }

        // With exactly two scenes in the build and scene 1 not loaded, scene 1 is added on top;
        // marking settingsLoaded true makes ServerInitCoroutine skip the settings, strings and set
        // downloads.
        if (SceneManager.sceneCountInBuildSettings == 2) {           //Load the card editor if it is there
            if (SceneManager.GetSceneByBuildIndex(1).isLoaded == false) {
                settingsLoaded = true;
                SceneManager.LoadScene(1, LoadSceneMode.Additive);          //CARD EDITOR
            }
        }

        Init();
    }

    /// <summary>
    /// Resets the player identity and splash state, hides the lobby and account forms, and starts
    /// the version request that ServerInitCoroutine later waits on.
    /// </summary>
    public void Init() {
        checkpoint.Init();

        // An absent key gives an empty string, which WantsToQuit treats as having no session.
        sessionId = PlayerPrefs.GetString("sessionId");   //Grab SESSION ID
        loggedIn = false;
        playerEmail = "";
        playerName = "";
        playerAvatar = 0;
        playerID = 0;
        splashTime = 0.4f;

        // Deactivate All Screens
        lobbyScreen.SetActive(false);
        deckBuilderScreen.SetActive(false);
        collectionScreen.SetActive(false);

        accountScript.guestForm.SetActive(false);
        accountScript.loginForm.SetActive(false);
        accountScript.verifyForm.SetActive(false);
        accountScript.gameObject.SetActive(false);

        splashScreen.SetActive(true);
        splashLoading.SetActive(false);
        // Cleared before the request starts so the waiting coroutine reads only this request's
        // result.
        versionLoaded = false;
        StartCoroutine(GetWebVersionRequest());
    }

    /// <summary>
    /// Shows the account panel and loading indicator and starts the loading sequence; the version
    /// wait happens inside ServerInitCoroutine, not here.
    /// </summary>
    public void SplashStartAnim() {
        accountScript.gameObject.SetActive(true);
        splashLoading.SetActive(true);
        StartCoroutine(ServerInitCoroutine());
    }

    /// <summary>
    /// Runs start-up as a chain of polled steps: version check; then, unless settings were
    /// preloaded or CARDEDITOR is set, settings, strings and card sets; then login, the public key
    /// and the lobby. Each failure path leaves its message on the splash and ends the coroutine
    /// with yield break.
    /// </summary>
    public IEnumerator ServerInitCoroutine() {
        // webVersion is filled by GetWebVersionRequest from Init, so the check waits for it.
        while (!versionLoaded) {
            yield return null;
        }
        // Only a strictly newer server version stops start-up; an equal or lower one, including
        // the VERSIONID fallback, goes on.
        if (webVersion > VERSIONID) {
            //OUTDATED VERSION
            Debug.Log("Please, download the latest version " + webVersion);
            splashText.text = "Please, download the latest version " + webVersion;
            splashLoadingIcon.gameObject.SetActive(false);
            yield break;
        }

        // Either flag already set skips all three downloads and goes straight to login.
        if (!settingsLoaded && !CARDEDITOR) {

            yield return new WaitForSeconds(0.1f);
            splashText.text = "Loading settings...";
            settingsLoaded = false;
            settingsPending = true;
            SendWebServerMessage("SETTINGS", new Dictionary<string, string>(), GetWebSettingsRequest, () => settingsPending = false);
            // Settings arrive through a callback on another coroutine, so this loop polls; when a
            // reply came back without filling settings or no reply came (pending cleared but not
            // loaded), the request is sent again, with no limit on retries.
            while (!settingsLoaded) {
                yield return new WaitForSeconds(0.1f);
                // Each 0.1 s poll also spends the splash budget, so a slow load shortens or
                // removes the final splash wait.
                splashTime -= 0.1f;
                if (!settingsPending && !settingsLoaded) {
                    Debug.Log("Settings were not loaded");
                    settingsLoaded = false;
                    settingsPending = true;
                    SendWebServerMessage("SETTINGS", new Dictionary<string, string>(), GetWebSettingsRequest, () => settingsPending = false);
                }
            }

            // LATESTSETID must be in the settings; a missing key throws here, Unity stops the
            // coroutine, and the log hook from Awake shows exceptionNotif.
            currentSetID = System.Convert.ToUInt32(settings["LATESTSETID"]);

            yield return new WaitForSeconds(0.1f);
            splashText.text = "Loading strings...";
            stringsLoaded = false;
            loadFailed = false;

            StartCoroutine(GetWebStringsLanguageRequest("Strings_En"));
            while (!stringsLoaded && !loadFailed) {
                yield return new WaitForSeconds(0.1f);
                splashTime -= 0.1f;
            }
            
            // A failed strings file keeps its error on the splash.
            if (!loadFailed)
                splashText.text = "Loading card sets...";
            // Example: a LATESTSETID of 3.0 converts to 3, so sets 1, 2 and 3 are requested in
            // that order, each after the previous one reports.
            uint latestSet = System.Convert.ToUInt32(settings["LATESTSETID"]);
            // Sets are numbered from 1 to LATESTSETID and loaded one at a time; each pass waits
            // for setIsLoaded, or for loadFailed when the strings or a set failed to load.
            for (uint j = 1; j <= latestSet && !loadFailed; j++) {
                // Cleared before each start so the wait below sees only this set's result.
                setIsLoaded = false;
                StartCoroutine(GetWebCardSetsRequest(j));
                while (!setIsLoaded && !loadFailed) {
                    yield return new WaitForSeconds(0.1f);
                    splashTime -= 0.1f;
                }
            }
            // A failed load stops the start with its error on the splash, as an outdated version does.
            if (loadFailed) {
                splashLoadingIcon.SetActive(false);
                yield break;
            }
        }

        yield return new WaitForSeconds(0.5f);
        splashText.text = "Connecting to server...";

        // Cleared before accountScript.Init so only a login made after this point ends the wait.
        loggedIn = false;
        accountScript.gameObject.SetActive(true);
        // After one frame the newly activated account object has run its Start callback, so its
        // Init comes after it.
        yield return null;

        accountScript.Init();
        // The wait has no timeout; it ends only when loggedIn is set elsewhere.
        while (!loggedIn) {
            yield return new WaitForSeconds(0.1f);
        }

        splashText.text = "Welcome!";

        yield return new WaitForSeconds(0.4f);
        // Example: if loading polls spent 0.2 s, splashTime is about 0.2 and one more 0.2 s step
        // runs; if they spent 0.5 s, it is -0.1 and the lobby opens at once.
        while (splashTime > 0) {
            splashTime -= 0.2f;
            yield return new WaitForSeconds(0.2f);
        }

        splashLoadingIcon.SetActive(false);
        splashLoading.SetActive(false);
        // The lobby shows the key encoded and sends it as pubKey, so it stays closed until the
        // checkpoint has filled the key.
        while(checkpoint.playerPublicKey == "") {
            yield return new WaitForSeconds(0.1f);
        }

        lobbyScreen.GetComponent<LobbyScript>().Init();
        lobbyScreen.GetComponent<LobbyScript>().accountNameText.text = playerName;

        lobbyScreen.SetActive(true);
        splashScreen.SetActive(false);

        lobbyScreen.GetComponent<LobbyScript>().accountPublicKeyText.text = RCrypto.Encode(checkpoint.playerPublicKey);
        Dictionary<string, string> args = new Dictionary<string, string>();
        args.Add("pubKey", checkpoint.playerPublicKey);

        // The refresh reply goes to the checkpoint's InitBlockchainCallback; no failure action is
        // passed, so a connection error only logs.
        SendWebServerMessage("REFRESHLOBBY2", args, checkpoint.InitBlockchainCallback);
    }

    public IEnumerator GetWebVersionRequest() {
        // A random query number makes each URL differ so caches do not return an old copy; the
        // same is done for set and strings files.
        string uri = "https://"+webServer+"/app/reapersVersion.txt?" + UnityEngine.Random.Range(0, 10000000);
        using (UnityWebRequest webRequest = UnityWebRequest.Get(uri)) {
            if (DEVPLAY)
                webRequest.certificateHandler = new AcceptAllCertificatesSigned();

            // Request and wait for the desired page.
            yield return webRequest.SendWebRequest();

            // Only a connection error falls back directly; other results such as an HTTP error
            // status reach the parse branch, where a body that is not a whole number after
            // trimming also falls back to VERSIONID, so start-up goes on as if up to date.
            if (webRequest.result == UnityWebRequest.Result.ConnectionError) {
                Debug.Log("Error: VERSION " + webRequest.error);
                webVersion = VERSIONID;
            }
            else {
                if(uint.TryParse(webRequest.downloadHandler.text.Trim(), out uint webAppVersion)) {
                    webVersion = webAppVersion;
                }
                else {
                    Debug.Log("Error: " + webRequest.downloadHandler.text);
                    webVersion = VERSIONID;
                }
            }
            // Set on both branches, so the waiting coroutine always moves on once the request
            // finishes.
            versionLoaded = true;
        }
    }

    /// <summary>
    /// Parses the SETTINGS reply: the first line is dropped, name:value lines fill settings until a
    /// line reading ARTISTS, and number:name lines after it fill artists. Both tables are cleared
    /// first, so a resent request replaces rather than merges. Example:
    /// "OK\nMAXLEVEL:50\nLATESTSETID:3\nARTISTS\n7:Artist" gives MAXLEVEL 50, LATESTSETID 3 and
    /// artist 7.
    /// </summary>
    public void GetWebSettingsRequest(string data) {
        settings.Clear();
        artists.Clear();

        string[] tempLine;
        string tempData = data;
        tempLine = GetLine(data);
        data = tempLine[1];
        while (data != "") {
            tempLine = GetLine(data);
            data = tempLine[1];
            if (tempLine[0] == "ARTISTS")
                break;
            // Blank lines are skipped; a name with nothing after its colon stores 0. Values parse
            // with the invariant culture, so "1.5" reads as 1.5 under any device locale.
            if (tempLine[0] != "") {
                string[] key_Val = tempLine[0].Split(':');
                if (key_Val[1] != "") {
                    settings.Add(key_Val[0], float.Parse(key_Val[1], CultureInfo.InvariantCulture));
                }
                else {
                    settings.Add(key_Val[0], 0f);
                }
            }
        }
        while (data != "") {
            tempLine = GetLine(data);
            if (tempLine.Length == 0) break; //End of the File
            data = tempLine[1];
            // Blank lines are skipped; each remaining line must be a whole number, a colon and a
            // name.
            if (tempLine[0] == "") continue;
            string[] key_Val = tempLine[0].Split(':');
            artists.Add(uint.Parse(key_Val[0]), key_Val[1]);
        }

        // An empty settings table counts as a failed reply: settingsPending is cleared without
        // settingsLoaded, which makes ServerInitCoroutine resend SETTINGS.
        if (settings.Count == 0) {
            Debug.Log("Settings where not loaded... " + tempData);
            settingsPending = false;
            return;
        }

        maxLevel = System.Convert.ToInt32(settings["MAXLEVEL"]);
        settingsLoaded = true;
        settingsPending = false;
    }

    /// <summary>
    /// Downloads one set's CSV, builds a CardSet from it, then fetches the shared-card list before
    /// reporting the set loaded. An id already in allSets ends the coroutine with no request and
    /// leaves setIsLoaded as it was.
    /// </summary>
    public IEnumerator GetWebCardSetsRequest(uint setID) {
        bool createSet = true;
        for(int i=0; i < allSets.Count; i++) {
            if(allSets[i].setID == setID) {
                createSet = false;
                break;
            }
        }
        if(createSet) {
            string uri = "https://" + webServer + "/app/sets/"+ setID+ ".csv?" + UnityEngine.Random.Range(0, 10000000);
            using (UnityWebRequest webRequest = UnityWebRequest.Get(uri)) {
                if (DEVPLAY)
                    webRequest.certificateHandler = new AcceptAllCertificatesSigned();

                // Request and wait for the desired page.
                yield return webRequest.SendWebRequest();

                // loadFailed ends both this set's wait and the set loop in ServerInitCoroutine.
                if (webRequest.result == UnityWebRequest.Result.ConnectionError) {
                    Debug.Log("Error: CARDSET " + webRequest.error);
                    splashText.text = "Connection failed...";
                    loadFailed = true;
                }
                else {
                    string data = webRequest.downloadHandler.text;
                    // A real set file starts with its CSV header "Source,"; any other body is
                    // logged, shown and the set is not added.
                    if (data.StartsWith("Source,")) {
                        // The downloaded text is wrapped in a TextAsset named after the set id,
                        // the form CardSet's constructor takes.
                        TextAsset cardCSV = new TextAsset(data);
                        cardCSV.name = setID.ToString();
                        CardSet myNewSet = new CardSet(this, setID, cardCSV);

                        allSets.Add(myNewSet);

                        // Each time a set is added, every user deck whose stored card list holds
                        // at least one id gets account_deck_valid "0"; decks with empty lists keep
                        // their value.
                        foreach (KeyValuePair<uint, DeckInfoClass> kvp in decks) {
                             
                            // account_deck_cardlist is JSON read through JsonHelper as an array of
                            // DeckData, and only its first element is checked.
                            DeckData userDeckClass = JsonHelper.FromJson<DeckData>((kvp.Value).account_deck_cardlist)[0];
                            if (userDeckClass.ids.Length != 0) {
                                (kvp.Value).account_deck_valid = "0";
                            }
                        }

                        // Shared cards are fetched again after each set is added, so the flags are
                        // applied to definitions from every set loaded so far; a connection error
                        // shows the failure text and sets loadFailed.
                        shareIsLoaded = false;
                        splashText.text = "Getting shared cards...";
                        SendWebServerMessage("GETSHAREDCARDS", null, GetSharedCardsCallback, () => { splashText.text = "Connection failed..."; loadFailed = true; });
                        while (!shareIsLoaded && !loadFailed) {
                            yield return new WaitForSeconds(0.1f);
                        }
                        // Set even when loadFailed ended the wait; ServerInitCoroutine's
                        // loadFailed check then decides whether start-up goes on.
                        setIsLoaded = true;
                    }
                    else {
                        Debug.Log("Error: " + data);
                        splashText.text = "Invalid card set " + setID + "...";
                        loadFailed = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fetches the named strings CSV from the sets folder and passes it to cardStrings.ReadStrings;
    /// stringsLoaded or loadFailed tells ServerInitCoroutine the outcome.
    /// </summary>
    IEnumerator GetWebStringsLanguageRequest(string stringsFilename) {
        string uri = "https://" + webServer + "/app/sets/"+ stringsFilename + ".csv?" + UnityEngine.Random.Range(0, 10000000);
        using (UnityWebRequest webRequest = UnityWebRequest.Get(uri)) {
            if (DEVPLAY)
                webRequest.certificateHandler = new AcceptAllCertificatesSigned();

            // Request and wait for the desired page.
            yield return webRequest.SendWebRequest();

            if (webRequest.result == UnityWebRequest.Result.ConnectionError) {
                Debug.Log("Error: STRINGS " + webRequest.error);
                splashText.text = "Connection failed...";
                loadFailed = true;
            }
            else {
                string data = webRequest.downloadHandler.text;
                // The strings file is accepted only if it contains "INVALID,"; otherwise
                // loadFailed stops the start.
                if (data.Contains("INVALID,")) {
                    TextAsset cardStringsCSV = new TextAsset(data);
                    if (cardStringsCSV) {
                        cardStrings.ReadStrings(cardStringsCSV);
                        stringsLoaded = true;
                    }
                    else {
                        Debug.Log("Error: String Asset is NULL");
                    }
                }
                else {
                    Debug.Log("Error: " + data);
                    splashText.text = "Invalid strings file...";
                    loadFailed = true;
                }
            }
        }
    }

    /// <summary>
    /// Switches from lobby to game view: turns off post-processing on the UI camera, shows the game
    /// screen, background and view, and hides the wait and lobby screens.
    /// </summary>
    public void GameInit() {
        
        game.uiCamera.GetComponent<UniversalAdditionalCameraData>().renderPostProcessing = false;
        gameScreen.SetActive(true);
        backgroundGameUI.SetActive(true);
        gameView.SetActive(true);
        waitScreen.gameObject.SetActive(false);
        lobbyScreen.gameObject.SetActive(false);
    }

    /// <summary>
    /// Opens a page for getting a newer build, chosen by the checkpoint's platform code: "7" with
    /// STEAMBUILD opens the store page, "5" and "1" open nothing, and any other code opens the
    /// download page on webServer.
    /// </summary>
    public void UpdateAppButton() {
        string platform = checkpoint.GetPlatform();
        if(platform != "5" && platform != "1") {
            if (platform == "7" && STEAMBUILD) {
                //Steam store page
                Application.OpenURL(string.Format("https://store.steampowered.com/app/2599920/"));
                return;
            }
            //Download page
            Application.OpenURL(string.Format("https://" + webServer + "/download.php"));
        }
    }

    //Check Notifications
    public void Update() {

        // Recomputed every frame, so the notice follows webVersion as soon as the version request
        // stores it.
        if(webVersion > VERSIONID) {
            newVersionNotif.SetActive(true);
        }
        else {
            newVersionNotif.SetActive(false);
        }

        // Only one connection message shows: no internet takes priority, then a logged-in player
        // whose checkpoint has no sync connection; otherwise the notice is hidden.
        if (!internetConnection) {
            connectionNotif.GetComponent<TextMeshProUGUI>().text = "No Internet Connection...";
            connectionNotif.SetActive(true);
        }
        else if(internetConnection && loggedIn && !checkpoint.syncConnect) {
            connectionNotif.GetComponent<TextMeshProUGUI>().text = "Trying to connect to notification server...";
            connectionNotif.SetActive(true);
        } else {
            connectionNotif.SetActive(false);
        }

        // The missing-key notice is only ever hidden here: once the checkpoint holds a private
        // key, or PlayerPrefs has one stored under "PrivateKey" plus the encoded public key whose
        // value is neither empty nor "0".
        if(noPrivKeyNotif.activeSelf) {
            if (checkpoint.playerPrivateKey != "") {
                noPrivKeyNotif.SetActive(false);
            }
            if (checkpoint.playerPublicKey != "") {
                string privKeyKey = "PrivateKey" + RCrypto.Encode(checkpoint.playerPublicKey);

                if (PlayerPrefs.HasKey(privKeyKey) && PlayerPrefs.GetString(privKeyKey) != "" && PlayerPrefs.GetString(privKeyKey) != "0") {
                    noPrivKeyNotif.SetActive(false);
                }
            }
        }

        eventNotif.SetActive(ongoingEvent);
        if(eventNotif.activeSelf || eventWaitPlayerScore.activeSelf || eventWaitOppScore.activeSelf || eventGameEndScore.activeSelf) {
            // Lerp with Time.deltaTime closes that fraction of the gap each frame; at 30 fps,
            // shown 1000 and target 1300 give about 1010 after one frame.
            eventScoreLerp = Mathf.Lerp(eventScoreLerp, (float)eventScore, Time.deltaTime);
            oppScoreLerp = (float)oppScore;
        }
    }

    /// <summary>
    /// Returns card info for a card id: 0 gives an empty CardInfo, otherwise the first loaded set
    /// with the id supplies the definition, which is cached in cardDefinitions and wrapped in a new
    /// CardInfo built from its cardInfo. An id in no loaded set gives an empty CardInfo, even if
    /// cached earlier.
    /// </summary>
    public CardInfo LoadCardID(uint setCardID) {

        if(setCardID == 0) {
            return new CardInfo();
        }

        bool found = false;
        for (int i = 0; i < allSets.Count; i++) {
            // Sets are searched in load order, so an id present in two sets is taken from the
            // earlier one.
            if (allSets[i].CardExists(setCardID)) {
                if (!cardDefinitions.ContainsKey(setCardID)) {
                    cardDefinitions.Add(setCardID, allSets[i].GetCard(setCardID));
                }
                found = true;
                break;
            }
        }
        if (found) {
            Card card = cardDefinitions[setCardID];
            if (card != null) {
                return new CardInfo(card.cardInfo);
            }
        }
        return new CardInfo();
    }

    /// <summary>
    /// Runs the same shutdown as the wantsToQuit hook; it does not itself quit the application.
    /// </summary>
    public void OnQuit() {
        WantsToQuit(); 
    }

    /// <summary>
    /// Sends DELETEACCOUNT with no reply callback and logs out at once, without waiting for the
    /// server.
    /// </summary>
    public void DeleteAccount() {
        
        string id = playerID.ToString();
        Dictionary<string, string> args = new Dictionary<string, string>();
        args.Add("id", id);
        SendWebServerMessage("DELETEACCOUNT", args, null);
        Logout();
    }

    /// <summary>
    /// Stops the checkpoint's server connection and clears its sync flags, puts the splash and
    /// account panel back waiting for a login, replaces the checkpoint data with a new RCheckPoint,
    /// and hides every game, lobby, deck and transfer screen.
    /// </summary>
    public void Logout() {

        checkpoint.StopServerConnection();
        checkpoint.syncInit = false;
        checkpoint.syncConnect = false;

        //Display Loading
        splashText.text = "Logging out...";
        splashScreen.gameObject.SetActive(true);
        accountScript.gameObject.SetActive(true);
        accountScript.waitForLogin = true;
        accountScript.Logout();

        checkpoint.checkpoint = new RCheckPoint();

        //Close All Scripts
        gameScreen.gameObject.SetActive(false);
        keyScreen.gameObject.SetActive(false);

        lobbyScreen.gameObject.SetActive(false);

        playScreen.gameObject.SetActive(false);
        // Clears the play screen's initialized flag along with hiding it.
        playScreen.GetComponent<PlayGameScript>().initialized = false;

        waitScreen.gameObject.SetActive(false);

        deckSelectScreen.gameObject.SetActive(false);
        deckBuilderScreen.gameObject.SetActive(false);
        collectionScreen.gameObject.SetActive(false);

        depositScreen.gameObject.SetActive(false);
        withdrawScreen.gameObject.SetActive(false);
        sendScreen.gameObject.SetActive(false);

    }

    /// <summary>
    /// Stores a checkpoint through BlockchainCheckPoint with both flags false and an empty string,
    /// then logs the last notification hash.
    /// </summary>
    public void OnBrowserClose() {
        checkpoint.BlockchainCheckPoint(false, false, "");
        Debug.Log("Saving Player Data " + checkpoint.checkpoint.lastNotificationHash);
        Debug.Log("Browser Close Callback");
    }

    /// <summary>
    /// Registered on Application.wantsToQuit and returns true on every path, so quitting is never
    /// cancelled. With no session id, or on a repeat call, it does nothing else; the first call
    /// with a session runs checkpoint.Shutdown, shows the logging-out splash and sets wantsToQuit.
    /// </summary>
    public bool WantsToQuit() {
        if (sessionId == "")
            return true;
        if (wantsToQuit)
            return true;
        checkpoint.Shutdown();
        //Display Loading
        splashText.text = "Logging out...";
        splashScreen.gameObject.SetActive(true);
        accountScript.gameObject.SetActive(true);
        accountScript.waitForLogin = true;
        wantsToQuit = true;
        return true;
    }

    /// <summary>
    /// Formats a duration as minutes:seconds, ignoring sign and truncating fractions: 125.7 gives
    /// "02:05", -61 gives "01:01", and 6000 gives "100:00".
    /// </summary>
    public string FormatTime(float time) {
        time = Mathf.Abs(time);
        int intTime = (int)time;
        int minutes = intTime / 60;
        int seconds = (int)(time - (60 * minutes));
        return string.Format("{0:00}:{1:00}", minutes, seconds);
    }

    /// <summary>
    /// Like SendWebServerMessage, but the uuids list is handed back unchanged with the reply so the
    /// caller can match it to its request.
    /// </summary>
    public void PendingWebServerMessage(string msg, Dictionary<string, string> args, List<string> uuids, Action<string, List<string>> callback) {
        StartCoroutine(PendingWebServerCoroutine(msg, args, uuids, callback));
    }

    IEnumerator PendingWebServerCoroutine(string cmd, Dictionary<string, string> args, List<string> uuids, Action<string, List<string>> callback) {
        List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
        formData.Add(new MultipartFormDataSection("msg", cmd));
  
        // The command travels as the "msg" field; arguments with an empty key or value are left
        // out of the form.
        if (args != null && args.Count > 0) {
            foreach (KeyValuePair<string, string> kvp in args) {
                if (!string.IsNullOrEmpty(kvp.Key) && !string.IsNullOrEmpty(kvp.Value))
                {
                    formData.Add(new MultipartFormDataSection(kvp.Key, kvp.Value));
                }
            }
        }

        string url = "https://" + webServer + "/app/reapersMsg.php";
        using (UnityWebRequest webRequest = UnityWebRequest.Post(url, formData)) {
            if (DEVPLAY)
                webRequest.certificateHandler = new AcceptAllCertificatesSigned();

            // Request and wait for the desired page.
            yield return webRequest.SendWebRequest();

            // On a connection error the callback is not called and nothing else reports it.
            if (webRequest.result == UnityWebRequest.Result.ConnectionError) {
                Debug.Log("Error: " + cmd + " with error " + webRequest.error);
            }
            else {
                string data = webRequest.downloadHandler.text.Trim();
                callback?.Invoke(data, uuids);
            }
        }
    }

    /// <summary>
    /// Starts a form POST of msg and args to the message endpoint; callback gets the trimmed reply,
    /// and failed, when given, runs on a connection error. Other failures such as an HTTP error
    /// status still reach callback with the response body.
    /// </summary>
    public void SendWebServerMessage(string msg, Dictionary<string, string> args, Action<string> callback, Action failed = null) {
        StartCoroutine(SendWebServerMessageCoroutine(msg, args, callback, failed));
    }

    IEnumerator SendWebServerMessageCoroutine(string cmd, Dictionary<string, string> args, Action<string> callback, Action failed) {
        List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
        formData.Add(new MultipartFormDataSection("msg", cmd));

        if (args != null && args.Count > 0) {
            foreach (KeyValuePair<string, string> kvp in args) {
                if (!string.IsNullOrEmpty(kvp.Key) && !string.IsNullOrEmpty(kvp.Value)) {
                    formData.Add(new MultipartFormDataSection(kvp.Key, kvp.Value));
                }
            }
        }

        string url = "https://" + webServer + "/app/reapersMsg.php";
        using (UnityWebRequest webRequest = UnityWebRequest.Post(url, formData)) {
            if (DEVPLAY)
                webRequest.certificateHandler = new AcceptAllCertificatesSigned();

            // Request and wait for the desired page.
            yield return webRequest.SendWebRequest();

            // On a connection error the callback is never called; failed is called instead, when
            // given.
            if (webRequest.result == UnityWebRequest.Result.ConnectionError) {
                Debug.Log("Error: " + cmd + " with error " + webRequest.error);
                failed?.Invoke();
            }
            else {
                string data = webRequest.downloadHandler.text.Trim();
                callback?.Invoke(data);
            }
        }
    }

    /// <summary>
    /// Splits text at its first newline into a line and the rest, always returning two elements.
    /// Example: "a:1\nb:2\nc" gives "a:1" and "b:2\nc"; text without a newline gives it and "";
    /// null or empty gives two empty strings.
    /// </summary>
    public static string[] GetLine(string text) {
        string[] lineSplit = new[] { string.Empty, string.Empty };
        if (text == null || text == "") return lineSplit;
        var split = text.Split(new[] { '\n' }, 2); //first '\n' only
        if (split.Length > 0) lineSplit[0] = split[0];
        if (split.Length > 1) lineSplit[1] = split[1];
        return lineSplit;
    }

    /// <summary>
    /// Applies the server's shared-card list: an unreadable reply shows the error and sets
    /// loadFailed, otherwise all cached cards are first marked not shared and then each listed id
    /// is marked shared. Every path sets either shareIsLoaded or loadFailed, ending the wait in
    /// GetWebCardSetsRequest.
    /// </summary>
    public void GetSharedCardsCallback(string args) {
        SharedCardInfo[] sharedCardsArray = JsonHelper.FromJson<SharedCardInfo>(args);        

        if(sharedCardsArray == null) {
            splashText.text = "Invalid SharedCardInfo..."+ args;
            loadFailed = true;
            return;
        }

        // Make no cards shared until the server confirms them
        foreach(KeyValuePair<uint, Card> cardDefinition in cardDefinitions) {
            (cardDefinition.Value).cardInfo.shared = false;
        }

        for (int ii = 0; ii < sharedCardsArray.Length; ii++) {
            // LoadCardID puts the definition into the cache first; ids that are 0 or in no loaded
            // set are passed over.
            LoadCardID(sharedCardsArray[ii].card_id);
            if (sharedCardsArray[ii].card_id != 0) {
                if (cardDefinitions.ContainsKey(sharedCardsArray[ii].card_id)) {
                    cardDefinitions[sharedCardsArray[ii].card_id].cardInfo.shared = true;
                }
            }
        }
        
        shareIsLoaded = true;
    }

    /// <summary>
    /// Divides by total + 1, so the bar never reaches the end: 3 of 3 gives 0.75, and a total of 0
    /// gives current itself. It does nothing while the lobby is hidden.
    /// </summary>
    public void UpdateSlider(int current, int total) {
        if (lobbyScreen.activeSelf) {
            lobbyScreen.GetComponent<LobbyScript>().syncSlider.value = (float)(current) / (float)(total + 1);
        }
    }

    public void ShowEvent() {
        eventPrizePopUp.SetActive(true);
    }

    /// <summary>
    /// Asks for the player's event score; force sends the request even when no event is known to be
    /// running.
    /// </summary>
    public void GetEventScore(bool force) {
        if (!force && ongoingEvent == false) {
            return; //No event
        }
        Dictionary<string, string> args = new Dictionary<string, string>();
        args.Add("pid", playerID.ToString());
        SendWebServerMessage("EVENTSCORE", args, UpdatePlayerScore);
    }

    /// <summary>
    /// A reply of the form EVENTSCORE:x:n sets eventScore to n and marks the event running; n that
    /// does not parse gives 0, and any other reply ends the event.
    /// </summary>
    public void UpdatePlayerScore(string data) {
        if (data.StartsWith("EVENTSCORE:")) {
            string[] splitData = data.Split(':');

            _ = int.TryParse(splitData[2], out int s);
            eventScore = s;
            ongoingEvent = true;
        } else {
            ongoingEvent = false;
        }
    }

    public void GetNews() {
        SendWebServerMessage("NEWS", null, NewsCallback);
    }

    /// <summary>
    /// Rebuilds the lobby news list from a JSON reply: clears the old items, adds one item per
    /// distinct news_id, and turns on the news notice when any item's id is above the checkpoint's
    /// lastNewsID.
    /// </summary>
    public void NewsCallback(string args) {
        LobbyScript lobby = lobbyScreen.GetComponent<LobbyScript>();
        // First delete existing items
        for (int ii = lobby.newsScrollView.transform.childCount-1; ii >= 0; ii--) {
            DestroyImmediate(lobby.newsScrollView.transform.GetChild(ii).gameObject);
        }

        List<Dictionary<string, string>> newsList = JsonHelper.FromJsonListDict(args);
        if (newsList == null || newsList.Count == 0) {
            Debug.Log("No news");
            return;
        }

        for (int ii = 0; ii < newsList.Count; ii++) {
            Dictionary<string, string> newsItem = newsList[ii];
            bool exists = false;
            // After the clear, the only children are items added earlier in this call, so this
            // check keeps an id repeated in one reply to a single entry; an id that does not parse
            // counts as 0.
            for (int jj=0; jj < lobby.newsScrollView.transform.childCount; jj++) {
                NewsItemScript newsClass = lobby.newsScrollView.transform.GetChild(jj).GetComponent<NewsItemScript>();
                uint newsID = 0;
                uint.TryParse(newsItem["news_id"], out newsID);
                if (newsClass.id == newsID) {
                    exists = true;
                    break;
                }
            }
            if (!exists) {
                NewsItemScript newItem = Instantiate(lobby.newsItemPrefab, lobby.newsScrollView.transform).GetComponent<NewsItemScript>();
                uint newsID = 0;
                uint.TryParse(newsItem["news_id"], out newsID);
                newItem.id = newsID;
                newItem.date.text = newsItem["news_date"];
                newItem.msg.text = newsItem["news_msg"];
                // One newer item is enough to turn on the news notice; this callback never turns
                // it off.
                if (checkpoint.checkpoint.lastNewsID < newItem.id) {
                    lobby.newsNotif.SetActive(true);
                }
            }
        }
    }
}

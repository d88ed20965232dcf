using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NativeWebSocket;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Slider = UnityEngine.UI.Slider;

public class GameScript : MonoBehaviour
{
    [FormerlySerializedAs("gameController")] public GameControllerScript gc;
    private Vector2 screenSize;
    public float sceneScale;
    public CanvasScaler canvasScaler;

    public bool replay;
    public ReplayScript replayScript;

    //Persistent data
    public bool reconnection;
    public bool connected;
    public Text connectedButton;
    WebSocket gameConnection;

    public string joinIPStr; //LobbyController.cs will set this
    public int joinPortStr; //LobbyController.cs will set this

    public bool waitingForConnection;
    public bool lostConnection;

    public bool destroySocket;
    public uint gameId;
    public string gameIp;
    public int gamePort;
    public bool gameEnded;
    public StreamWriter gameReplayWriter;
    public static string savedPartialStr;

    public Queue<MSG> queueReceiveMSG;

    public Text playerMessage;

    public GameObject menuPopup;
    public Slider musicVolumeSlider;
    public Slider sfxVolumeSlider;

    public TimelineScript timeline;
    public PlayerAppScript playerScript;
    public PlayerAppScript opponentScript;
    public List<RESSOURCELIST> playerReserve;
    public List<GameObject> reserveAdd;
    public Animator bgFX;

    public uint deckID;
    public uint nDeckCards;
    public List<DECKCARD> deckCards;
    public List<DECKCARDID> deck;
    public uint uniqueCardIDCounter;
    public bool raiseHand;
    public bool dragging;
    public Vector4 clampView;

    public List<uint> playableCards;
    public List<string> playableCardAbilityHashes;
    public List<uint> targetableCards;
    public bool browseChild;
    public List<uint> attackingCards;
    public List<uint> defendingCards;

    public string opponentName;
    public uint opponentID;
    public uint opponentAvatar;
    public List<RESSOURCELIST> opponentReserve;

    public MSG currentMsg;

    public GameObject cardPrefab;
    public GameObject textPrefab;
    public GameObject harvestPrefab;
    public GameObject spawnPrefab;
    public GameObject damagePrefab;
    public GameObject dmgFXPrefab;
    public GameObject worshipPrefab;
    public GameObject destroyPrefab;
    public int showWinEnding; //-1:draw, 0:lose, 1:win

    public GameObject orbExplosionPrefab;
    public GameObject arrowPrefab;

    public List<ArrowScript> currentArrows;
    public List<ArrowScript> targetArrows;
    public List<ArrowScript> opponentTargetArrows;
    public Camera gameCamera;
    public Animator gameCameraAnim;
    public Camera uiCamera;

    public Transform cardHoverPos;

    public GameObject choicePopUp;
    public ChoiceScript choicePopUpScript;

    public GameObject pilePopUp;
    public GameObject listCardPrefab;
    public GameObject pileParent;
    public List<GameObject> pileCards;
    public List<GameObject> refCardPile;

    public GameObject battlefieldZone;
    public GameObject battlefieldModPos;

    public GameObject largeCardPopup;
    public MultiCardUIScript largeCard;
    public CardScript largeCardBackup;
    public Toggle originalToggle;

    public GameObject endGamePopup;
    public GameObject endGameBG;
    public GameObject endGameVictory;
    public GameObject endGameDefeat;
    public GameObject endGameDraw;

    public bool allowSelection;
    public bool multiSelect;
    public PLAYZONE multiSelectZone;
    public CardScript currentCard;
    public bool waitForPay;

    public bool waitForTarget;
    public bool forceTarget;

    public bool waitForDamage;
    public bool waitForAttack;
    public bool damageResolve;

    public bool canEndPhaseNow;
    public GameObject confirmPopUp;

    public bool stepByStep;
    public GameObject passButton;
    public Text passButtonText;
    public GameObject stepByStepButton;

    public List<RESSOURCELIST> costToPay;
    public string costToPayString;
    public int costToPayMin;
    public int costToPayMax;
    public List<RESSOURCELIST> tmpPayCost;
    public GameObject payPopUp;
    public GameObject payCancel;
    public TextMeshProUGUI payButtonText;
    public GameObject payWildcardPopUp;
    public int wildcardValue;
    public Text payWildcardText;

    public List<Sprite> phaseSprites;

    public int innerPhaseCount;
    public Text innerPhaseCountText;
    public int nTurn;
    public Text turnText;
    public float startTime;
    public Text gameTimeText;

    public ParticleAttractorScript particleScript;
    public GameObject uiBlockingPlane;
    public Transform cardPayPos;

    public Toggle autoPassButton;
    public int nPasses;
    public StackScript stack;

    //Chat and abandon logic
    public Toggle chatToggle;
    public InputField chatInput;
    public GameObject chatHistory;
    public GameObject chatTextPrefab;
    public Toggle abandonToggle;

    public float lastHoverMsg;
    public float lastHoverMsgDelay;
    public float lastHoverMsgTime;
    public bool lastHoverMsgOn;

    public float lastChatMsg;
    public float lastChatMsgDelay;
    public float lastChatMsgTime;

    public TutorialScript tutorial;

    public InputAction mouse;
    public bool mouseBlockPlacement;

    public void Awake()
    {
        tutorial.gameObject.SetActive(true);
        sceneScale = 1f;
        canvasScaler.scaleFactor = sceneScale;

        nTurn = 0;
        startTime = Time.time;

        gameId = 0;
        showWinEnding = -2;
        connected = false;
        waitingForConnection = false;
        lostConnection = false;
        destroySocket = false;

        queueReceiveMSG = new Queue<MSG>();

        currentMsg = new MSG();
        currentMsg.msgId = MSGID.INVALID;
        raiseHand = true;
        dragging = false;

        playableCards = new List<uint>();
        playableCardAbilityHashes = new List<string>();
        attackingCards = new List<uint>();
        defendingCards = new List<uint>();
        browseChild = false;

        allowSelection = false;
        multiSelect = false;
        multiSelectZone = PLAYZONE.INVALID;

        forceTarget = false;
        waitForPay = false;
        waitForTarget = false;
        waitForDamage = false;
        waitForAttack = false;
        damageResolve = false;

        currentArrows = new List<ArrowScript>();
        targetArrows = new List<ArrowScript>();
        opponentTargetArrows = new List<ArrowScript>();
        choicePopUp.SetActive(false);

        playerReserve = new List<RESSOURCELIST>();
        opponentReserve = new List<RESSOURCELIST>();
        for (int i = 0; i <= 5; i++)
        {
            RESSOURCELIST ressourceList = new RESSOURCELIST();
            ressourceList.wildcard = false;
            ressourceList.type = (RESSOURCE)i;
            ressourceList.multiplier = 0;
            playerReserve.Add(ressourceList);
            opponentReserve.Add(ressourceList);
        }

        costToPay = new List<RESSOURCELIST>();
        opponentID = 0;
        screenSize = new Vector2(Screen.width, Screen.height);
        lastHoverMsg = 0f;
        lastHoverMsgDelay = 1f;
        lastHoverMsgTime = Time.time;
        lastHoverMsgOn = false;

        lastChatMsg = 0f;
        lastChatMsgDelay = 1f;
        lastChatMsgTime = Time.time;

        mouse = gc.gameObject.GetComponent<PlayerInput>().actions.FindAction("Point");
    }

    // Start is called before the first frame update
    public void Start()
    {
        Init(true);
    }

    public void FailedReconnect()
    {
        if (!reconnection) return;
        Debug.Log("Reconnection attempt failed, this must be a dead game...");
        reconnection = false;
        gameEnded = true;

        gc.lobbyScreen.SetActive(true);
        gc.playScreen.SetActive(false);
        gc.gameScreen.SetActive(false);
        gc.gameView.SetActive(false);
    }


    public void SetMusicVolume()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        gc.musicVolume = musicVolumeSlider.value;
        PlayerPrefs.SetFloat("MusicVolume", musicVolumeSlider.value);
        PlayerPrefs.Save();
        gc.audioControl.SetVolume();
    }

    public void SetSfxVolume()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        gc.sfxVolume = sfxVolumeSlider.value;
        PlayerPrefs.SetFloat("SFXVolume", gc.sfxVolume);
        PlayerPrefs.Save();
        gc.audioControl.AddSfx(SFX.HITSMALL, true, Vector3.zero);
    }


    public void Init(bool initCards = false)
    {
        gc.SyncVolumes();
        gc.audioControl.ChangeSong(SONG.AMBIENTGAME, true);

        UnityEngine.Random.InitState((int)System.DateTime.Now.Ticks);
        uniqueCardIDCounter = Convert.ToUInt32(UnityEngine.Random.Range(0, 65000));
        bgFX.SetBool("Reaper", false);

        CameraShake(false);
        startTime = Time.time;
        gameTimeText.text = "";
        menuPopup.SetActive(false);
        HideEndGame();
        showWinEnding = -2;
        largeCardPopup.SetActive(false);
        playerScript.UpdatePlayerName(gc.playerName);

        playerScript.timerChance = 3;
        playerScript.timerLeft = 60;

        opponentScript.timerChance = 3;
        opponentScript.timerLeft = 60;


        if (reconnection)
        {
            playerMessage.text = "Reconnecting...";
        }
        else
        {
            playerMessage.text = "Waiting for opponent...";
        }

        playerMessage.gameObject.SetActive(true);


        stepByStep = false;
        passButton.SetActive(true);
        passButtonText.text = "Pass";
        autoPassButton.gameObject.SetActive(true);
        stepByStepButton.SetActive(false);


        confirmPopUp.SetActive(false);
        payPopUp.SetActive(false);
        waitForPay = false;
        payWildcardPopUp.SetActive(false);
        choicePopUp.SetActive(false);
        pilePopUp.SetActive(false);

        abandonToggle.isOn = false;
        chatToggle.isOn = false;
        chatInput.gameObject.SetActive(false);
        chatInput.placeholder.GetComponent<Text>().text = "";

        playerScript.UpdatePlayerReserve(playerReserve, playerReserve);
        opponentScript.UpdatePlayerReserve(opponentReserve, opponentReserve);
    }


    public void ReplayStart()
    {
        if (gameReplayWriter != null && gameReplayWriter.BaseStream != null)
        {
            gameReplayWriter.Close();
            gameReplayWriter.Dispose();
        }

        string targetFolder = Application.persistentDataPath + "/history";
        string gameFilename = gc.playerName + ";" + gameId.ToString() + ".replay";
        string gameReplayPath = targetFolder + "/" + gameFilename;
        Directory.CreateDirectory(targetFolder);
        if (File.Exists(gameReplayPath))
        {
            gameReplayWriter = new StreamWriter(gameReplayPath, append: true);
        }
        else
        {
            gameReplayWriter = new StreamWriter(gameReplayPath, append: false);
        }
    }

    public void ReplayWrite(bool input, MSG msg)
    {
        if (msg.msgId == MSGID.CARDHOVER || msg.msgId == MSGID.STACKSTEP || msg.msgId == MSGID.MEGACOMMAND) return;

        if (gameReplayWriter == null || gameReplayWriter.BaseStream == null) return;
        string arrow = "Input";
        if (!input) arrow = "Output";

        string t = gc.FormatTime(Time.time - startTime);
        string exStr = "";

        if (msg.expected != null)
        {
            for (int i = 0; i < msg.expected.Count; i++)
            {
                exStr += "\"" + msg.expected[i] + "\"";

                if (i < (msg.expected.Count - 1))
                {
                    exStr += ",";
                }
            }
        }

        string argsStr = msg.args;
        if (msg.msgId == MSGID.GAMESTART)
        {
            argsStr += ";" + gameId.ToString() + ";" + gc.playerID.ToString() + ";" + gc.playerName + ";" + opponentID.ToString() + ";" + opponentName;
        }

        string jsonObj = "{";
        jsonObj += "\"msgId\":\"" + msg.msgId + "\",";
        jsonObj += "\"args\":\"" + argsStr.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\",";
        jsonObj += "\"expected\":[" + exStr + "]";
        jsonObj += "}";

        gameReplayWriter.WriteLine(t + ";" + arrow + ";" + jsonObj);
    }

    public void ReplayStop()
    {
        if (gameReplayWriter != null && gameReplayWriter.BaseStream != null)
        {
            gameReplayWriter.Close();
        }
    }

    public async void StopSocket(bool ingame=true)
    {
        connected = false;
        destroySocket = true;
        if (gameConnection != null && gameConnection.State == WebSocketState.Open)
        {
            await gameConnection.Close();
        }

        gameConnection = null;
        connected = false;
    }

    void OnDestroy()
    {
        // In case the application closes unexpectedly
        if (gameReplayWriter != null)
        {
            gameReplayWriter.Dispose();
        }
    }

    public void OnDisable()
    {
        StopSocket(false);
    }


    public async void ListenForData()
    {
        string finalIP = "wss://" + gc.game.joinIPStr + ":" + joinPortStr.ToString() + "/game/";
        gameConnection = WebSocketFactory.CreateInstance(finalIP);

        gameConnection.OnOpen += () =>
        {
            if (gameConnection == null)
            {
                Debug.Log("gameConnection IS NULL!!!!!!!!!!!!!!!!!!!!!!!!!! You probably deleted it upon connecting...");
                return;
            }
            gameConnection.Send(Encoding.UTF8.GetBytes("PLAYERID " + gc.playerID.ToString() + " " + gc.playerVerify));
            connected = true;
        };

        gameConnection.OnMessage += (bytes) =>
        {
            List<MSG> NewMsg = StringToMSG(System.Text.Encoding.UTF8.GetString(bytes));
            for (int i = 0; i < NewMsg.Count; i++)
            {
                ReplayWrite(true, NewMsg[i]);
                queueReceiveMSG.Enqueue(NewMsg[i]);
            }
        };

        gameConnection.OnError += (errMsg) =>
        {
            Debug.Log("Socket exception: " + "wss://" + gc.game.joinIPStr + ":" + joinPortStr.ToString() + "/game/ Error: " + errMsg);
            FailedReconnect();
            waitingForConnection = false;
            lostConnection = true;
            connected = false;
            gameConnection = null;
        };

        gameConnection.OnClose += (code) =>
        {
            Debug.Log("The game connection was terminated by the server.");
            waitingForConnection = false;
            lostConnection = true;
            connected = false;
            gameConnection = null;
        };

        await gameConnection.Connect();
    }

    public static byte[] MSGToByteArray(MSG obj)
    {
        string jsonstr = UnityEngine.JsonUtility.ToJson(obj) + "<NRSPLIT>";
        return System.Text.Encoding.UTF8.GetBytes(jsonstr);
    }

    public static List<MSG> StringToMSG(string buffer)
    {
        string recvMsg = savedPartialStr + buffer;
        savedPartialStr = "";


        //keep an incomplete trailing message for the next buffer
        string[] multiMessage = recvMsg.Split(new[] { "<NRSPLIT>" }, StringSplitOptions.None);
        if (multiMessage.Length > 0 && multiMessage[multiMessage.Length - 1] != "")
        {
            savedPartialStr = multiMessage[multiMessage.Length - 1];
            multiMessage[multiMessage.Length - 1] = "";
        }

        List<MSG> msgOut = new List<MSG>();
        for (int i = 0; i < multiMessage.Length; i++)
        {
            if (multiMessage[i] == "") continue;

            MSGSTRING strin = UnityEngine.JsonUtility.FromJson<MSGSTRING>(multiMessage[i]);
            MSG tmp = new MSG();
            tmp.msgId = (MSGID)Enum.Parse(typeof(MSGID), strin.msgId);
            tmp.args = strin.args;
            tmp.expected = new List<MSGID>();
            for (int j = 0; j < strin.expected.Count; j++)
            {
                tmp.expected.Add((MSGID)Enum.Parse(typeof(MSGID), strin.expected[j]));
            }

            if (strin.helper == null || strin.helper == "")
            {
                tmp.helper = "";
            }
            else
            {
                tmp.helper = strin.helper;
            }

            msgOut.Add(tmp);
        }

        return msgOut;
    }


    public async void CloseGameConnection()
    {
        if (gameConnection != null) await gameConnection.Close();
        Debug.Log("HERE");
        gameConnection = null;
    }


    public void SendServerMessages(MSG msgToSend)
    {
        if (replay) return;
        if (gameConnection != null)
        {
            if (gameConnection.State != WebSocketState.Open)
            {
                connected = false;
                lostConnection = true;
                CloseGameConnection();
                return;
            }

            byte[] jsonstrInByte = MSGToByteArray(msgToSend);
            ReplayWrite(false, msgToSend);
            gameConnection.Send(jsonstrInByte);
        }
    }

    // Update is called once per frame
    public void Update()
    {
        #if !UNITY_WEBGL || UNITY_EDITOR
        if (connected && gameConnection != null)
        {
            gameConnection.DispatchMessageQueue();
        }
        #endif

        //Display turn and inner phase
        turnText.text = (nTurn + 1).ToString();
        innerPhaseCountText.text = nPasses.ToString();

        if (connected || (waitingForConnection))
        {
            //take care of the new queue
            if (queueReceiveMSG.Count > 0)
            {
                ReceiveServerMessage(queueReceiveMSG.Dequeue());
            }

            //Display game time
            float t = Time.time - startTime;
            gameTimeText.text = gc.FormatTime(t);
        }
        else if (lostConnection && !gameEnded) //Lost connection
        {
            if (showWinEnding == -2)
            {
                Debug.Log("Lost Connection, do something to reconnect");
                lostConnection = false;

                EndGame();

                uiCamera.GetComponent<UniversalAdditionalCameraData>().renderPostProcessing = true;
                gc.playScreen.GetComponent<PlayGameScript>().Init(); //showplaybutton
                gc.playScreen.SetActive(true);
                gc.gameScreen.SetActive(false);
                gc.backgroundGameUI.SetActive(false);
                gc.gameView.SetActive(false);
                gc.audioControl.FadeOut();
                return;
            }
        }

        playerScript.drawPos.GetComponent<BoxCollider>().enabled = dragging;
        playerScript.junkPos.GetComponent<BoxCollider>().enabled = dragging;
        playerScript.discardPos.GetComponent<BoxCollider>().enabled = dragging;
        playerScript.handPos.GetComponent<BoxCollider>().enabled = dragging;

        if (!(choicePopUp.activeSelf || menuPopup.activeSelf || endGamePopup.activeSelf || largeCardPopup.activeSelf))
        {
            uiBlockingPlane.SetActive(false);
        }
        else
        {
            uiBlockingPlane.SetActive(true);
        }

        if (endGamePopup.activeSelf)
        {
            if (gc.gameFormat == GAMEFORMAT.STANDARD)
            {
                gc.eventGameEndScore.SetActive(gc.ongoingEvent);
            }
            else
            {
                gc.eventGameEndScore.SetActive(false);
            }
        }

        if (timeline.currentPhase >= PHASEID.STARTGAME && timeline.currentPhase <= PHASEID.PLAYEND)
        {
            if (mouse.ReadValue<Vector2>().y < (Screen.height / 3f))
            {
                mouseBlockPlacement = true;
            }
            else
            {
                mouseBlockPlacement = false;
            }
        }
        else
        {
            mouseBlockPlacement = false;
        }

        Vector3 screenPos = gameCamera.WorldToScreenPoint(battlefieldModPos.transform.position);
        screenPos.z = Vector3.Distance(gameCamera.transform.position, Vector3.up * 0.1f);
        // convert it to world point
        battlefieldZone.transform.position = gameCamera.ScreenToWorldPoint(screenPos);
    }

    public void OnStepEvent()
    {
        if (!connected) return;

        if (stepByStep == true)
        {
            stepByStep = false;
            autoPassButton.isOn = false;
            autoPassButton.gameObject.SetActive(true);
            stepByStepButton.SetActive(false);
            //step by step was on and now off, which means a pass may have been waiting for 

            if (passButton.activeSelf && currentMsg.msgId == MSGID.STACKSTEP)
            {
                StackStepProceed();
                passButton.SetActive(false);
            }
        }
        else
        {
            stepByStep = true;
            autoPassButton.isOn = false;
            autoPassButton.gameObject.SetActive(false);
            stepByStepButton.SetActive(true);
            if (currentMsg.msgId == MSGID.STACKSTEP)
            {
                passButton.SetActive(true);
            }
        }
    }

    public void OnCancelEvent()
    {
        if (largeCardPopup.activeSelf)
        {
            HideCardPopup();
            return;
        }

        if (pilePopUp.activeSelf)
        {
            HidePilePopup();
            return;
        }

        if (endGamePopup.activeSelf)
        {
            CloseGame();
            return;
        }

        if (replay)
        {
            replayScript.Close();
            return;
        }

        if (menuPopup.activeSelf)
        {
            CloseMenu();
            return;
        }

        if (playerScript.reserve.serverCostString != "" || costToPayString != "")
        {
            CancelPayCost();
            return;
        }

        if (confirmPopUp.activeSelf)
        {
            CancelButton();
            return;
        }

        if (currentMsg.expected == null || currentMsg.expected.Count == 0)
        {
            SendServerMessage(MSGID.CANCEL, "");
        }
    }

    public void ReceiveServerMessage(MSG msg)
    {
        if (msg.msgId != MSGID.FORCE)
        {
            if (msg.msgId < MSGID.ENDDUMMY)
            {
                currentMsg = msg;
                if (gc.DEVPLAY)
                {
                    playerScript.timerLeft = 300;
                }
                else
                {
                    playerScript.timerLeft = 30;
                }

                opponentScript.timerLeft = 30;
            }

            ProcessMessage(msg);
        }
    }

    public void SendServerMessage(MSGID msgId, string args)
    {
        if (replay) return;
        if (msgId > MSGID.ENDDUMMY)
        {
            //sends message on it's own
            //Spam control
            if (msgId == MSGID.CARDHOVER)
            {
                lastHoverMsg = Time.time - lastHoverMsgTime;
                if (lastHoverMsg > lastHoverMsgDelay)
                {
                    string[] splitArray = args.Split(' ');
                    if (splitArray[1] == "1")
                    {
                        lastHoverMsgOn = true;
                        lastHoverMsgTime = Time.time;
                    }
                    else if (lastHoverMsgOn && (splitArray[1] == "0"))
                    {
                        lastHoverMsgOn = false;
                    }
                }
                else if (lastHoverMsgOn && (
                         args.Split(' ')[1] == "0"))
                {
                    lastHoverMsgOn = false;
                }
                else
                {
                    return;
                }
            }

            else if (msgId == MSGID.CHATMSG)
            {
                lastChatMsg = Time.time - lastChatMsgTime;
                if (lastChatMsg > lastChatMsgDelay)
                {
                    lastChatMsgTime = Time.time;
                }
                else
                {
                    ChatReceive("***Too fast***", false);
                    return;
                }
            }


            MSG msg = new MSG();
            msg.msgId = msgId;
            msg.args = args;
            msg.expected = null;
            SendServerMessages(msg);
        }
        else if (currentMsg.expected != null && currentMsg.expected.Contains(msgId))
        {
            HideHelperMsg();

            MSG msg = new MSG();
            msg.msgId = msgId;
            msg.args = args;
            msg.expected = null;
            SendServerMessages(msg);
        }
        else
        {
            if (currentMsg.expected != null && currentMsg.expected.Count != 0)
            {
                string exp = "";
                for (int i = 0; i < currentMsg.expected.Count; i++)
                {
                    exp += currentMsg.expected[i].ToString() + " ";
                }
            }
        }
    }

    public void ProcessMessage(MSG msg)
    {
        switch (msg.msgId)
        {
            case MSGID.GAMESTART:
                gameEnded = false;
                connected = true;
                waitingForConnection = false;
                WhoGoesFirst(UInt32.Parse(msg.args));
                tutorial.ShowPopUp(TUTORIAL.TRANSFORM);
                break;
            case MSGID.MEGACOMMAND:
                RebuildGame(msg.args);
                break;
            case MSGID.CREATEDECK:
            case MSGID.CREATEOPDECK:
                string[] split = msg.args.Split(','); //each card deckid separated by a comma
                int pileOffset = 0;
                for (int i = 0; i < split.Length; i++)
                {
                    uint deckCardID = System.Convert.ToUInt32(split[i]);
                    if (FindCard(deckCardID) == null)
                    {
                        CardScript tmpCard;
                        if (msg.msgId == MSGID.CREATEDECK)
                        {
                            tmpCard = CreatePlayerCard(deckCardID);
                        }
                        else
                        {
                            tmpCard = CreateOpponentCard(deckCardID);
                        }

                        tmpCard.state.revealed = false;
                        tmpCard.state.known = false;
                        tmpCard.state.tap = false;
                        tmpCard.state.pileIndex = pileOffset;
                        pileOffset++;
                    }
                    else //ERROR
                    {
                        Debug.Log("Card " + deckCardID + " already exists?");
                        continue;
                    }
                }

                break;
            case MSGID.READY:
                SendServerMessage(MSGID.READY, "");
                break;
            case MSGID.PICKCOLOR:
                PickColor(msg.args);
                break;
            case MSGID.SELECTACTION:
                SelectAction(MSGID.SELECTACTION, msg.args);
                break;
            case MSGID.SELECTCARD:
                SelectCard(msg.args);
                break;
            case MSGID.TAKEACTION:
                for (int i = 0; i < playerScript.allCards.Count; i++)
                {
                    playerScript.allCards[i].stack = false;
                }

                for (int i = 0; i < opponentScript.allCards.Count; i++)
                {
                    opponentScript.allCards[i].stack = false;
                }

                if (autoPassButton.isOn)
                {
                    PassButton();
                    break;
                }

                StopSelection();
                playerScript.UpdatePlayerReserve(playerReserve, playerReserve);

                string[] split2 = msg.args.Split(' ');
                for (int i = 0; i < split2.Length; i++)
                {
                    if (split2[i] == "") continue;
                    string[] split3 = split2[i].Split(':');
                    playableCards.Add(System.Convert.ToUInt32(split3[0]));
                    playableCardAbilityHashes.Add(split3[1]);
                }
                
                tutorial.ShowPopUp(TUTORIAL.PLAY);


                break;
            case MSGID.PICKATTACKERS:
                if (autoPassButton.isOn)
                {
                    PassButton();
                    break;
                }

                StopSelection();

                string[] split4 = msg.args.Split(' ');
                int attackingPlayer = int.Parse(split4[0]);

                for (int i = 1; i < split4.Length; i++)
                {
                    if (split4[i] == "") continue;
                    string[] split5 = split4[i].Split(':');
                    if (attackingPlayer == 0)
                    {
                        attackingCards.Add(System.Convert.ToUInt32(split5[0]));
                    }
                    else
                    {
                        defendingCards.Add(System.Convert.ToUInt32(split5[0]));
                    }
                }

                break;
            case MSGID.CARDMODIFYABILITY:
                CardModifyAbilities(msg.args);
                break;
            case MSGID.CARDREMOVEABILITY:
                CardRemoveAbilities(msg.args);
                break;

            case MSGID.REBUILD:
                RebuildOpponent(msg.args);
                break;

            case MSGID.PLAYERNAME:
                opponentScript.playerNameText.text = msg.args;
                break;

            case MSGID.PHASECHANGE:
                playerMessage.text = "";
                playerMessage.gameObject.SetActive(false);
                StopSelection();
                string[] split7 = msg.args.Split(' ');
                PHASEID newPhase = (PHASEID)int.Parse(split7[0]);
                uint activePlayer = System.Convert.ToUInt32(split7[1]);
                uint priorityPlayer = System.Convert.ToUInt32(split7[2]);
                nPasses = int.Parse(split7[3]);

                timeline.currentPhase = newPhase;

                //reset passes for AUTO pass
                if (newPhase == PHASEID.TURNEND)
                {
                    autoPassButton.isOn = false;
                    DestroyAllArrows(false);
                    nTurn++;
                }

                stack.Clear();

                if (newPhase == PHASEID.HARVESTSTART)
                {
                    tutorial.ShowPopUp(TUTORIAL.HARVEST);
                }

                bool b_activePlayer = false;
                if (activePlayer == gc.playerID)
                {
                    b_activePlayer = true;
                }

                timeline.playerActive = b_activePlayer;

                bool b_priorityPlayer = false;
                if (priorityPlayer == gc.playerID)
                {
                    b_priorityPlayer = true;
                }

                timeline.playerPriority = b_priorityPlayer;

                break;

            case MSGID.COUNTERS:
                RebuildCounters(msg.args);
                break;

            case MSGID.RESULTWIN:
                StopSelection();

                showWinEnding = 1;
                for (int i = 0; i < opponentScript.allCards.Count; i++)
                {
                    CardScript cs = opponentScript.allCards[i];

                    if (cs.info.categoryID == TYPE.Orb && cs.state.zone != PLAYZONE.EXILE)
                    {
                        OrbExplosionFX(cs.gameObject.transform);
                        break;
                    }

                    if (cs.info.categoryID == TYPE.Reaper && cs.state.zone != PLAYZONE.EXILE)
                    {
                        OrbExplosionFX(cs.gameObject.transform);
                        break;
                    }
                }

                break;
            case MSGID.RESULTLOST:
                StopSelection();
                showWinEnding = 0;
                for (int i = 0; i < playerScript.allCards.Count; i++)
                {
                    CardScript cs = playerScript.allCards[i];

                    if (cs.info.categoryID == TYPE.Orb && cs.state.zone != PLAYZONE.EXILE)
                    {
                        OrbExplosionFX(cs.gameObject.transform);
                        break;
                    }

                    if (cs.info.categoryID == TYPE.Reaper && cs.state.zone != PLAYZONE.EXILE)
                    {
                        OrbExplosionFX(cs.gameObject.transform);
                        break;
                    }
                }

                break;
            case MSGID.RESULTDRAW:
                StopSelection();
                showWinEnding = -1;
                for (int i = 0; i < opponentScript.allCards.Count; i++)
                {
                    CardScript cs = opponentScript.allCards[i];

                    if (cs.info.categoryID == TYPE.Orb && cs.state.zone != PLAYZONE.EXILE)
                    {
                        OrbExplosionFX(cs.gameObject.transform);
                        break;
                    }

                    if (cs.info.categoryID == TYPE.Reaper && cs.state.zone != PLAYZONE.EXILE)
                    {
                        OrbExplosionFX(cs.gameObject.transform);
                        break;
                    }
                }

                for (int i = 0; i < playerScript.allCards.Count; i++)
                {
                    CardScript cs = playerScript.allCards[i];

                    if (cs.info.categoryID == TYPE.Orb && cs.state.zone != PLAYZONE.EXILE)
                    {
                        OrbExplosionFX(cs.gameObject.transform);
                        break;
                    }

                    if (cs.info.categoryID == TYPE.Reaper && cs.state.zone != PLAYZONE.EXILE)
                    {
                        OrbExplosionFX(cs.gameObject.transform);
                        break;
                    }
                }

                break;

            case MSGID.HAND:
                HandCard(playerScript, msg.msgId, msg.args);
                break;
            case MSGID.CHANGEZONE:
            case MSGID.CHANGEZONEOP:
                ChangeCardZone(msg.args);
                break;
            case MSGID.DAMAGEEND:
                DestroyAttackLines();
                break;
            case MSGID.PASS:
                StopSelection();
                break;
            case MSGID.CONFIRM:
                ConfirmResolve();
                break;
            case MSGID.PAY:
            case MSGID.PAYDEFAULT:
                bool forcePay = false;
                if (msg.msgId == MSGID.PAYDEFAULT)
                {
                    forcePay = true;
                }

                wildcardValue = 1;
                PayCost(msg.args, forcePay);
                break;
            case MSGID.RESERVE:
            case MSGID.RESERVEOP:
                if (msg.msgId == MSGID.RESERVE)
                {
                    UpdateReserve(playerScript, playerReserve, msg.args);
                }
                else
                {
                    UpdateReserve(opponentScript, opponentReserve, msg.args);
                }

                break;
            case MSGID.TARGET:
                StopSelection();
                string[] split8 = msg.args.Split(',');
                int panim1 = int.Parse(split8[0]);
                int panim2 = int.Parse(split8[1]);
                currentCard = FindCard(System.Convert.ToUInt32(split8[2]));
                if (currentCard) currentCard.OnPointerExit(null);

                for (int i = 3; i < split8.Length; i++)
                {
                    if (split8[i] == "") continue;
                    uint t = System.Convert.ToUInt32(split8[i]);
                    if (FindCard(t) != null)
                    {
                        targetableCards.Add(t);
                    }
                }

                if (msg.expected.Contains(MSGID.CANCEL))
                {
                    SelectTarget(playerScript, false);
                }
                else
                {
                    SelectTarget(playerScript, true);
                }

                break;
            case MSGID.TARGETADD:
            case MSGID.TARGETDEL:
                PickTarget(msg);
                break;
            case MSGID.CANCEL:
                MSGID cmsg = (MSGID)int.Parse(msg.args);
                if (cmsg == MSGID.PAY)
                {
                    CancelPayCost();
                }
                else if (cmsg == MSGID.TARGET)
                {
                    CancelTarget();
                }

                canvasScaler.GetComponent<Canvas>().sortingOrder = 7;
                choicePopUp.gameObject.SetActive(false);
                choicePopUpScript.Init();

                confirmPopUp.SetActive(false);

                if (!replay)
                {
                    gc.audioControl.AddSfx(SFX.TIMEOUT, true, timeline.transform.position);
                }

                break;

            case MSGID.DAMAGECARD:
                DamageCard(msg.args);
                break;
            case MSGID.CARDADVANCE:
                CardAdvance(msg.args);
                break;
            case MSGID.CARDATTACK:
                CardAttack(msg.args);
                break;
            case MSGID.CARDRIPOSTE:
                CardRiposte(msg.args);
                break;
            case MSGID.HARVESTCARD:
                ShowCardHarvest(msg.args);
                break;
            case MSGID.DESTROYCARD:
                DestroyCard(msg.args);
                break;
            case MSGID.ERROR:
                Debug.Log("ERROR, redoing previous message " + currentMsg.msgId);
                ProcessMessage(currentMsg);
                break;
            case MSGID.CARDTAP:
                TapCard(msg.args);
                break;
            case MSGID.CARDHOVER:
                HoverCard(msg.args);
                break;
            case MSGID.CARDFLIP:
                FlipCard(msg.args);
                break;
            case MSGID.CARDTURN:
                TurnCard(msg.args);
                break;
            case MSGID.CARDUPDATE:
                CardUpdate(msg.args);
                break;
            case MSGID.ARROWCREATE:
                CreateArrows(msg.args); //Used in BATTLE, ABILITY_STACK or STACKING PHASE
                break;
            case MSGID.ARROWATTACK:
                OpponentAttackTargets(msg.args);
                break;
            case MSGID.ARROWREVERSE:
                ReverseAttackTargets(msg.args);
                break;
            case MSGID.ARROWDELETE:
                DeleteArrows(msg.args);
                break;
            case MSGID.TMPCOSTOP:
                ShowTmpCost(msg.args);
                break;
            case MSGID.PAYFX:
                SpawnFX(opponentScript.reserve.payFXPos.transform);
                break;
            case MSGID.HARVESTFX:
                HarvestEffect(msg.args);
                break;
            case MSGID.CARDCOUNTER:
                CardCounter(msg.args);
                break;
            case MSGID.CARDHARVESTPICK:
                CardHarvestCounter(msg.args);
                break;
            case MSGID.CARDHARVESTADD:
                AddHarvestToCard(msg.args);
                break;
            case MSGID.CARDCREATE:
                string[] split9 = msg.args.Split(';');
                uint newOwner = uint.Parse(split9[0]);
                uint newDeckCardID = uint.Parse(split9[1]);
                uint newCardSetID = uint.Parse(split9[2]);
                PLAYZONE newZone = (PLAYZONE)int.Parse(split9[3]);
                bool pawn = int.Parse(split9[4]) == 1 ? true : false;
                bool onstack = int.Parse(split9[5]) == 1 ? true : false;
                CreateCard(newOwner, newDeckCardID, newCardSetID, newZone, pawn, onstack);

                break;
            case MSGID.SHUFFLE:
            case MSGID.SHUFFLEOP:
                if (msg.msgId == MSGID.SHUFFLE)
                {
                    Shuffle(playerScript, msg.args);
                }
                else
                {
                    Shuffle(opponentScript, msg.args);
                }

                break;
            case MSGID.CARDATTACH:
                AttachOpponentCards(msg.args);
                break;
            case MSGID.CARDCOPY:
                CopyCard(msg.args);
                break;
            case MSGID.CARDWORSHIP:
                CardWorship(msg.args);
                break;
            case MSGID.STACKMESSAGE:
                StackMessage(msg.args);
                break;
            case MSGID.STACKSTEP:
                StackStep();
                break;
            case MSGID.SETTMPDAMAGE:
                AssignTmpDamage(msg.args);
                break;
            case MSGID.RESETTMPDAMAGE:
                ResetTmpDamage();
                break;
            case MSGID.SURVEIL:
                Surveil(msg.args);
                break;
            case MSGID.CHOICE:
                SelectChoice(msg.args, msg.expected);
                break;
            case MSGID.CHAT:
                Chat(msg.args);
                break;
            case MSGID.CHATMSG:
                ChatReceive(msg.args, true);
                break;
            case MSGID.TIMEOUT:
                TimeOut(msg.args);
                break;
            case MSGID.DISCONNECTED:
                Debug.Log("Opponent is disconnected...");
                gc.oppDisconnectNotif.SetActive(true);
                break;
            case MSGID.RECONNECTED:
                Debug.Log("Opponent has reconnected...");
                gc.oppDisconnectNotif.SetActive(false);
                break;
        }

        if (!replay)
        {
            ShowHelperMsg(msg.helper);
        }
    }

    public string ShowHelperMsg(string helper)
    {
        if (helper == "" || replay)
        {
            return "";
        }

        //card;ability
        var split = helper.Split(new char[] { ';' });
        if (split.Length != 2)
        {
            return "";
        }

        //get ability string
        string abilStr = split[0];

        ABILITY ability = gc.cardStrings.AbilityFromString(abilStr);
        int value = int.Parse(split[1]);

        if (!gc.cardStrings.str.ContainsKey(ability))
        {
            return "";
        }

        string subhelper = gc.cardStrings.str[ability].helper;
        if (subhelper == null)
        {
            return "";
        }

        string[] subhelperSplit = subhelper.Split(new char[] { ';' });
        if (value < 0 || value >= subhelperSplit.Length)
        {
            return "";
        }

        if (choicePopUpScript.gameObject.activeSelf)
        {
            choicePopUpScript.selectionText.text = subhelperSplit[value];
        }
        else
        {
            playerMessage.text = subhelperSplit[value];
            playerMessage.gameObject.SetActive(true);
        }
        
        return subhelperSplit[value];
    }

    public void HideHelperMsg()
    {
        if (replay) return;
        playerMessage.text = "";
        playerMessage.gameObject.SetActive(false);
    }


    public void RebuildGame(string args)
    {
        Debug.Log("Received a command to rebuild the entire board state");
        reconnection = false;
        string[] split = args.Split(';');
        int j = 0;
        opponentID = uint.Parse(split[j]);
        j++;
        opponentName = split[j];
        j++;
        opponentScript.UpdatePlayerName(opponentName);
        Chat(split[j]);
        j++;
        string startTimeStr = split[j];
        j++;
        startTime = Time.time - uint.Parse(startTimeStr);
        timeline.playerActive = uint.Parse(split[j]) == gc.playerID;
        j++;
        timeline.playerPriority = uint.Parse(split[j]) == gc.playerID;
        j++;
        timeline.currentPhase = (PHASEID)int.Parse(split[j]);
        j++;
        nTurn = int.Parse(split[j]);
        j++;
        nPasses = int.Parse(split[j]);
        j++;
        UpdateReserve(playerScript, playerReserve, split[j]);
        j++;
        UpdateReserve(opponentScript, opponentReserve, split[j]);
        j++;

        //rebuild cards
        List<CardScript> attachCards = new List<CardScript>();
        List<uint> attachParentID = new List<uint>();
        int cardSize = int.Parse(split[j]);
        j++;
        for (int i = 0; i < cardSize; i++)
        {
            uint _owner = uint.Parse(split[j]);
            j++;
            uint _currOwner = uint.Parse(split[j]);
            j++;
            uint _deckID = uint.Parse(split[j]);
            j++;
            uint _cardSetID = uint.Parse(split[j]);
            j++;
            int _level = int.Parse(split[j]);
            j++;
            PLAYZONE _zone = (PLAYZONE)int.Parse(split[j]);
            j++;
            bool _tap = int.Parse(split[j]) == 1;
            j++;
            WHO _who = (WHO)int.Parse(split[j]);
            j++;
            int _countValue = int.Parse(split[j]);
            j++;
            int _hp = int.Parse(split[j]);
            j++;
            int _tmpPow = int.Parse(split[j]);
            j++;
            RESSOURCE _harvestCounter = (RESSOURCE)int.Parse(split[j]);
            j++;
            int _pos = int.Parse(split[j]);
            j++;
            string _extraHarvestStr = split[j];
            j++;
            int _nWorship = int.Parse(split[j]);
            j++;
            int _convCost = int.Parse(split[j]);
            j++;
            string _treeCostStr = split[j];
            j++;
            string _treeHarvestStr = split[j];
            j++;
            int _treePower = int.Parse(split[j]);
            j++;
            bool _isPawn = int.Parse(split[j]) == 1;
            j++;
            uint _parentID = uint.Parse(split[j]); //0 if no parent
            j++;

            CardScript newCard = Instantiate<GameObject>(cardPrefab, null).GetComponent<CardScript>();
            newCard.boardPosition = new Vector3(0f, -1f, 0f);
            newCard.finalPosition = newCard.boardPosition;
            newCard.transform.position = newCard.boardPosition;
            newCard.boardRotation = Quaternion.identity * Quaternion.Euler(90f, 0f, 0f);
            newCard.transform.rotation = newCard.boardRotation;
            newCard.game = this;
            newCard.state.deckCardID = _deckID;
            newCard.info = gc.LoadCardID(_cardSetID);
            newCard.nft = new RNFT();
            newCard.nft.level = _level;
            newCard.state.owner = _owner;
            newCard.state.currentOwner = _currOwner;
            newCard.state.tap = _tap;
            newCard.counterValue = _countValue;
            newCard.damageCounterValue = _hp;
            newCard.tmpAttackPower = _tmpPow;
            newCard.harvestCounterValue = _harvestCounter;
            newCard.extraHarvest = ConverStringToList(_extraHarvestStr);
            newCard.state.nWorship = _nWorship;
            newCard.state.treeConvertedCost = _convCost;
            newCard.state.treeCost = ConverStringToList(_treeCostStr);
            newCard.state.treeHarvest = ConverStringToList(_treeHarvestStr);
            newCard.state.treePower = _treePower;

            if (_isPawn && !newCard.info.types.Contains(TYPE.Pawn))
            {
                newCard.info.types.Add(TYPE.Pawn);
            }

            if (_who == WHO.REVEALED || _who == WHO.HIDDEN)
            {
                newCard.state.revealed = true;
            }

            if (_who == WHO.REVEALED || _who == WHO.KNOWN)
            {
                newCard.state.known = true;
            }

            if (_currOwner == gc.playerID)
            {
                MoveCardToZone(newCard, _zone, playerScript);
                PlaceCardOnBoard(newCard, _zone, playerScript);
            }
            else
            {
                if (_zone != PLAYZONE.BATTLEFIELD && _zone != PLAYZONE.EXILE)
                {
                    _zone += 5;
                }

                MoveCardToZone(newCard, _zone, opponentScript);
                PlaceCardOnBoard(newCard, _zone, opponentScript);
            }

            attachParentID.Add(_parentID);
            attachCards.Add(newCard); //Temporary so we can build hierarchies

            if (_owner == gc.playerID)
            {
                playerScript.allCards.Add(newCard);
            }
            else
            {
                opponentScript.allCards.Add(newCard);
            }
        }


        //Hierarchy
        for (int i = 0; i < cardSize; i++)
        {
            CardScript cs = attachCards[i];
            uint parentID = attachParentID[i];
            if (parentID != 0)
            {
                CardScript parentCard = FindCard(parentID);
                cs.parentCard = parentCard;
                parentCard.childCards.Add(cs);
                AttachCards(cs, parentCard, false);
            }
        }

        //Abilities
        for (int i = 0; i < cardSize; i++)
        {
            CardScript cs = attachCards[i];
            int numabilities = int.Parse(split[j]);
            j++;
            for (int k = 0; k < numabilities; k++)
            {
                ABILITY abil = (ABILITY)int.Parse(split[j]);
                j++;
                string hash = split[j];
                j++;
                bool enabled = int.Parse(split[j]) == 1;
                j++;
                bool visible = int.Parse(split[j]) == 1;
                j++;
                bool temporary = int.Parse(split[j]) == 1;
                j++;
                int value = int.Parse(split[j]);
                j++;

                //all the remaning strings are to rebuild an ABILITYLIST
                string sub = split[j];
                j++;
                string sub2 = split[j];
                j++;
                string sub3 = split[j];
                j++;
                UInt32 _sub11 = uint.Parse(split[j]);
                j++;
                ABILITY _sub12 = (ABILITY)int.Parse(split[j]);
                j++;
                ABILITY _sub13 = (ABILITY)int.Parse(split[j]);
                j++;

                ABILITYLIST tmpList = new ABILITYLIST(abil, abil.ToString(), "");
                tmpList.hash = hash;
                tmpList.enabled = enabled;
                tmpList.visible = visible;
                tmpList.temporary = temporary;
                tmpList.value = value;

                tmpList.cost = ConverStringToList(sub);

                tmpList.reward1 = ConverStringToList(sub2);
                tmpList.reward2 = ConverStringToList(sub3);
                tmpList.cardRef = _sub11;
                tmpList.inheritAbility = _sub12;
                if (tmpList.inheritAbility != ABILITY.INVALID) tmpList.inherit = true;
                tmpList.addAbility = _sub13;

                bool insydeInfAbil = false;
                //see if inf already has the effect
                for (int l = 0; l < cs.info.abilities.Count; l++)
                {
                    if (cs.info.abilities[l].hash == hash)
                    {
                        cs.info.abilities[l] = tmpList;
                        insydeInfAbil = true;
                    }
                }

                if (!insydeInfAbil)
                {
                    cs.info.abilities.Add(tmpList);
                }
            }


            //rebuild Str;
            if (cs.info.setCardID != 0)
            {
                cs.info.keywordsStr = Card.GenerateKeywordsString(gc, cs.info);
                cs.info.abilitiesStr = Card.GenerateAbilitiesString(gc, cs.info);
                cs.UpdateCardText();
            }
        }

        //Rebuild Stack
        int numStack = int.Parse(split[j]);
        j++;
        for (int i = 0; i < numStack; i++)
        {
            string stackMsg = "";
            stackMsg += split[j] + ";";
            j++;
            stackMsg += split[j] + ";";
            j++;
            stackMsg += split[j] + ";";
            j++;
            stackMsg += split[j] + ";";
            j++;
            stackMsg += split[j] + ";";
            j++;
            stackMsg += split[j] + ";";
            j++;
            stackMsg += split[j] + ";";
            j++;
            stackMsg += split[j] + ";";
            j++;
            stackMsg += split[j] + ";";
            j++;
            StackMessage(stackMsg);
        }

        //Rebuild Arrow
        int numArrow = int.Parse(split[j]);
        j++;
        for (int i = 0; i < numArrow; i++)
        {
            uint startDeckId = uint.Parse(split[j]);
            j++;
            int numEndId = int.Parse(split[j]);
            j++;
            for (int k = 0; k < numEndId; k++)
            {
                uint endDeckId = uint.Parse(split[j]);
                j++;
                CreateArrows("0 " + startDeckId + " " + endDeckId);
            }
        }
    }


    public void SelectChoice(string args, List<MSGID> choices)
    {
        if (replay) return;

        if (currentMsg.msgId != MSGID.TAKEACTION && currentMsg.msgId != MSGID.PICKATTACKERS)
        {
            StopSelection();
        }

        string[] split = args.Split(';');
        uint deck = uint.Parse(split[0]);
        choicePopUpScript.choiceAmount = int.Parse(split[1]);
        choicePopUpScript.choiceForce = split[2] == "1" ? true : false;
        CardScript card = FindCard(deck);
        if (card == null)
        {
            Debug.Log("Card is null? " + deck);
        }

        for (int i = 0; i < choices.Count; i++)
        {
            MSGID choice = choices[i];
            if (choice == MSGID.CANCEL) continue;
            choicePopUpScript.AddChoiceItem(card, i, choice);
        }

        choicePopUpScript.selectionText.text = "Make your selection:";
        choicePopUpScript.callbackMsgId = MSGID.CHOICE;
        canvasScaler.GetComponent<Canvas>().sortingOrder = 15;
        choicePopUp.SetActive(true);
    }

    public void Surveil(string args)
    {
        if (replay) return;
        if (currentMsg.msgId != MSGID.TAKEACTION && currentMsg.msgId != MSGID.PICKATTACKERS)
        {
            StopSelection();
        }

        string[] split = args.Split(' ');
        uint deck = uint.Parse(split[0]);
        uint cardSetID = uint.Parse(split[1]);
        int panim1 = int.Parse(split[2]);

        CardScript card = FindCard(deck);
        if (card == null)
        {
            Debug.Log("Card is null? " + deck);
            return;
        }

        card.info = gc.LoadCardID(cardSetID);

        choicePopUpScript.selectionText.text = "Make your selection:";
        choicePopUpScript.AddCardSurveil(card);
        choicePopUpScript.callbackMsgId = MSGID.SURVEIL;
        canvasScaler.GetComponent<Canvas>().sortingOrder = 15;
        choicePopUp.SetActive(true);
    }

    public void CardRemoveAbilities(string args) //cardID ability ids
    {
        string[] split = args.Split(';');
        if (split.Length == 0) return;
        uint cardDeckID = uint.Parse(split[0]);
        CardScript cs = FindCard(cardDeckID);
        if (cs == null) return;

        for (int i = 1; i < split.Length; i++)
        {
            if (split[i] == "") continue;
            for (int j = 0; j < cs.info.abilities.Count; j++)
            {
                if ((int)cs.info.abilities[j].ability == int.Parse(split[i]))
                {
                    cs.info.abilities.RemoveAt(j);
                    break;
                }
            }
        }

        cs.info.keywordsStr = Card.GenerateKeywordsString(gc, cs.info);
        cs.info.abilitiesStr = Card.GenerateAbilitiesString(gc, cs.info);
        cs.UpdateCardText();
        return;
    }

    public void CardModifyAbilities(string args) //action cardID cardInfoAbilityHash
    {
        //0 remove
        //1 add
        //2 enable/visible
        //3 value+incrementable
        //4 value, costs and rewards

        string[] split = args.Split(';');
        if (split.Length == 0) return;
        int action = int.Parse(split[0]);
        uint cardDeckID = uint.Parse(split[1]);
        CardScript cs = FindCard(cardDeckID);
        if (cs == null) return;

        if (action == 0)
        {
            for (int i = 0; i < cs.info.abilities.Count; i++)
            {
                if (cs.info.abilities[i].hash == split[2])
                {
                    cs.info.abilities.RemoveAt(i);
                    break;
                }
            }
        }
        else if (action == 1)
        {
            ABILITY ability = (ABILITY)int.Parse(split[2]);
            if (ability == ABILITY.INVALID)
            {
                return;
            }

            ABILITYLIST listAdd = new ABILITYLIST(ability, ability.ToString(), "");
            listAdd.enabled = split[3] == "1" ? true : false;
            listAdd.visible = split[4] == "1" ? true : false;
            listAdd.value = int.Parse(split[5]);
            listAdd.incrementable = split[6] == "1" ? true : false;

            listAdd.cost = ConverStringToList(split[7]);
            listAdd.reward1 = ConverStringToList(split[8]);
            listAdd.reward2 = ConverStringToList(split[9]);

            listAdd.cardRef = uint.Parse(split[10]);
            listAdd.inheritAbility = (ABILITY)int.Parse(split[11]);
            if (listAdd.inheritAbility != ABILITY.INVALID) listAdd.inherit = true;
            listAdd.addAbility = (ABILITY)int.Parse(split[12]);
            listAdd.temporary = true;
            listAdd.MakeHash();
            cs.info.abilities.Add(listAdd);
        }
        else if (action == 2 || action == 3)
        {
            for (int i = 0; i < cs.info.abilities.Count; i++)
            {
                if (cs.info.abilities[i].hash == split[2])
                {
                    if (action == 2)
                    {
                        bool NEW_HIDE = (split[3] == "1" ? true : false);
                        bool NEW_SHOW = (split[4] == "1" ? true : false);
                        cs.info.abilities[i].enabled = NEW_HIDE;
                        cs.info.abilities[i].visible = NEW_SHOW;
                        break;
                    }

                    int NEW_VALUE = int.Parse(split[3]);
                    bool NEW_INCREMENT = (split[4] == "1" ? true : false);
                    cs.info.abilities[i].value = NEW_VALUE;
                    cs.info.abilities[i].valueStr = split[3];
                    cs.info.abilities[i].incrementable = NEW_INCREMENT;
                    break;
                }
            }
        }
        else if (action == 4)
        {
            for (int i = 0; i < cs.info.abilities.Count; i++)
            {
                if (cs.info.abilities[i].hash == split[2])
                {
                    cs.info.abilities[i].value = int.Parse(split[3]);
                    cs.info.abilities[i].incrementable = (split[4] == "1" ? true : false);
                    cs.info.abilities[i].cost = ConverStringToList(split[5]);
                    cs.info.abilities[i].reward1 = ConverStringToList(split[6]);
                    cs.info.abilities[i].reward2 = ConverStringToList(split[7]);
                    cs.info.abilities[i].cardRef = uint.Parse(split[8]);
                    cs.info.abilities[i].inheritAbility = (ABILITY)int.Parse(split[9]);
                    break;
                }
            }
        }

        cs.info.keywordsStr = Card.GenerateKeywordsString(gc, cs.info);
        cs.info.abilitiesStr = Card.GenerateAbilitiesString(gc, cs.info);
        cs.UpdateCardText();
        return;
    }

    public void AssignTmpDamage(string args)
    {
        int numberofCards = 0;

        string[] split = args.Split(' ');
        for (int i = 0; i < split.Length; i += 2)
        {
            if (split[i] == "") continue;
            uint deckCardID = uint.Parse(split[i]);
            int tmpDamage = int.Parse(split[i + 1]);
            CardScript cs = FindCard(deckCardID);
            if (cs != null)
            {
                cs.tmpAttackPower += tmpDamage;
                numberofCards++;

                //also check the fight sub-tutorial
                tutorial.ShowPopUp(TUTORIAL.POWER);
            }
        }

        if (numberofCards > 0)
        {
            gc.audioControl.AddSfx(SFX.CARDWHOOSH, false, transform.position);
        }
    }

    public void ResetTmpDamage()
    {
        for (int i = 0; i < playerScript.allCards.Count; i++)
        {
            playerScript.allCards[i].tmpAttackPower = 0;
        }

        for (int i = 0; i < opponentScript.allCards.Count; i++)
        {
            opponentScript.allCards[i].tmpAttackPower = 0;
        }
    }

    public void StackStepProceed()
    {
        if (currentMsg.msgId == MSGID.STACKSTEP)
        {
            if (stack.stackChildren.TryGetValue(uint.Parse(currentMsg.args), out var tmp))
            {
                SpawnFX(tmp.transform);
            }

            SendServerMessage(MSGID.STACKSTEP, "");
        }
    }

    public void StackStep()
    {
        if (stepByStep == true && autoPassButton.isOn == false)
        {
            //show the pass button and wait for the user
            Debug.Log("Show pass button and wait");
            passButton.SetActive(true);
        }
        else
        {
            StackStepProceed();
        }
    }


    public void StackMessage(string args)
    {
        string[] split = args.Split(';');
        if (split.Length == 0)
        {
            return;
        }

        if (split[0] == "2") //for removal
        {
            string arguid = split[1];
            stack.ExecuteAbility(arguid);
            confirmPopUp.SetActive(false);
        }
        else if (split[0] == "1") //for adding
        {
            string[] split2;

            uint stackId = uint.Parse(split[1]);
            uint ownerId = uint.Parse(split[2]);
            uint cardId = uint.Parse(split[3]);
            uint setId = uint.Parse(split[4]);
            string abilityhash = split[5];

            split2 = split[6].Split(' ');
            List<string> HASH = new List<string>();
            for (int i = 0; i < split2.Length; i++)
            {
                if (split2[i] == "") continue;
                HASH.Add(split2[i]);
            }


            split2 = split[7].Split(' ');
            List<CardScript> TARGET = new List<CardScript>();
            for (int i = 0; i < split2.Length; i++)
            {
                if (split2[i] == "") continue;
                uint targetId = 0;
                if (!uint.TryParse(split2[i], out targetId))
                {
                    Debug.Log("Wrong parse value X" + args + "X");
                }

                CardScript card = FindCard(targetId);
                if (card != null)
                {
                    if (!TARGET.Contains(card))
                    {
                        TARGET.Add(card);
                    }
                }
            }

            List<RESSOURCELIST> COST = ConverStringToList(split[8]);
            stack.AddAbility(stackId, ownerId, cardId, setId, abilityhash, HASH, TARGET, COST);
        }
        else if (split[0] == "0") //for targeting
        {
            string arguid = split[1];
            stack.RemoveAbility(arguid);
            CancelTarget();
            confirmPopUp.SetActive(false);
        }
    }

    public void CreateArrows(string args)
    {
        string[] split = args.Split(' ');
        for (int i = 0; i < split.Length - 1; i += 3)
        {
            if (split[i] == "") continue;
            int type = int.Parse(split[i]);
            uint startDeckId = uint.Parse(split[i + 1]);
            CardScript startCard = FindCard(startDeckId);
            uint endDeckId = uint.Parse(split[i + 2]);
            CardScript endCard = FindCard(endDeckId);

            DeleteArrows(split[i + 1] + " " + split[i + 2]);

            bool endTargetable = endCard != null;
            if (replay)
            {
                endTargetable = true;
            }

            Color co = Color.cyan;
            if (type == 1)
            {
                co = Color.red;
            }

            targetArrows.Add(ArrowFX(startCard.transform.position, startCard.transform.position, endTargetable, co, startCard, endCard));
            startCard.cardAttackIconSprite.sprite = gc.cardAttackSprites[0];
            startCard.cardAttackIcon.SetActive(true);
            if (endCard != null) endCard.cardAttackIconSprite.sprite = gc.cardAttackSprites[1];
        }

        nPasses = 0;
    }

    public void ReverseAttackTargets(string args)
    {
        string[] split = args.Split(' ');
        uint startID = uint.Parse(split[0]);
        uint endID = uint.Parse(split[1]);


        for (int i = 0; i < opponentTargetArrows.Count; i++)
        {
            if (opponentTargetArrows[i].startCard.state.deckCardID == startID && opponentTargetArrows[i].endCard.state.deckCardID == endID)
            {
                CardScript tmp = opponentTargetArrows[i].startCard;
                opponentTargetArrows[i].startCard = opponentTargetArrows[i].endCard;
                opponentTargetArrows[i].endCard = tmp;
            }
        }

        for (int i = 0; i < targetArrows.Count; i++)
        {
            if (targetArrows[i].startCard.state.deckCardID == startID && targetArrows[i].endCard.state.deckCardID == endID)
            {
                CardScript tmp = targetArrows[i].startCard;
                targetArrows[i].startCard = targetArrows[i].endCard;
                targetArrows[i].endCard = tmp;
            }
        }
    }

    public void DeleteArrows(string args)
    {
        string[] split = args.Split(' ');
        uint startID = uint.Parse(split[0]);
        uint endID = uint.Parse(split[1]);


        for (int i = opponentTargetArrows.Count - 1; i >= 0; i--)
        {
            if (opponentTargetArrows[i].startCard == null) continue;
            if (opponentTargetArrows[i].endCard == null) continue;

            if ((opponentTargetArrows[i].startCard.state.deckCardID == startID && opponentTargetArrows[i].endCard.state.deckCardID == endID) ||
                (opponentTargetArrows[i].startCard.state.deckCardID == endID && opponentTargetArrows[i].endCard.state.deckCardID == startID))
            {
                Destroy(opponentTargetArrows[i].gameObject);
                opponentTargetArrows.RemoveAt(i);
            }
        }

        for (int i = targetArrows.Count - 1; i >= 0; i--)
        {
            if (targetArrows[i].startCard == null) continue;
            if (targetArrows[i].endCard == null) continue;

            if ((targetArrows[i].startCard.state.deckCardID == endID && targetArrows[i].endCard.state.deckCardID == startID) ||
                (targetArrows[i].startCard.state.deckCardID == startID && targetArrows[i].endCard.state.deckCardID == endID))
            {
                Destroy(targetArrows[i].gameObject);
                targetArrows.RemoveAt(i);
            }
        }

        for (int i = currentArrows.Count - 1; i >= 0; i--)
        {
            if (currentArrows[i].startCard == null) continue;
            if (currentArrows[i].endCard == null) continue;

            if ((currentArrows[i].startCard.state.deckCardID == startID && currentArrows[i].endCard.state.deckCardID == endID) ||
                (currentArrows[i].startCard.state.deckCardID == endID && currentArrows[i].endCard.state.deckCardID == startID))
            {
                Destroy(currentArrows[i].gameObject);
                currentArrows.RemoveAt(i);
            }
        }
    }

    public void CardCounter(string args)
    {
        string[] split = args.Split(' ');
        for (int i = 0; i < split.Length - 1; i += 2)
        {
            uint deckId = uint.Parse(split[i]);
            int value = int.Parse(split[i + 1]);
            CardScript cs = FindCard(deckId);
            if (cs != null)
            {
                cs.counterValue = value;
            }
        }
    }

    public void CardHarvestCounter(string args)
    {
        string[] split = args.Split(' ');
        uint deckId = uint.Parse(split[0]);
        RESSOURCE value = (RESSOURCE)int.Parse(split[1]);
        CardScript cs = FindCard(deckId);
        if (cs != null)
        {
            cs.harvestCounterValue = value;
        }
    }

    public void ShowTmpCost(string args)
    {
        List<RESSOURCELIST> tmp = new List<RESSOURCELIST>();
        string[] split = args.Split(' ');
        for (int i = 0; i < split.Length - 1; i += 2)
        {
            RESSOURCELIST r = new RESSOURCELIST();
            r.multiplier = int.Parse(split[i]);
            r.type = (RESSOURCE)int.Parse(split[i + 1]);
            tmp.Add(r);
        }

        opponentScript.UpdatePlayerReserve(opponentReserve, tmp);
    }

    //Use this to get general card infos
    public CardSet GetCardSet(uint cardSetID)
    {
        if (cardSetID == 0) return null;
        for (int i = 0; i < gc.allSets.Count; i++)
        {
            if (cardSetID >= gc.allSets[i].setMinRange && cardSetID <= gc.allSets[i].setMaxRange)
            {
                return gc.allSets[i];
            }
        }

        Debug.Log("ERROR: Could not find the card set?");
        return null;
    }

    public CardScript FindCard(uint cardDeckID)
    {
        if (cardDeckID == 0) return null;

        for (int i = 0; i < playerScript.allCards.Count; i++)
        {
            if (playerScript.allCards[i].state.deckCardID == cardDeckID)
            {
                return playerScript.allCards[i];
            }
        }

        for (int i = 0; i < opponentScript.allCards.Count; i++)
        {
            if (opponentScript.allCards[i].state.deckCardID == cardDeckID)
            {
                return opponentScript.allCards[i];
            }
        }

        return null;
    }

    public void RebuildCounters(string args)
    {
        List<CardScript> resetAttackPower = new List<CardScript>();


        string[] split = args.Split(new[] { ' ' });
        for (int i = 0; i < split.Length - 1; i += 4)
        {
            if (split[i] == "") continue;
            uint cardDeckID = uint.Parse(split[i]);
            int counterValue = int.Parse(split[i + 1]);
            int damageValue = int.Parse(split[i + 2]);
            RESSOURCE harvestType = (RESSOURCE)int.Parse(split[i + 3]);

            CardScript card = FindCard(cardDeckID);

            if (card != null)
            {
                card.counterValue = counterValue;
                card.damageCounterValue = damageValue;
                card.harvestCounterValue = harvestType;

                if (card.state.zone == PLAYZONE.BATTLEFIELD)
                {
                    resetAttackPower.Add(card);
                }
            }
        }
    }

    public void RebuildOpponent(string args)
    {
        DestroyPlayerCards(opponentScript);
        
        string[] split = args.Split(new[] { ' ' });
        for (int i = 0; i < split.Length - 1; i += 6)
        {
            uint cardDeckID = uint.Parse(split[i]);

            int x = int.Parse(split[i + 1]);
            int y = int.Parse(split[i + 2]);

            PLAYZONE zone = (PLAYZONE)int.Parse(split[i + 3]);

            //reverse switch
            if (zone > PLAYZONE.BATTLEFIELD)
            {
                zone -= 5;
            }
            else if (zone < PLAYZONE.BATTLEFIELD)
            {
                zone += 5;
            }

            uint parentDeckID = uint.Parse(split[i + 4]);
            int tm = int.Parse(split[i + 5]);

            if (FindCard(cardDeckID) != null)
            {
                Debug.Log("Opponent card " + cardDeckID + " already exists?");
            }
        }
    }

    public void DamageCard(string args)
    {
        string[] split = args.Split(new[] { ' ' });

        uint targetCardDeckID = uint.Parse(split[0]);
        CardScript targetCard = FindCard(targetCardDeckID);
        if (targetCard == null) return;

        uint cardDeckID = uint.Parse(split[1]);
        CardScript card = FindCard(cardDeckID);
        int dmg = int.Parse(split[2]);
        bool isForce = split[3] == "0" ? false : true;
        uint iconDamageID = uint.Parse(split[4]);
        CardScript iconCard = FindCard(iconDamageID);
        Sprite sprite = null;
        if (iconCard != null)
        {
            sprite = iconCard.iconFG.sprite;
        }

        if (dmg < 0)
        {
            if (targetCard.info.categoryID != TYPE.Orb || targetCard.counterValue + dmg > 0)
            {
                if (dmg > -4)
                {
                    gc.audioControl.AddSfx(SFX.HITSMALL, true, targetCard.transform.position);
                }
                else if (dmg > -10)
                {
                    gc.audioControl.AddSfx(SFX.HITMED, true, targetCard.transform.position);
                }
                else if (dmg <= -10)
                {
                    gc.audioControl.AddSfx(SFX.HITLARGE, true, targetCard.transform.position);
                }
            }
        }


        DamageFX(targetCard.transform, dmg, sprite);
    }

    public void DestroyCard(string args)
    {
        string[] split = args.Split(new[] { ' ' });
        uint cardDeckID = uint.Parse(split[0]);
        CardScript cs = FindCard(cardDeckID);
        GameObject myFX = Instantiate(destroyPrefab, cs.transform);
        myFX.transform.localScale = Vector3.one * sceneScale * 1f;
        myFX.transform.position = cs.transform.position + (Vector3.up * 0.5f);
        myFX.transform.localRotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 360f));
        myFX.transform.SetParent(null);
        gc.audioControl.AddSfx(SFX.DESTROYED, true, cs.transform.position);
    }


    public PlayerAppScript FindPlayer(uint pID)
    {
        if (pID == gc.playerID)
        {
            return playerScript;
        }
        else return opponentScript;
    }

    public void TapCard(string args)
    {
        string[] split = args.Split(' ');
        for (int i = 0; i < split.Length - 1; i += 2)
        {
            uint deckCardID = uint.Parse(split[i]);
            bool tap = int.Parse(split[i + 1]) != 0;
            CardScript cs = FindCard(deckCardID);

            if (cs == null) continue;
            cs.state.tap = tap;
            cs.state.hasAttacked = false;

            //Tapped equipment gets detached
            if ((cs.info.categoryID == TYPE.Equipment) && tap && cs.parentCard != null)
            {
                AttachCards(cs, null, false);
            }

            if (!cs.state.tap)
            {
                cs.boardRotation = Quaternion.identity * Quaternion.Euler(90f, 0f, 0f);
            }
            else
            {
                cs.boardRotation = Quaternion.identity * Quaternion.Euler(90f, 0f, -20f);
            }
            
            gc.audioControl.AddSfx(SFX.TAP, true, cs.transform.position);

            nPasses = 0;
        }
    }

    public void HoverCard(string args)
    {
        string[] split = args.Split(' ');

        uint deckCardID = uint.Parse(split[0]);
        bool hover = int.Parse(split[1]) != 0;
        if (deckCardID == 0) //resolve all opp hand cards
        {
            for (int i = 0; i < opponentScript.allCards.Count; i++)
            {
                CardScript cs = opponentScript.allCards[i];
                if (cs.state.zone == PLAYZONE.HANDOP && hover)
                {
                    cs.state.highlighted = true;
                }
                else
                {
                    cs.state.highlighted = false;
                }
            }
        }
        else
        {
            CardScript cs = FindCard(deckCardID);
            if (cs == null) return;

            cs.state.highlighted = hover;
        }
    }

    public void TurnCard(string args)
    {
        string[] split = args.Split(' ');
        uint cardDeckID = uint.Parse(split[0]);
        uint cardSetID = uint.Parse(split[1]);
        CardScript card = FindCard(cardDeckID);
        card.info = gc.LoadCardID(cardSetID);
        card.TurnCard(cardSetID);
    }

    public void FlipCard(string args)
    {
        string[] split1 = args.Split(';');
        uint cardDeckID = uint.Parse(split1[0]);
        uint cardSetID = uint.Parse(split1[1]);
        CardScript card = FindCard(cardDeckID);
        if (card == null) return;

        card.FlipCard(cardSetID);

        if (card.info.categoryID == TYPE.Reaper)
        {
            int hp = 40;
            for (int i = 0; i < card.info.abilities.Count; i++)
            {
                ABILITYLIST abl = card.info.abilities[i];
                if (abl.ability == ABILITY.KA_HP)
                {
                    hp = abl.reward1[0].multiplier;
                }
            }

            card.counterValue = hp;
            bgFX.SetBool("Reaper", true);
            gc.audioControl.AddSfx(SFX.REAPERTRANSFORM, true, bgFX.transform.position);
            
            if (card.state.currentOwner != opponentID)
            {
                tutorial.ShowPopUp(TUTORIAL.REMIND);
            }
        }
        else
        {
            card.counterValue = 0;
        }

        card.damageCounterValue = 0;
        card.harvestCounterValue = RESSOURCE.INVALID;

        MoveCardToZone(card, PLAYZONE.BATTLEFIELD, FindPlayer(card.state.currentOwner));
    }

    public void CardUpdate(string args)
    {
        string[] split = args.Split(';');
        uint cardDeckID = uint.Parse(split[0]);
        CardScript card = FindCard(cardDeckID);
        if (card == null)
        {
            return;
        }

        card.state.treeHarvest.Clear();
        card.state.treeCost.Clear();
        card.state.treePower = int.Parse(split[1]);
        card.state.treeHarvest = ConverStringToList(split[2]);
        card.state.treeCost = ConverStringToList(split[3]);
        int convCost = 0;
        for (int i = 0; i < card.state.treeCost.Count; i++)
        {
            if (card.state.treeCost[i].multiplier > 0)
            {
                convCost += card.state.treeCost[i].multiplier;
            }
        }

        card.state.treeConvertedCost = convCost;
        card.UpdateCardText();
    }

    public void DestroyAttackLines()
    {
        for (int i = currentArrows.Count - 1; i >= 0; i--)
        {
            Destroy(currentArrows[i].gameObject);
            currentArrows.RemoveAt(i);
        }
    }

    public void TargetCardOp(PlayerAppScript playerScript, string args)
    {
        string[] split = args.Split(' ');
        uint deckCardIDFrom = uint.Parse(split[0]);
        uint deckCardIDTo = uint.Parse(split[1]);
        CardScript fromCard = FindCard(deckCardIDFrom);
        CardScript toCard = FindCard(deckCardIDTo);
        if (fromCard == null || toCard == null)
        {
            Debug.Log("One of the target cards is null?");
            return;
        }

        currentArrows.Add(ArrowFX(fromCard.gameObject.transform.position + (Vector3.right * 1f), toCard.gameObject.transform.position + (Vector3.right * 1f), true, Color.white, null, null));
    }

    public void ShowCardHarvest(string cardHarvestStr)
    {
        string[] split = cardHarvestStr.Split(' ');
        uint deckCardID = uint.Parse(split[0]);
        CardScript cs = FindCard(deckCardID);


        string myRessources = "";

        //ressources
        int ressourceCount = 0;
        for (int i = 1; i < split.Length; i += 3)
        {
            if (split[i] == "") continue;
            bool wildcard = int.Parse(split[i]) > 0;
            int multiplier = int.Parse(split[i + 1]);
            RESSOURCE type = (RESSOURCE)int.Parse(split[i + 2]);
            myRessources += multiplier.ToString() + "<sprite=" + ((int)type) + ">";
            ressourceCount += multiplier;
        }
        GameObject myFX = Instantiate(harvestPrefab, null);
        myFX.GetComponent<TextScript>().textString = myRessources;
        myFX.transform.position = cs.gameObject.transform.position;
        myFX.transform.rotation = gameCamera.transform.rotation;
        myFX.transform.localScale = Vector3.one * sceneScale * 0.4f;

        //Play sound for amount harvested total
        if (ressourceCount > 0 && ressourceCount <= 3)
        {
            gc.audioControl.AddSfx(SFX.HARVESTSMALL, true, myFX.transform.position);
        }
        else if (ressourceCount < 10)
        {
            gc.audioControl.AddSfx(SFX.HARVESTMED, true, myFX.transform.position);
        }
        else if (ressourceCount >= 10)
        {
            gc.audioControl.AddSfx(SFX.HARVESTLARGE, true, myFX.transform.position);
        }
    }

    public void UpdateReserve(PlayerAppScript playerScript, List<RESSOURCELIST> playerReserve, string args)
    {
        string[] split = args.Split(' ');
        int slot = 0;
        for (int i = 0; i < split.Length - 1; i += 2)
        {
            RESSOURCELIST r = playerReserve[slot];
            r.multiplier = int.Parse(split[i]);
            r.type = (RESSOURCE)int.Parse(split[i + 1]);

            if (r.type != playerReserve[slot].type)
            {
                Debug.Log("Types are different? " + r.type.ToString() + " " + playerReserve[slot].type.ToString());
            }

            playerReserve[slot] = r;

            slot++;
        }

        playerScript.UpdatePlayerReserve(playerReserve, playerReserve);
    }

    //Called after receiving a message to pay for a cost, fills costToPay, and if popup is needed pops it open
    public void PayCost(string args, bool force)
    {
        costToPayString = args;
        
        costToPay = new List<RESSOURCELIST>();
        string exStr = "Pay\n";

        bool hasWildcard = false;
        string[] split = args.Split(' ');

        costToPayMin = int.Parse(split[0]);
        costToPayMax = int.Parse(split[1]);

        for (int i = 2; i < split.Length - 1; i += 3)
        {
            RESSOURCELIST c = new RESSOURCELIST();
            bool isWild = int.Parse(split[i]) > 0;
            c.wildcard = false;
            if (isWild)
            {
                c.multiplier = wildcardValue;
            }
            else
            {
                c.multiplier = int.Parse(split[i + 1]);
            }

            c.type = (RESSOURCE)int.Parse(split[i + 2]);

            //gather the same types of ressources
            bool found = false;
            for (int j = 0; j < costToPay.Count; j++)
            {
                RESSOURCELIST tmp = costToPay[j];
                if (tmp.type == c.type)
                {
                    if (isWild)
                    {
                        tmp.multiplier += wildcardValue;
                    }
                    else
                    {
                        tmp.multiplier += c.multiplier;
                    }

                    costToPay[j] = tmp;
                    found = true;
                }
            }

            if (!found)
            {
                costToPay.Add(c);
            }

            if (isWild) hasWildcard = true;
        }

        for (int i = 0; i < costToPay.Count; i++)
        {
            if (costToPay[i].multiplier > 0)
            {
                exStr += costToPay[i].multiplier + "<sprite=" + ((int)(costToPay[i].type)) + "> ";
            }
        }

        //check if server forced
        if (!force)
        {
            if (wildcardValue < costToPayMin) wildcardValue = costToPayMin;
            if (wildcardValue < 0) wildcardValue = 0;
            if (wildcardValue > costToPayMax) wildcardValue = costToPayMax;
            TempPayCost(playerReserve, costToPay);
            if (replay) return;
            payButtonText.text = exStr;
            payPopUp.SetActive(true);
            waitForPay = true;
            payWildcardText.text = "X=" + wildcardValue.ToString();
            if (hasWildcard)
            {
                payWildcardPopUp.SetActive(true);
            }
            else
            {
                payWildcardPopUp.SetActive(false);
            }
        }
        else
        {
            if (TempPayCost(playerReserve, costToPay))
            {
                ConfirmPayCost();
            }
            else
            {
                Debug.Log("Cannot pay and timeout, cancelling...");
            }
        }
    }

    public bool TempPayCost(List<RESSOURCELIST> reserve, List<RESSOURCELIST> cardCost, bool updateReserve = true)
    {
        List<RESSOURCELIST> cost = new List<RESSOURCELIST>(cardCost);
        List<RESSOURCELIST> tmpRessources = new List<RESSOURCELIST>(reserve);

        //pay colored
        for (int i = 0; i < cost.Count; i++)
        {
            RESSOURCELIST tmpCost = cost[i];
            if (tmpCost.type == RESSOURCE.GOLD && tmpCost.wildcard == false)
            {
                if (tmpRessources[(int)tmpCost.type].multiplier >= tmpCost.multiplier)
                {
                    RESSOURCELIST tmpR = tmpRessources[(int)tmpCost.type];
                    tmpR.multiplier -= tmpCost.multiplier;
                    tmpRessources[(int)tmpCost.type] = tmpR;
                    tmpCost.multiplier = 0;
                    cost[i] = tmpCost;
                }
                else
                {
                    RESSOURCELIST tmpR = tmpRessources[(int)tmpCost.type];
                    tmpCost.multiplier -= tmpR.multiplier;
                    tmpR.multiplier = 0;
                    tmpRessources[(int)tmpCost.type] = tmpR;
                    cost[i] = tmpCost;
                }
            }
            else if (tmpCost.type > RESSOURCE.GOLD && tmpCost.type <= RESSOURCE.HARVESTSIZE && tmpCost.wildcard == false)
            {
                if (tmpRessources[(int)tmpCost.type].multiplier >= tmpCost.multiplier)
                {
                    RESSOURCELIST tmpR = tmpRessources[(int)tmpCost.type];
                    tmpR.multiplier -= tmpCost.multiplier;
                    tmpRessources[(int)tmpCost.type] = tmpR;
                    tmpCost.multiplier = 0;
                    cost[i] = tmpCost;
                }
                else
                {
                    DebugCost("1", cost);
                    return false;
                }
            }
        }

        //pay dual-colored
        for (int i = 0; i < cost.Count; i++)
        {
            RESSOURCELIST tmpCost = cost[i];
            if (tmpCost.type > RESSOURCE.HARVESTSIZE && tmpCost.type < RESSOURCE.WILDCARD && tmpCost.wildcard == false)
            {
                int costAmount = tmpCost.multiplier;
                List<RESSOURCE> dualColor = Card.SplitMultiRessource(tmpCost.type);
                if (dualColor.Count > 1)
                {
                    if (tmpRessources[(int)dualColor[0]].multiplier + tmpRessources[(int)dualColor[1]].multiplier >= costAmount)
                    {
                        while (costAmount > 0)
                        {
                            if (tmpRessources[(int)dualColor[0]].multiplier > tmpRessources[(int)dualColor[1]].multiplier)
                            {
                                RESSOURCELIST tmpR = tmpRessources[(int)dualColor[0]];
                                costAmount--;
                                tmpR.multiplier--;
                                tmpRessources[(int)dualColor[0]] = tmpR;

                                tmpCost.multiplier -= 1;
                                cost[i] = tmpCost;
                            }
                            else
                            {
                                RESSOURCELIST tmpR = tmpRessources[(int)dualColor[1]];
                                costAmount--;
                                tmpR.multiplier--;
                                tmpRessources[(int)dualColor[1]] = tmpR;

                                tmpCost.multiplier -= 1;
                                cost[i] = tmpCost;
                            }
                        }
                    }
                }

                if (costAmount > 0)
                {
                    DebugCost("2", cost);
                    return false;
                }
            }
        }

        //Pay Abyss
        for (int i = 0; i < cost.Count; i++)
        {
            RESSOURCELIST tmpCost = cost[i];
            if (tmpCost.type == RESSOURCE.ANY && tmpCost.wildcard == false)
            {
                int costAmount = tmpCost.multiplier;
                if (tmpRessources[1].multiplier + tmpRessources[2].multiplier + tmpRessources[3].multiplier + tmpRessources[4].multiplier + tmpRessources[5].multiplier >= costAmount)
                {
                    while (costAmount > 0)
                    {
                        int pos = 0;
                        int maxValue = 0;
                        for (int j = 1; j < tmpRessources.Count; j++)
                        {
                            if (tmpRessources[j].multiplier > maxValue)
                            {
                                maxValue = tmpRessources[j].multiplier;
                                pos = j;
                            }
                        }

                        RESSOURCELIST tmpR = tmpRessources[pos];
                        costAmount--;
                        tmpR.multiplier--;
                        tmpRessources[pos] = tmpR;

                        tmpCost.multiplier -= 1;
                        cost[i] = tmpCost;
                    }
                }

                if (costAmount > 0)
                {
                    DebugCost("3", cost);
                    return false;
                }
            }
        }

        //Pay Power
        for (int i = 0; i < cost.Count; i++)
        {
            RESSOURCELIST tmpCost = cost[i];
            if (tmpCost.type == RESSOURCE.POWER && tmpCost.wildcard == false)
            {
                int costAmount = tmpCost.multiplier;

                //pay for everything
                if (tmpRessources[0].multiplier + tmpRessources[1].multiplier + tmpRessources[2].multiplier + tmpRessources[3].multiplier + tmpRessources[4].multiplier + tmpRessources[5].multiplier >= costAmount)
                {
                    while (costAmount > 0)
                    {
                        int pos = 0;
                        int maxValue = 0;
                        for (int j = 0; j < tmpRessources.Count; j++)
                        {
                            if (tmpRessources[j].multiplier > maxValue)
                            {
                                maxValue = tmpRessources[j].multiplier;
                                pos = j;
                            }
                        }

                        RESSOURCELIST tmpR = tmpRessources[pos];
                        costAmount--;
                        tmpR.multiplier--;
                        tmpRessources[pos] = tmpR;

                        tmpCost.multiplier -= 1;
                        cost[i] = tmpCost;
                    }
                }

                if (costAmount > 0)
                {
                    DebugCost("4", cost);
                    return false;
                }
            }
        }

        if (updateReserve)
        {
            //Instead of destroying the Ressources FX and then recreating them, just update them
            playerScript.UpdatePlayerReserve(reserve, tmpRessources);
        }

        return true;
    }

    public void DebugCost(string info, List<RESSOURCELIST> cost)
    {
    }

    public void ShowConfirmPopUp(bool active)
    {
        if (replay) return;
        confirmPopUp.SetActive(active);
    }

    public void HideEndGame()
    {
        canvasScaler.GetComponent<Canvas>().sortingOrder = 7;
        endGameVictory.SetActive(false);
        endGameDefeat.SetActive(false);
        endGameDraw.SetActive(false);
        endGamePopup.SetActive(false);
    }


    public void CloseGame()
    {
        EndGame();

        uiCamera.GetComponent<UniversalAdditionalCameraData>().renderPostProcessing = true;
        var scriptPlay = gc.playScreen.GetComponent<PlayGameScript>();
        scriptPlay.opponent = null; //Do not auto-invite the same opponent
        scriptPlay.Init(); //showplaybutton
        scriptPlay.gameObject.SetActive(true);
        gameObject.SetActive(false);
        gc.backgroundGameUI.SetActive(false);
        gc.gameView.SetActive(false);
        gc.audioControl.FadeOut();
        HideEndGame();
    }

    public void ConcedeButton()
    {
        CloseMenu();
        if (!connected) //game was already finished
        {
            Debug.Log("Go back to the lobby");

            gc.lobbyScreen.GetComponent<LobbyScript>().Init();
            gc.lobbyScreen.SetActive(true);
            DestroyGame();
            return;
        }

        if (stepByStep)
        {
            stepByStep = false;
            autoPassButton.isOn = false;
            autoPassButton.gameObject.SetActive(true);
            stepByStepButton.SetActive(false);
            //step by step was on and now off, which means a pass may have been waiting for 

            if (passButton.activeSelf && currentMsg.msgId == MSGID.STACKSTEP)
            {
                StackStepProceed();
                passButton.SetActive(false);
            }
        }

        SendServerMessage(MSGID.CONCEDE, "");
        gameEnded = true;
    }


    public void ChatToggle()
    {
        if (chatToggle.isOn)
        {
            SendServerMessage(MSGID.CHAT, "1");
        }
        else
        {
            SendServerMessage(MSGID.CHAT, "0");
        }
    }

    public void ChatSend(string msg)
    {
        if (msg == "") return;
        if (msg.Length > 250) msg = msg.Substring(0, 250);
        SendServerMessage(MSGID.CHATMSG, msg);
        if (lastChatMsgTime != Time.time) return;    // too fast: not sent, so not shown and left in the field
        ChatReceive(msg, false);
        chatInput.text = "";
    }

    public void TimeOut(string args)
    {
        string[] split = args.Split(';');
        for (int i = 0; i < split.Length; i++)
        {
            if (split[i] == "") continue;
            string[] split2 = split[i].Split(',');
            uint uid = uint.Parse(split2[0]);
            int chance = int.Parse(split2[1]);
            if (uid == gc.playerID)
            {
                playerScript.timerChance = chance;
            }
            else if (uid == opponentID)
            {
                opponentScript.timerChance = chance;
            }
        }
    }

    public void Chat(string msg)
    {
        if (msg == "1")
        {
            chatInput.gameObject.SetActive(true);
            chatInput.placeholder.GetComponent<Text>().text = "Chat allowed by opponent...";
            gc.audioControl.AddSfx(SFX.CHAT, true, chatInput.transform.position);
        }
        else
        {
            chatInput.gameObject.SetActive(false);
            chatInput.placeholder.GetComponent<Text>().text = "";
            gc.audioControl.AddSfx(SFX.CHATREV, true, chatInput.transform.position);
        }
    }

    public void ChatReceive(string msg, bool src)
    {
        if (msg == "") return;
        GameObject tmp = Instantiate<GameObject>(chatTextPrefab, chatHistory.transform);

        tmp.GetComponent<ChatTextScript>().Init(msg, src);
        LayoutRebuilder.ForceRebuildLayoutImmediate(chatHistory.GetComponent<RectTransform>());
        if (src)
        {
            gc.audioControl.AddSfx(SFX.CHAT, true, tmp.transform.position);
        }
        else
        {
            gc.audioControl.AddSfx(SFX.CHATREV, true, tmp.transform.position);
        }
    }

    public void AbandonToggle()
    {
        if (abandonToggle.isOn)
        {
            SendServerMessage(MSGID.ABANDON, "1");
        }
        else
        {
            SendServerMessage(MSGID.ABANDON, "0");
        }
    }

    public void PassButton()
    {
        if (passButton.activeSelf && currentMsg.msgId == MSGID.STACKSTEP)
        {
            StackStepProceed();
            passButton.SetActive(false);
        }
        else
        {
            StopSelection();
            BGMouseDown();
            SendServerMessage(MSGID.PASS, "");
        }
    }

    public void AutoPassButton()
    {
        if (autoPassButton.isOn == true)
        {
            StopSelection();
            SendServerMessage(MSGID.PASS, "");
        }
    }


    public void StopSelection()
    {
        playableCards.Clear();
        playableCardAbilityHashes.Clear();
        targetableCards.Clear();
        attackingCards.Clear();
        defendingCards.Clear();
        allowSelection = false;
        multiSelect = false;
        multiSelectZone = PLAYZONE.INVALID;
        ClearSelection();
    }

    public void ClearSelection()
    {
        for (int i = 0; i < playerScript.allCards.Count; i++)
        {
            CardScript cs = playerScript.allCards[i];
            cs.state.highlighted = false;
            cs.state.selected = false;
            cs.CardDeselect();
        }

        for (int i = 0; i < opponentScript.allCards.Count; i++)
        {
            CardScript cs = opponentScript.allCards[i];
            cs.state.highlighted = false;
            cs.state.selected = false;
            cs.CardDeselect();
        }
    }


    public void ModifyWildcard(int value)
    {
        int oldWildcard = wildcardValue;
        wildcardValue += value;
        if (wildcardValue < costToPayMin) wildcardValue = costToPayMin;
        if (wildcardValue < 0) wildcardValue = 0;
        if (wildcardValue > costToPayMax) wildcardValue = costToPayMax;

        payWildcardText.text = "X=" + wildcardValue.ToString();

        if (wildcardValue != oldWildcard)
        {
            PayCost(costToPayString, false);
        }
    }

    public void ConfirmPayCost()
    {
        //convert payed ressources into string
        string payedRequest = "";
        List<RESSOURCELIST> finalCost = new List<RESSOURCELIST>();
        for (int i = 0; i < costToPay.Count; i++)
        {
            if (costToPay[i].type == RESSOURCE.POWER)
            {
                RESSOURCELIST tmpCost = new RESSOURCELIST();
                tmpCost.wildcard = costToPay[i].wildcard;
                tmpCost.multiplier = costToPay[i].multiplier;
                tmpCost.type = costToPay[i].type;
                if (tmpCost.wildcard)
                {
                    tmpCost.multiplier = wildcardValue * costToPay[i].multiplier;
                }

                finalCost.Add(tmpCost);
                payedRequest += tmpCost.multiplier + " " + ((int)tmpCost.type) + " ";
            }
        }

        for (int i = 0; i < playerScript.reserve.tmpRessources.Count; i++)
        {
            RESSOURCELIST tmpCost = new RESSOURCELIST();
            tmpCost.wildcard = false;
            tmpCost.multiplier = playerScript.reserve.ressources[i] - playerScript.reserve.tmpRessources[i];
            tmpCost.type = (RESSOURCE)i;

            if (tmpCost.multiplier > 0)
            {
                finalCost.Add(tmpCost);
                payedRequest += tmpCost.multiplier + " " + ((int)tmpCost.type) + " ";
            }
        }

        payPopUp.SetActive(false);
        costToPayString = "";
        costToPay.Clear();
        waitForPay = false;
        SendServerMessage(MSGID.PAYCOST, payedRequest);
        gc.audioControl.AddSfx(SFX.PAY, true, payPopUp.transform.position);
    }

    /// <summary>
    /// 1. Remove Colored ressoruce
    /// 2. Disuntion the dual ressources between the dualResources
    /// 3. Split abyss bool false
    /// 4. Split power bool false 
    /// </summary>
    /// <param name="finalPaidCost"></param>
    /// <param name="paidCost"></param>
    /// <param name="cardCost"></param>
    /// <param name="favor"></param>
    public void PayBase(List<RESSOURCELIST> finalPaidCost, List<RESSOURCELIST> paidCost, List<RESSOURCELIST> cardCost, List<RESSOURCE> favor)
    {
        //we have this cost and can pay:
        for (int i = paidCost.Count - 1; i >= 0; i--)
        {
            for (int j = cardCost.Count - 1; j >= 0; j--)
            {
                if (cardCost[j].type == paidCost[i].type && cardCost[j].wildcard == false)
                {
                    RESSOURCELIST c = cardCost[j];
                    RESSOURCELIST p = paidCost[i];
                    if (p.multiplier >= c.multiplier)
                    {
                        RESSOURCELIST tmp = new RESSOURCELIST();
                        tmp.type = p.type;
                        tmp.multiplier = c.multiplier;
                        finalPaidCost.Add(tmp);
                        p.multiplier -= c.multiplier;
                        c.multiplier = 0;
                    }
                    else
                    {
                        finalPaidCost.Add(p);
                        c.multiplier -= p.multiplier;
                        p.multiplier = 0;
                    }

                    //save
                    cardCost[j] = c;
                    if (cardCost[j].multiplier == 0) cardCost.RemoveAt(j);

                    paidCost[i] = p;
                    if (paidCost[i].multiplier == 0)
                    {
                        paidCost.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        for (int i = paidCost.Count - 1; i >= 0; i--)
        {
            if (paidCost[i].type != RESSOURCE.POWER)
            {
                for (int j = cardCost.Count - 1; j >= 0; j--)
                {
                    if (cardCost[j].type > RESSOURCE.HARVESTSIZE && cardCost[j].type < RESSOURCE.WILDCARD && cardCost[j].wildcard == false && GetDualRessources(cardCost[j].type).Contains(paidCost[i].type))
                    {
                        RESSOURCELIST c = cardCost[j];
                        RESSOURCELIST p = paidCost[i];
                        if (!favor.Contains(paidCost[i].type))
                        {
                            if (p.multiplier >= c.multiplier)
                            {
                                RESSOURCELIST tmp = new RESSOURCELIST();
                                tmp.type = p.type;
                                tmp.multiplier = c.multiplier;
                                finalPaidCost.Add(tmp);
                                p.multiplier -= c.multiplier;
                                c.multiplier = 0;
                            }
                            else
                            {
                                finalPaidCost.Add(p);
                                c.multiplier -= p.multiplier;
                                p.multiplier = 0;
                            }
                        }

                        //save
                        cardCost[j] = c;
                        if (cardCost[j].multiplier == 0) cardCost.RemoveAt(j);

                        paidCost[i] = p;
                        if (paidCost[i].multiplier == 0)
                        {
                            paidCost.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
        }

        //split abyss in color
        for (int i = paidCost.Count - 1; i >= 0; i--)
        {
            if (paidCost[i].type != RESSOURCE.POWER)
            {
                for (int j = cardCost.Count - 1; j >= 0; j--)
                {
                    if (cardCost[j].type == RESSOURCE.ANY && cardCost[j].wildcard == false)
                    {
                        RESSOURCELIST c = cardCost[j];
                        RESSOURCELIST p = paidCost[i];
                        if (!favor.Contains(paidCost[i].type))
                        {
                            if (p.multiplier >= c.multiplier)
                            {
                                RESSOURCELIST tmp = new RESSOURCELIST();
                                tmp.type = p.type;
                                tmp.multiplier = c.multiplier;
                                finalPaidCost.Add(tmp);
                                p.multiplier -= c.multiplier;
                                c.multiplier = 0;
                            }
                            else
                            {
                                finalPaidCost.Add(p);
                                c.multiplier -= p.multiplier;
                                p.multiplier = 0;
                            }
                        }

                        //save
                        cardCost[j] = c;
                        if (cardCost[j].multiplier == 0) cardCost.RemoveAt(j);

                        paidCost[i] = p;
                        if (paidCost[i].multiplier == 0)
                        {
                            paidCost.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
        }

        for (int i = paidCost.Count - 1; i >= 0; i--)
        {
            if (paidCost[i].type != RESSOURCE.POWER)
            {
                for (int j = cardCost.Count - 1; j >= 0; j--)
                {
                    if (cardCost[j].type == RESSOURCE.POWER && cardCost[j].wildcard == false)
                    {
                        RESSOURCELIST c = cardCost[j];
                        RESSOURCELIST p = paidCost[i];
                        if (!favor.Contains(paidCost[i].type))
                        {
                            if (p.multiplier >= c.multiplier)
                            {
                                RESSOURCELIST tmp = new RESSOURCELIST();
                                tmp.type = p.type;
                                tmp.multiplier = c.multiplier;
                                finalPaidCost.Add(tmp);
                                p.multiplier -= c.multiplier;
                                c.multiplier = 0;
                            }
                            else
                            {
                                finalPaidCost.Add(p);
                                c.multiplier -= p.multiplier;
                                p.multiplier = 0;
                            }
                        }

                        //save
                        cardCost[j] = c;
                        if (cardCost[j].multiplier == 0) cardCost.RemoveAt(j);

                        paidCost[i] = p;
                        if (paidCost[i].multiplier == 0)
                        {
                            paidCost.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
        }
    }

    public List<RESSOURCE> GetDualRessources(RESSOURCE dual)
    {
        List<RESSOURCE> left = new List<RESSOURCE>();
        switch (dual)
        {
            //dual Colors
            case RESSOURCE.MACABY:
                left.Add(RESSOURCE.MACHINES);
                left.Add(RESSOURCE.ABYSS);
                break;
            case RESSOURCE.BLOABY:
                left.Add(RESSOURCE.BLOOD);
                left.Add(RESSOURCE.ABYSS);
                break;
            case RESSOURCE.ENEABY:
                left.Add(RESSOURCE.ENERGY);
                left.Add(RESSOURCE.ABYSS);
                break;
            case RESSOURCE.DREABY:
                left.Add(RESSOURCE.DREAM);
                left.Add(RESSOURCE.ABYSS);
                break;
            case RESSOURCE.BLOMAC:
                left.Add(RESSOURCE.BLOOD);
                left.Add(RESSOURCE.MACHINES);
                break;
            case RESSOURCE.ENEMAC:
                left.Add(RESSOURCE.ENERGY);
                left.Add(RESSOURCE.MACHINES);
                break;
            case RESSOURCE.DREMAC:
                left.Add(RESSOURCE.DREAM);
                left.Add(RESSOURCE.MACHINES);
                break;
            case RESSOURCE.ENEBLO:
                left.Add(RESSOURCE.ENERGY);
                left.Add(RESSOURCE.BLOOD);
                break;
            case RESSOURCE.DREBLO:
                left.Add(RESSOURCE.DREAM);
                left.Add(RESSOURCE.BLOOD);
                break;
            case RESSOURCE.DREENE:
                left.Add(RESSOURCE.ENERGY);
                left.Add(RESSOURCE.DREAM);
                break;
        }

        return left;
    }

    public List<RESSOURCE> GetFavorRessources(List<RESSOURCELIST> cardCost)
    {
        List<RESSOURCE> favor = new List<RESSOURCE>();

        //add colored
        for (int i = 0; i < cardCost.Count; i++)
        {
            if (cardCost[i].wildcard == false) continue;

            if (cardCost[i].type <= RESSOURCE.HARVESTSIZE)
            {
                if (!favor.Contains(cardCost[i].type)) favor.Add(cardCost[i].type);
            }
            else if (cardCost[i].type == RESSOURCE.ANY)
            {
                if (!favor.Contains(RESSOURCE.ABYSS)) favor.Add(RESSOURCE.ABYSS);
                if (!favor.Contains(RESSOURCE.MACHINES)) favor.Add(RESSOURCE.MACHINES);
                if (!favor.Contains(RESSOURCE.BLOOD)) favor.Add(RESSOURCE.BLOOD);
                if (!favor.Contains(RESSOURCE.ENERGY)) favor.Add(RESSOURCE.ENERGY);
                if (!favor.Contains(RESSOURCE.DREAM)) favor.Add(RESSOURCE.DREAM);
            }
            else if (cardCost[i].type > RESSOURCE.HARVESTSIZE && cardCost[i].type < RESSOURCE.WILDCARD)
            {
                if (cardCost[i].type == RESSOURCE.MACABY)
                {
                    if (!favor.Contains(RESSOURCE.MACHINES)) favor.Add(RESSOURCE.MACHINES);
                    if (!favor.Contains(RESSOURCE.ABYSS)) favor.Add(RESSOURCE.ABYSS);
                }
                else if (cardCost[i].type == RESSOURCE.BLOABY)
                {
                    if (!favor.Contains(RESSOURCE.BLOOD)) favor.Add(RESSOURCE.BLOOD);
                    if (!favor.Contains(RESSOURCE.ABYSS)) favor.Add(RESSOURCE.ABYSS);
                }
                else if (cardCost[i].type == RESSOURCE.ENEABY)
                {
                    if (!favor.Contains(RESSOURCE.ENERGY)) favor.Add(RESSOURCE.ENERGY);
                    if (!favor.Contains(RESSOURCE.ABYSS)) favor.Add(RESSOURCE.ABYSS);
                }
                else if (cardCost[i].type == RESSOURCE.DREABY)
                {
                    if (!favor.Contains(RESSOURCE.DREAM)) favor.Add(RESSOURCE.DREAM);
                    if (!favor.Contains(RESSOURCE.ABYSS)) favor.Add(RESSOURCE.ABYSS);
                }
                else if (cardCost[i].type == RESSOURCE.BLOMAC)
                {
                    if (!favor.Contains(RESSOURCE.BLOOD)) favor.Add(RESSOURCE.BLOOD);
                    if (!favor.Contains(RESSOURCE.MACHINES)) favor.Add(RESSOURCE.MACHINES);
                }
                else if (cardCost[i].type == RESSOURCE.ENEMAC)
                {
                    if (!favor.Contains(RESSOURCE.ENERGY)) favor.Add(RESSOURCE.ENERGY);
                    if (!favor.Contains(RESSOURCE.MACHINES)) favor.Add(RESSOURCE.MACHINES);
                }
                else if (cardCost[i].type == RESSOURCE.DREMAC)
                {
                    if (!favor.Contains(RESSOURCE.DREAM)) favor.Add(RESSOURCE.DREAM);
                    if (!favor.Contains(RESSOURCE.MACHINES)) favor.Add(RESSOURCE.MACHINES);
                }
                else if (cardCost[i].type == RESSOURCE.ENEBLO)
                {
                    if (!favor.Contains(RESSOURCE.ENERGY)) favor.Add(RESSOURCE.ENERGY);
                    if (!favor.Contains(RESSOURCE.BLOOD)) favor.Add(RESSOURCE.BLOOD);
                }
                else if (cardCost[i].type == RESSOURCE.DREBLO)
                {
                    if (!favor.Contains(RESSOURCE.DREAM)) favor.Add(RESSOURCE.DREAM);
                    if (!favor.Contains(RESSOURCE.BLOOD)) favor.Add(RESSOURCE.BLOOD);
                }
                else if (cardCost[i].type == RESSOURCE.DREENE)
                {
                    if (!favor.Contains(RESSOURCE.DREAM)) favor.Add(RESSOURCE.DREAM);
                    if (!favor.Contains(RESSOURCE.ENERGY)) favor.Add(RESSOURCE.ENERGY);
                }
            }
        }

        return favor;
    }

    public string ConvertReserveToString(List<RESSOURCELIST> reserve)
    {
        string tmp = "";
        for (int i = 0; i < reserve.Count; i++)
        {
            int amount = reserve[i].multiplier;
            int type = ((int)reserve[i].type);
            tmp += amount.ToString() + " " + type.ToString() + " ";
        }

        return tmp;
    }

    public void CancelPayCost()
    {
        if (currentCard != null && (currentCard.state.zone == PLAYZONE.HAND) && stack.stackAbilities.Count > 0 && (stack.stackAbilities[0].fromCard == currentCard))
        {
            currentCard.stack = false;
            stack.RemoveAbility(stack.stackAbilities[0].stackID.ToString());
        }

        currentCard = null;

        costToPayString = "";
        costToPay.Clear();
        playerScript.UpdatePlayerReserve(playerReserve, playerReserve);

        playerMessage.text = "";
        playerMessage.gameObject.SetActive(false);

        forceTarget = false;
        waitForTarget = false;
        ShowConfirmPopUp(false);
        SendServerMessage(MSGID.CANCEL, "");
    }

    public void TargetCard(GameObject card)
    {
        //select a target card
    }

    //Called when user releases on the button
    public void ConfirmAttackButton()
    {
        StartCoroutine(ResolveAttack());
    }

    public IEnumerator ResolveAttack()
    {
        damageResolve = true;
        waitForAttack = false;

        damageResolve = false;
        yield return null;
    }

    public void DisengageAll()
    {
        for (int i = 0; i < playerScript.battlefieldPileList.Count; i++)
        {
            playerScript.battlefieldPileList[i].GetComponent<CardScript>().CardDisengage();
        }

        for (int i = 0; i < opponentScript.battlefieldPileList.Count; i++)
        {
            opponentScript.battlefieldPileList[i].GetComponent<CardScript>().CardDisengage();
        }
    }

    public void ResolveAttack(CardScript attacker, CardScript defender)
    {
        int defTmpPow = defender.tmpAttackPower;
        int attTmpPow = attacker.tmpAttackPower;
        waitForDamage = true;

        //CARD RIPOSTE
        if (defender.state.currentOwner == gc.playerID && attacker.state.currentOwner == gc.playerID)
        {
            CardRiposte(defender.state.deckCardID + " " + attacker.state.deckCardID + " " + attTmpPow + " " + attTmpPow);
        }

        attacker.CardDisengage();
        defender.CardDisengage();
    }

    public void ConfirmResolve()
    {
        if (replay) return;
        confirmPopUp.SetActive(true);
    }

    public void ConfirmButton()
    {
        SendServerMessage(MSGID.CONFIRM, "");
        confirmPopUp.SetActive(false);
    }

    public void CancelButton()
    {
        SendServerMessage(MSGID.CANCEL, "");

        CancelTarget();
        confirmPopUp.SetActive(false);
    }

    public void SelectTarget(PlayerAppScript playerScript, bool force)
    {
        if (replay) return;
        if (currentCard != null)
        {
            //set a format for the user
            playerMessage.text = "Select a target";
            playerMessage.gameObject.SetActive(true);
            currentArrows.Add(ArrowFX(currentCard.transform.position + (Vector3.left * 1), Vector3.zero, false, Color.white, currentCard, null));
            forceTarget = force;

            waitForTarget = true;
            waitForPay = false;
            currentCard.state.selected = false;
        }
        else
        {
            Debug.Log("Select Target CurrentCard is NULL");
        }
    }

    public void CancelTarget()
    {
        if (currentCard != null && (currentCard.state.zone == PLAYZONE.HAND) && stack.stackAbilities.Count > 0 && (stack.stackAbilities[0].fromCard == currentCard))
        {
            currentCard.stack = false;
            stack.RemoveAbility(stack.stackAbilities[0].stackID.ToString());
        }

        currentCard = null;

        if (currentArrows.Count > 0)
        {
            for (int i = currentArrows.Count - 1; i >= 0; i--)
            {
                if (currentArrows[i].endCard == null)
                {
                    Destroy(currentArrows[i].gameObject);
                    currentArrows.RemoveAt(i);
                }
            }
        }


        costToPayString = "";
        costToPay.Clear();
        playerScript.UpdatePlayerReserve(playerReserve, playerReserve);


        playerMessage.text = "";
        playerMessage.gameObject.SetActive(false);

        forceTarget = false;
        waitForTarget = false;
        ShowConfirmPopUp(false);
    }


    public void ChangeCardZone(string args)
    {
        bool zoneChanged = false;
        Transform fxTarget = null;
        string[] split = args.Split(' ');
        for (int i = 0; i < split.Length - 1; i += 7)
        {
            uint deckCardID = uint.Parse(split[i]);
            uint newOwnerID = uint.Parse(split[i + 1]);
            uint attachParentIdCard = uint.Parse(split[i + 2]);
            uint newCardSetID = uint.Parse(split[i + 3]);
            int level = int.Parse(split[i + 4]);
            PLAYZONE newZone = (PLAYZONE)int.Parse(split[i + 5]);
            WHO who = (WHO)int.Parse(split[i + 6]);
            PlayerAppScript playerScriptNew = playerScript;
            if (newOwnerID != gc.playerID)
            {
                playerScriptNew = opponentScript;
            }

            CardScript card = FindCard(deckCardID); //card getting added
            CardScript attachParentCard = FindCard(attachParentIdCard); //who is the parent of that card
            if (attachParentCard == card)
            {
                attachParentCard = null;
                Debug.Log("WARNING: Parent of the card was the same as the card itself, loop detected...");
            }

            if (newOwnerID == gc.playerID && newZone > PLAYZONE.BATTLEFIELD)
            {
                newZone -= 5;
            }

            else if (newOwnerID != gc.playerID && newZone < PLAYZONE.BATTLEFIELD && newZone > PLAYZONE.OPPLAYER)
            {
                newZone += 5;
            }

            if (newCardSetID != 0)
            {
                if (card == null)
                {
                    Debug.Log("A new card has entered the game...");
                    CardInfo cinfo = gc.LoadCardID(newCardSetID);
                    if (cinfo.setCardID != 0)
                    {
                        card = Instantiate<GameObject>(cardPrefab, null).GetComponent<CardScript>();
                        card.boardPosition = new Vector3(0f, -1f, 0f);
                        card.finalPosition = card.boardPosition;
                        card.transform.position = card.boardPosition;
                        card.boardRotation = Quaternion.identity * Quaternion.Euler(90f, 0f, 0f);
                        card.transform.rotation = card.boardRotation;
                        card.game = this;
                        card.state.deckCardID = deckCardID;
                        card.parentCard = attachParentCard;
                        card.info = cinfo;
                        if (card.nft == null) card.nft = new RNFT();
                        card.nft.ID = newCardSetID;
                        card.nft.level = level;
                        card.state.owner = newOwnerID;
                        card.state.currentOwner = newOwnerID;
                        playerScriptNew.allCards.Add(card);
                    }
                }
                else //Card is known?
                {
                    if (card.info.setCardID == 0)
                    {
                        CardInfo cinfo = gc.LoadCardID(newCardSetID);
                        if (cinfo.setCardID != 0)
                        {
                            card.info = cinfo;
                            card.state.known = true;
                            if (card.nft == null) card.nft = new RNFT();
                            card.nft.ID = newCardSetID;
                            card.nft.level = level;
                        }
                        else
                        {
                            card.iconFG.sprite = null;
                            card.iconBG.sprite = null;
                            card.line.sprite = null;
                            card.rarity.sprite = null;
                            Debug.Log("OOPS, Card is null");
                        }
                    }
                }
            }

            if (card == null)
            {
                continue;
            }

            card.state.currentOwner = newOwnerID;


            PLAYZONE oldZone = card.state.zone;
            fxTarget = card.transform;
            if (oldZone == PLAYZONE.JUNK || oldZone == PLAYZONE.BATTLEFIELD || oldZone == PLAYZONE.HANDOP)
            {
                fxTarget = null;
            }

            card.stack = false;
            bool attach = true;
            if (oldZone == PLAYZONE.BATTLEFIELD && oldZone == newZone && card.parentCard == attachParentCard)
            {
                attach = false;
            }

            MoveCardToZone(card, newZone, playerScriptNew);
            AttachCards(card, attachParentCard, attach);


            switch (who)
            {
                case WHO.NONE:
                    card.cardHidden = true;
                    card.state.known = false;
                    card.state.revealed = false;
                    break;
                case WHO.KNOWN:
                    card.cardHidden = false;
                    card.state.known = true;
                    card.state.revealed = false;
                    break;
                case WHO.HIDDEN:
                    card.cardHidden = true;
                    card.state.known = false;
                    card.state.revealed = false;
                    break;
                case WHO.REVEALED:
                    card.cardHidden = false;
                    card.state.known = true;
                    card.state.revealed = true;
                    break;
            }

            if (newZone == oldZone || newZone != PLAYZONE.BATTLEFIELD)
            {
                if (newZone != oldZone && oldZone == PLAYZONE.BATTLEFIELD)
                {
                    card.ResetCard();
                } //reset attack and counters?
            }

            card.UpdateCardText();

            PlaceCardOnBoard(card, newZone, playerScriptNew);

            if (newZone == PLAYZONE.HAND)
            {
                playerScript.RefreshHandRow(card);
                gc.audioControl.AddSfx(SFX.CARDFLICK, true, card.transform.position);
            }
            else if (newZone == PLAYZONE.HANDOP)
            {
                opponentScript.RefreshHandRow(card);
            }

            if (newZone != oldZone)
            {
                if (!zoneChanged)
                {
                    zoneChanged = true;
                    if (fxTarget == null)
                    {
                        fxTarget = card.transform;
                    }
                }
            }

            if (fxTarget == null)
            {
                fxTarget = card.transform;
            }
        }

        if (zoneChanged)
        {
            SpawnFX(fxTarget);
        }

        waitForPay = false;
        currentCard = null;
        HideCardPopup();
        payPopUp.SetActive(false);
        waitForPay = false;
        payWildcardPopUp.SetActive(false);
        nPasses = 0;
    }

    public void PlaceCardOnBoard(CardScript cs, PLAYZONE targetZone, PlayerAppScript player)
    {
        if (targetZone == PLAYZONE.EXILE)
        {
            cs.boardPosition = player.exilePos.position;
        }

        else if (targetZone == PLAYZONE.BATTLEFIELD)
        {
            if (cs.info.categoryID == TYPE.Ally || cs.info.categoryID == TYPE.Reaper)
            {
                cs.boardPosition = player.battlefieldOffensePos.position;
            }
            else if (cs.info.types.Contains(TYPE.Battlefield))
            {
                cs.boardPosition = battlefieldZone.transform.position;
            }
            else
            {
                cs.boardPosition = player.battlefieldDefensePos.position;
            }
        }
        else if (targetZone >= PLAYZONE.HAND && targetZone <= PLAYZONE.JUNK)
        {
            cs.boardRotation = Quaternion.identity * Quaternion.Euler(90f, 0f, 0f);

            if (cs.state.zone == PLAYZONE.HAND)
            {
                cs.boardPosition = playerScript.handPos.transform.position;
                cs.boardRotation = Quaternion.AngleAxis(90f, Vector3.right) * Quaternion.AngleAxis(0f, Vector3.forward) *
                                   Quaternion.AngleAxis(5f, Vector3.up);
            }
            else if (cs.state.zone == PLAYZONE.DRAW)
            {
                cs.boardPosition = playerScript.drawPos.transform.position;
            }
            else if (cs.state.zone == PLAYZONE.DISCARD)
            {
                cs.boardPosition = playerScript.discardPos.transform.position;
            }
            else if (cs.state.zone == PLAYZONE.JUNK)
            {
                cs.boardPosition = playerScript.junkPos.transform.position;
            }

            cs.boardPosition.y = (cs.state.pileIndex * 0.05f) + 0.01f;
        }
        else if (targetZone >= PLAYZONE.HANDOP && targetZone <= PLAYZONE.JUNKOP)
        {
            cs.boardRotation = Quaternion.identity * Quaternion.Euler(90f, 0f, 0f);

            if (cs.state.zone == PLAYZONE.HANDOP)
            {
                cs.boardPosition = opponentScript.handPos.transform.position;
                cs.boardRotation = Quaternion.AngleAxis(90f, Vector3.right) * Quaternion.AngleAxis(0f, Vector3.forward) *
                                   Quaternion.AngleAxis(5f, Vector3.up);
            }
            else if (cs.state.zone == PLAYZONE.DRAWOP)
            {
                cs.boardPosition = opponentScript.drawPos.transform.position;
            }
            else if (cs.state.zone == PLAYZONE.DISCARDOP)
            {
                cs.boardPosition = opponentScript.discardPos.transform.position;
            }
            else if (cs.state.zone == PLAYZONE.JUNKOP)
            {
                cs.boardPosition = opponentScript.junkPos.transform.position;
            }

            cs.boardPosition.y = (cs.state.pileIndex * 0.05f) + 0.01f;
        }
    }

    public void HandCard(PlayerAppScript player, MSGID msgID, string args)
    {
        string[] split = args.Split(' ');
        for (int i = 0; i < split.Length - 1; i += 2)
        {
            if (split[i] == "") continue;
            uint deckCardID = uint.Parse(split[i]);
            uint newCardSetID = uint.Parse(split[i + 1]);
            CardScript card = FindCard(deckCardID); //card getting added

            if (card == null)
            {
                Debug.Log("OOPS, card script is null?");
            }
            else if (card.info.setCardID == 0)
            {
                CardInfo cinfo = gc.LoadCardID(newCardSetID);
                if (cinfo.setCardID != 0)
                {
                    card.info = cinfo;
                    card.state.known = true;
                    MoveCardToZone(card, PLAYZONE.HAND, player);
                }
                else
                {
                    Debug.Log("OOPS, Card is null");
                }
            }
        }
    }

    public void Shuffle(PlayerAppScript player, string args)
    {
        //delete all the discards

        for (int i = player.discardPileList.Count - 1; i >= 0; i--)
        {
            player.allCards.Remove(player.discardPileList[i].GetComponent<CardScript>());
            Destroy(player.discardPileList[i]);
        }

        player.discardPileList.Clear();

        for (int i = player.drawPileList.Count - 1; i >= 0; i--)
        {
            player.allCards.Remove(player.drawPileList[i].GetComponent<CardScript>());
            Destroy(player.drawPileList[i]);
        }

        player.drawPileList.Clear();

        string[] split = args.Split(',');
        for (int i = 0; i < split.Length; i++)
        {
            if (split[i] == "") continue;

            uint deckCardID = uint.Parse(split[i]);
            CardScript newCardScript = Instantiate<GameObject>(cardPrefab, null).GetComponent<CardScript>();
            newCardScript.boardPosition = new Vector3(0f, -1f, 0f);
            newCardScript.finalPosition = newCardScript.boardPosition;
            newCardScript.transform.position = newCardScript.boardPosition;
            newCardScript.boardRotation = Quaternion.identity * Quaternion.Euler(90f, 0f, 0f);
            newCardScript.transform.rotation = newCardScript.boardRotation;
            newCardScript.game = this;
            newCardScript.state.deckCardID = deckCardID;
            player.allCards.Add(newCardScript);
            if (player == playerScript)
            {
                newCardScript.state.owner = gc.playerID;
                newCardScript.state.currentOwner = gc.playerID;
                MoveCardToZone(newCardScript, PLAYZONE.DRAW, player);
            }
            else
            {
                newCardScript.state.owner = opponentID;
                newCardScript.state.currentOwner = opponentID;
                MoveCardToZone(newCardScript, PLAYZONE.DRAWOP, opponentScript);
            }

            newCardScript.boardPosition = player.drawPos.position; //might as wel just fix the "from beginning"
            newCardScript.boardPosition.y = (newCardScript.state.pileIndex * 0.05f) + 0.01f;
        }
    }

    public void DestroyPlayerCards(PlayerAppScript player)
    {
        Debug.Log("CLEAR ALL CARDS");
        for (int i = player.allCards.Count - 1; i >= 0; i--)
        {
            Destroy(player.allCards[i].gameObject);
        }

        player.allCards.Clear();
        player.drawPileList.Clear();
        player.battlefieldPileList.Clear();
        player.handPileList.Clear();
        player.junkPileList.Clear();
        player.discardPileList.Clear();
        player.sidePileList.Clear();

        //clear attack stuffs
        player.attackRow.Clear();
        player.defendRow.Clear();
        player.effectRow.Clear();
    }


    public CardScript CreatePlayerCard(uint deckCardID)
    {
        CardScript newCardScript = Instantiate<GameObject>(cardPrefab, null).GetComponent<CardScript>();
        newCardScript.boardPosition = new Vector3(0f, -1f, 0f);
        newCardScript.finalPosition = newCardScript.boardPosition;
        newCardScript.transform.position = newCardScript.boardPosition;
        newCardScript.boardRotation = Quaternion.identity * Quaternion.Euler(90f, 0f, 0f);
        newCardScript.transform.rotation = newCardScript.boardRotation;
        newCardScript.game = this;
        newCardScript.state.deckCardID = deckCardID;
        newCardScript.state.owner = gc.playerID;
        newCardScript.state.currentOwner = gc.playerID;
        newCardScript.state.known = false;
        newCardScript.state.revealed = false;
        newCardScript.cardHidden = true;

        playerScript.allCards.Add(newCardScript);
        MoveCardToZone(newCardScript, PLAYZONE.DRAW, playerScript);

        return newCardScript;
    }

    public CardScript CreateOpponentCard(uint deckCardID)
    {
        CardScript newCardScript = Instantiate<GameObject>(cardPrefab, null).GetComponent<CardScript>();
        newCardScript.boardPosition = new Vector3(0f, -1f, 0f);
        newCardScript.finalPosition = newCardScript.boardPosition;
        newCardScript.transform.position = newCardScript.boardPosition;
        newCardScript.boardRotation = Quaternion.identity * Quaternion.Euler(90f, 0f, 0f);
        newCardScript.transform.rotation = newCardScript.boardRotation;
        newCardScript.game = this;
        newCardScript.state.deckCardID = deckCardID;
        newCardScript.state.owner = opponentID;
        newCardScript.state.currentOwner = opponentID;
        newCardScript.state.known = false;
        newCardScript.state.revealed = false;
        newCardScript.cardHidden = true;

        opponentScript.allCards.Add(newCardScript);
        MoveCardToZone(newCardScript, PLAYZONE.DRAWOP, opponentScript);

        return newCardScript;
    }

    public void CreateCard(uint newCardSetID)
    {
        CardScript newCardScript = Instantiate<GameObject>(cardPrefab, null).GetComponent<CardScript>();
        newCardScript.boardPosition = new Vector3(0f, -1f, 0f);
        newCardScript.finalPosition = newCardScript.boardPosition;
        newCardScript.transform.position = newCardScript.boardPosition;
        newCardScript.boardRotation = Quaternion.identity * Quaternion.Euler(90f, 0f, 0f);
        newCardScript.transform.rotation = newCardScript.boardRotation;
        newCardScript.info = gc.LoadCardID(newCardSetID);
        newCardScript.game = this;
        newCardScript.state.deckCardID = uniqueCardIDCounter;
        newCardScript.state.owner = gc.playerID;
        newCardScript.state.currentOwner = gc.playerID;
        newCardScript.state.known = true;
        newCardScript.state.revealed = true;
        newCardScript.cardHidden = false;
        uniqueCardIDCounter++;

        MoveCardToZone(newCardScript, PLAYZONE.BATTLEFIELD, playerScript);
        deck.Add(new DECKCARDID(newCardScript.state.deckCardID, newCardSetID));
        playerScript.allCards.Add(newCardScript);
    }

    public void CreateCard(uint owner, uint newCardDeckID, uint newCardSetID, PLAYZONE zone, bool pawn, bool onStack)
    {
        CardScript newCardScript = Instantiate<GameObject>(cardPrefab, GetParentFromZone(zone, owner)).GetComponent<CardScript>();

        PlayerAppScript playScript = playerScript;
        if (owner != gc.playerID)
        {
            playScript = opponentScript;
        }

        //place it in stack
        Vector3 screenPos = gameCamera.WorldToScreenPoint(stack.transform.position);
        screenPos.z = Vector3.Distance(gameCamera.transform.position, Vector3.up * 0.1f);
        // convert it to world point
        Vector3 worldCoord = gameCamera.ScreenToWorldPoint(screenPos);

        newCardScript.boardPosition = worldCoord;
        newCardScript.finalPosition = worldCoord;
        newCardScript.transform.position = worldCoord;
        newCardScript.boardRotation = Quaternion.identity * Quaternion.Euler(90f, 0f, 0f);
        newCardScript.transform.rotation = newCardScript.boardRotation;

        newCardScript.info = gc.LoadCardID(newCardSetID);
        newCardScript.game = this;
        newCardScript.state.deckCardID = newCardDeckID;
        newCardScript.state.owner = owner;
        newCardScript.state.currentOwner = owner;
        newCardScript.state.known = true;
        newCardScript.state.revealed = true;
        newCardScript.state.zone = zone;
        newCardScript.cardHidden = false;
        if (!newCardScript.info.types.Contains(TYPE.Pawn) && pawn)
            newCardScript.info.types.Add(TYPE.Pawn); //is not rebuilt in server, onlyclient
        newCardScript.UpdateCardText();

        playScript.allCards.Add(newCardScript);
        MoveCardToZone(newCardScript, zone, playScript);
    }

    public void ResolveCard(PlayerAppScript player, MSGID msgID, string args)
    {
        string[] split = args.Split(' ');
        uint deckCardID = uint.Parse(split[0]);
        uint newCardSetID = uint.Parse(split[1]);
        int level = int.Parse(split[2]);
        PLAYZONE newZone = (PLAYZONE)int.Parse(split[3]);

        CardScript card = FindCard(deckCardID);


        if (card == null)
        {
            CardInfo cinfo = gc.LoadCardID(newCardSetID);
            if (cinfo.setCardID != 0)
            {
                card = Instantiate<GameObject>(cardPrefab, null).GetComponent<CardScript>();
                card.boardPosition = new Vector3(0f, -1f, 0f);
                card.finalPosition = card.boardPosition;
                card.transform.position = card.boardPosition;
                card.boardRotation = Quaternion.identity * Quaternion.Euler(90f, 0f, 0f);
                card.transform.rotation = card.boardRotation;
                card.game = this;
                card.state.deckCardID = deckCardID;
                card.info = cinfo;
                if (msgID == MSGID.RESOLVECARD)
                {
                    card.state.owner = gc.playerID;
                }
                else
                {
                    card.state.owner = opponentID;
                }

                card.state.currentOwner = card.state.owner;

                if (card.info.categoryID == TYPE.Ally || card.info.categoryID == TYPE.Reaper)
                {
                    card.boardPosition = player.battlefieldOffensePos.position;
                }
                else if (card.info.types.Contains(TYPE.Battlefield))
                {
                    card.boardPosition = battlefieldZone.transform.position;
                }
                else
                {
                    card.boardPosition = player.battlefieldDefensePos.position;
                }

                player.allCards.Add(card);
            }
        }
        else if (card.info.setCardID == 0)
        {
            CardInfo cinfo = gc.LoadCardID(newCardSetID);
            if (cinfo.setCardID != 0)
            {
                card.info = cinfo;
            }
            else
            {
                card.iconFG.sprite = null;
                card.iconBG.sprite = null;
                card.line.sprite = null;
                card.rarity.sprite = null;
                Debug.Log("OOPS, Card is null");
            }
        }

        if (msgID == MSGID.RESOLVECARD)
        {
            card.state.owner = gc.playerID;
            card.state.currentOwner = gc.playerID;
        }
        else
        {
            card.state.owner = opponentID;
            card.state.currentOwner = opponentID;
        }


        if (msgID == MSGID.RESOLVECARD)
        {
            MoveCardToZone(card, newZone, playerScript);
        }
        else
        {
            MoveCardToZone(card, newZone, opponentScript);
        }

        card.state.known = true;
        card.state.revealed = true;
        card.cardHidden = false;
        SpawnFX(card.transform);
        waitForPay = false;
        HideCardPopup();
        payPopUp.SetActive(false);
        waitForPay = false;
        payWildcardPopUp.SetActive(false);
        nPasses = 0;
    }

    public void ChangeShowOriginal()
    {
        if (largeCardPopup.activeSelf)
        {
            ShowCardPopup(largeCardBackup, originalToggle.isOn);
        }
    }

    public void ShowCardPopup(CardScript card, bool original)
    {
        canvasScaler.GetComponent<Canvas>().sortingOrder = 15;
        int level = 0;
        if (card.nft != null)
        {
            level = card.nft.level;
        }

        largeCardBackup = card;
        largeCard.LoadCard(gc, MODULE.SHOW, card.info, level);
        CardInfo newInfo;
        if (original)
        {
            uint newID = largeCard.originalCard.cardSetID;

            for (int i = 0; i < card.info.abilities.Count; i++)
            {
                ABILITYLIST abl = card.info.abilities[i];
                if (abl.ability == ABILITY.TA_REVERT_COPY || abl.ability == ABILITY.TA_REVERT_COPY_EQUIP)
                {
                    newID = abl.cardRef;
                    break;
                }
            }

            newInfo = gc.LoadCardID(newID);
        }
        else
        {
            newInfo = new CardInfo(card.info);

            newInfo.costStr = Card.GetListString(card.state.treeCost);
            bool unit = true;
            if (card.info.categoryID == TYPE.Reaper || card.info.categoryID == TYPE.Ally || card.info.categoryID == TYPE.Construct)
            {
                unit = false;
            }

            if (card.state.treePower != 0)
            {
                newInfo.powerStr = card.state.treePower.ToString();
            }
            else if (card.info.powerRawStr == "*")
            {
                newInfo.powerStr = "*";
            }
            else if (card.state.treePower == 0 && unit)
            {
                newInfo.powerStr = "";
            }
            else
            {
                newInfo.powerStr = "0";
            }

            newInfo.harvestStr = Card.GetListString(card.state.treeHarvest);
        }

        if (newInfo.setCardID == 0) return;

        int level2 = 0;
        if (card.nft != null)
        {
            level2 = card.nft.level;
        }
        else
        {
            Debug.Log("Card nft is null?");
        }

        largeCard.LoadCard(gc, MODULE.SHOW, newInfo, level2);
        largeCard.originalCard.cardFront.SetActive(true);

        largeCardPopup.SetActive(true);
    }

    public void SelectCard(string args)
    {
        if (replay) return;

        if (currentMsg.msgId != MSGID.TAKEACTION && currentMsg.msgId != MSGID.PICKATTACKERS)
        {
            StopSelection();
        }

        string[] split = args.Split(';');
        choicePopUpScript.choiceAmount = int.Parse(split[0]);
        choicePopUpScript.choiceForce = split[1] == "1" ? true : false;
        string[] split1 = split[2].Split(' ');
        for (int i = 0; i < split1.Length; i++)
        {
            if (split1[i] == "") continue;

            uint deck = uint.Parse(split1[i]);
            CardScript card = FindCard(deck);
            if (card == null)
            {
                Debug.Log("Card is null? " + deck);
                continue;
            }

            choicePopUpScript.AddCardItem(card);
        }

        choicePopUpScript.selectionText.text = "Make your selection:";
        choicePopUpScript.callbackMsgId = MSGID.SELECTCARD;
        canvasScaler.GetComponent<Canvas>().sortingOrder = 15;
        choicePopUp.SetActive(true);
    }

    public bool CompatibleColor(RESSOURCE single, RESSOURCE multi)
    {
        //analyze
        if (multi == RESSOURCE.ANY && single >= RESSOURCE.ABYSS && single <= RESSOURCE.DREAM)
        {
            return true;
        }

        if (multi == RESSOURCE.MACABY)
        {
            if (single == RESSOURCE.MACHINES || single == RESSOURCE.ABYSS)
            {
                return true;
            }
        }

        if (multi == RESSOURCE.BLOABY)
        {
            if (single == RESSOURCE.BLOOD || single == RESSOURCE.ABYSS)
            {
                return true;
            }
        }

        if (multi == RESSOURCE.ENEABY)
        {
            if (single == RESSOURCE.ENERGY || single == RESSOURCE.ABYSS)
            {
                return true;
            }
        }

        if (multi == RESSOURCE.DREABY)
        {
            if (single == RESSOURCE.DREAM || single == RESSOURCE.ABYSS)
            {
                return true;
            }
        }

        if (multi == RESSOURCE.BLOMAC)
        {
            if (single == RESSOURCE.MACHINES || single == RESSOURCE.BLOOD)
            {
                return true;
            }
        }

        if (multi == RESSOURCE.ENEMAC)
        {
            if (single == RESSOURCE.MACHINES || single == RESSOURCE.ENERGY)
            {
                return true;
            }
        }

        if (multi == RESSOURCE.DREMAC)
        {
            if (single == RESSOURCE.MACHINES || single == RESSOURCE.DREAM)
            {
                return true;
            }
        }

        if (multi == RESSOURCE.ENEBLO)
        {
            if (single == RESSOURCE.ENERGY || single == RESSOURCE.BLOOD)
            {
                return true;
            }
        }

        if (multi == RESSOURCE.DREBLO)
        {
            if (single == RESSOURCE.DREAM || single == RESSOURCE.BLOOD)
            {
                return true;
            }
        }

        if (multi == RESSOURCE.DREENE)
        {
            if (single == RESSOURCE.ENERGY || single == RESSOURCE.DREAM)
            {
                return true;
            }
        }

        return false;
    }

    public void PickColor(string args)
    {
        if (replay) return;
        if (currentMsg.msgId != MSGID.TAKEACTION && currentMsg.msgId != MSGID.PICKATTACKERS)
        {
            StopSelection();
        }

        string[] split = args.Split(' ');
        uint deck = uint.Parse(split[0]);
        bool force = int.Parse(split[1]) == 1 ? true : false;
        int amount = int.Parse(split[2]);
        choicePopUpScript.choiceAmount = amount;
        choicePopUpScript.choiceForce = force;
        CardScript card = FindCard(deck);
        List<RESSOURCE> avaiable = new List<RESSOURCE>();

        if (card == null)
        {
            Debug.Log("Card is null? " + deck);
        }

        for (int i = 3; i < split.Length; i++) //convert string into ressource type
        {
            if (split[i] == "") continue;
            RESSOURCE tmp = ((RESSOURCE)int.Parse(split[i]));
            choicePopUpScript.AddColorItem(card, i, tmp);
        }

        choicePopUpScript.selectionText.text = "Make your selection:";
        choicePopUpScript.callbackMsgId = MSGID.PICKCOLOR;
        canvasScaler.GetComponent<Canvas>().sortingOrder = 15;
        choicePopUp.SetActive(true);
    }

    public void SelectAction(MSGID callbackMsgID, string args)
    {
        if (replay) return;

        if (currentMsg.msgId != MSGID.TAKEACTION && currentMsg.msgId != MSGID.PICKATTACKERS)
        {
            StopSelection();
        }

        string[] split = args.Split(';');
        choicePopUpScript.choiceAmount = int.Parse(split[0]);
        choicePopUpScript.choiceForce = split[1] == "1" ? true : false;
        string[] split1 = split[2].Split(' ');
        for (int i = 0; i < split1.Length; i++)
        {
            if (split1[i] == "") continue;
            string[] split2 = split1[i].Split(':');
            uint deck = uint.Parse(split2[0]);
            CardScript card = FindCard(deck);
            if (card == null)
            {
                Debug.Log("Card is null? " + deck);
                continue;
            }

            string hash = split2[1];
            int valid = int.Parse(split2[2]);
            choicePopUpScript.AddAbilityItem(card, i, callbackMsgID, hash, valid);
        }

        choicePopUpScript.selectionText.text = "Make your selection:";
        choicePopUpScript.callbackMsgId = callbackMsgID;
        canvasScaler.GetComponent<Canvas>().sortingOrder = 15;
        choicePopUp.SetActive(true);
    }

    public void ShowPilePopup(List<GameObject> list)
    {
        canvasScaler.GetComponent<Canvas>().sortingOrder = 15;
        ClearSelection();
        for (int i = pileParent.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(pileParent.transform.GetChild(i).gameObject);
        }

        pileCards = new List<GameObject>();
        refCardPile = list;

        for (int i = refCardPile.Count - 1; i >= 0; i--)
        {
            GameObject newCard = Instantiate(listCardPrefab, pileParent.transform);
            CardScript cs = refCardPile[i].GetComponent<CardScript>();

            if (!cs)
            {
                Debug.Log("Card Script is null?");
            }
            else
            {
                CardUIScript cid = newCard.GetComponent<CardUIScript>();
                cid.GetComponent<FixScrollRect>().parentScrollRect = pileParent.transform.parent.parent.GetComponent<ScrollRect>();
                cid.GetComponent<FixScrollRect>().parentCardUIItem = cid;
                int level = 0;
                if (cs.nft != null)
                {
                    level = cs.nft.level;
                }

                cid.LoadCardInfo(gc, cs, level);
                cid.cardDeckID = cs.state.deckCardID;
                cid.ownTokenGroup.SetActive(false);
                pileCards.Add(newCard);
            }
        }

        StartCoroutine(ResetToTop());
    }

    private IEnumerator ResetToTop()
    {
        yield return null;
        pilePopUp.transform.GetChild(2).GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
        pilePopUp.SetActive(true);
    }

    public void HidePilePopup()
    {
        canvasScaler.GetComponent<Canvas>().sortingOrder = 7;
        pilePopUp.SetActive(false);
    }

    public void HideCardPopup()
    {
        canvasScaler.GetComponent<Canvas>().sortingOrder = 7;
        if (waitForPay)
        {
            Debug.Log("PLAYER HAS CANCELED HIS PLAY");
            payPopUp.SetActive(false);
            waitForPay = false;
            playerScript.UpdatePlayerReserve(playerReserve, playerReserve);
            currentCard.state.selected = false;
        }

        largeCardPopup.SetActive(false);
        largeCard.ResetSortOrder();
    }

    public void ToggleEndGameBG()
    {
        if (endGameBG.activeSelf == false)
        {
            canvasScaler.GetComponent<Canvas>().sortingOrder = 15;
        }
        else
        {
            canvasScaler.GetComponent<Canvas>().sortingOrder = 7;
        }

        endGameBG.SetActive(!endGameBG.activeSelf);
    }

    public void EndGame()
    {
        ReplayStop();
        gameId = 0;
        sceneScale = 1f;
        canvasScaler.scaleFactor = sceneScale;
        StopSocket();
        lostConnection = false;
        destroySocket = false;
        waitingForConnection = false;
        gc.oppDisconnectNotif.SetActive(false);

        //reset settings
        DestroyGame();
    }

    //Wins the game
    public void WinGame()
    {
        gameEnded = true;
        HideCardPopup();
        nTurn = 0;
        startTime = Time.time;
        canvasScaler.GetComponent<Canvas>().sortingOrder = 15;
        endGameVictory.SetActive(true);
        endGamePopup.SetActive(true);
        gc.audioControl.ChangeSong(SONG.ENDGAME, true);
    }

    //Loses the game
    public void LooseGame()
    {
        gameEnded = true;
        HideCardPopup();
        nTurn = 0;
        startTime = Time.time;
        canvasScaler.GetComponent<Canvas>().sortingOrder = 15;
        endGameDefeat.SetActive(true);
        endGamePopup.SetActive(true);
        gc.audioControl.ChangeSong(SONG.ENDGAME, true);
    }

    //Shows the draw popup at the end of a game
    public void DrawGame()
    {
        gameEnded = true;
        HideCardPopup();
        nTurn = 0;
        startTime = Time.time;
        canvasScaler.GetComponent<Canvas>().sortingOrder = 15;
        endGameDraw.SetActive(true);
        endGamePopup.SetActive(true);
        gc.audioControl.ChangeSong(SONG.ENDGAME, true);
    }

    public void DestroyHand(PlayerAppScript targetPlayer)
    {
        for (int i = targetPlayer.handPileList.Count - 1; i >= 0; i--)
        {
            Destroy(targetPlayer.handPileList[i]);
        }

        targetPlayer.handPileList.Clear();
    }


    public void DestroyAllArrows(bool onlyCurrent)
    {
        for (int i = currentArrows.Count - 1; i >= 0; i--)
        {
            Destroy(currentArrows[i].gameObject);
        }

        currentArrows.Clear();
        if (!onlyCurrent)
        {
            for (int i = opponentTargetArrows.Count - 1; i >= 0; i--)
            {
                Destroy(opponentTargetArrows[i].gameObject);
            }

            opponentTargetArrows.Clear();
            for (int i = targetArrows.Count - 1; i >= 0; i--)
            {
                Destroy(targetArrows[i].gameObject);
            }

            targetArrows.Clear();
        }
    }

    public void DestroyGame()
    {
        //Destroy everything in the board
        ClearSelection();
        stack.Clear();
        DestroyAllArrows(false);

        playerScript.ClearAllCards();
        opponentScript.ClearAllCards();

        deck.Clear();
        nDeckCards = 0;
        uniqueCardIDCounter = 0;

        playerScript.ResetPlayerReserve();
        opponentScript.ResetPlayerReserve();

        nPasses = 0;
        stepByStep = false;
        passButton.SetActive(true);
        passButtonText.text = "Pass";
        autoPassButton.gameObject.SetActive(true);
        stepByStepButton.SetActive(false);

        playableCards.Clear();
        playableCardAbilityHashes.Clear();
        targetableCards.Clear();
        attackingCards.Clear();
        defendingCards.Clear();
        queueReceiveMSG.Clear();

        costToPayString = "";
        costToPay.Clear();

        playerMessage.text = "";
        playerMessage.gameObject.SetActive(false);

        forceTarget = false;
        waitForTarget = false;
        ShowConfirmPopUp(false);
        gc.oppDisconnectNotif.SetActive(false);
    }


    public void OpenMenu()
    {
        canvasScaler.GetComponent<Canvas>().sortingOrder = 15;
        menuPopup.SetActive(true);
    }

    public void CloseMenu()
    {
        canvasScaler.GetComponent<Canvas>().sortingOrder = 7;
        menuPopup.SetActive(false);
    }


    public void HarvestEffect(string args)
    {
        //0 for opponent reserve
        //else card deckId
        string[] splitArgs = args.Split(' ');
        for (int i = 0; i < splitArgs.Length - 1; i += 3)
        {
            uint deckId = uint.Parse(splitArgs[i]);
            if (deckId == 0)
            {
                RESSOURCELIST ressource = new RESSOURCELIST();
                ressource.multiplier = int.Parse(splitArgs[i + 1]);
                ressource.type = (RESSOURCE)int.Parse(splitArgs[i + 2]);
                particleScript.CreateHarvestFX(opponentScript, ressource, opponentScript.reserve.transform.position);
            }
            else
            {
                CardScript card = FindCard(deckId);
                RESSOURCELIST ressource = new RESSOURCELIST();
                ressource.multiplier = int.Parse(splitArgs[i + 1]);
                ressource.type = (RESSOURCE)int.Parse(splitArgs[i + 2]);
                particleScript.CreateHarvestFX(opponentScript, ressource, card.transform.position);
            }
        }
    }

    public void CreateTargetArrow(CardScript startCard, CardScript endCard)
    {
        currentArrows.Add(ArrowFX(startCard.transform.position, endCard.transform.position, true, Color.white, startCard, endCard));
    }

    public void AttachOpponentCards(string args)
    {
        //childID, parentID
        string[] split = args.Split(' ');
        for (int i = 0; i < split.Length - 1; i += 2)
        {
            uint child = uint.Parse(split[i]);
            uint parent = uint.Parse(split[i + 1]);

            CardScript childCard = FindCard(child);
            CardScript parentCard = FindCard(parent);
            if (childCard == null) continue; //ERROR

            if (parentCard == null) //not attached
            {
                childCard.boardPosition.x = childCard.transform.position.x;
                childCard.boardPosition.y = childCard.transform.position.y;
            }

            AttachCards(childCard, parentCard, true);
        }
    }

    public void AttachCards(CardScript child, CardScript parent, bool revealPath)
    {
        bool reattach = true;
        if (child.parentCard != null)
        {
            child.parentCard.childCards.Remove(child);
            child.parentCard.RefreshCardSlots();
            if (parent == null)
            {
                child.parentCard.CollapseChildren();
            }

            reattach = false;
        }

        child.GetComponent<BoxCollider>().enabled = true;


        if (parent == null)
        {
            child.parentCard = null;
            child.gameObject.SetActive(true);
            if (!reattach)
            {
                nPasses = 0;
                
                if (child.state.zone == PLAYZONE.BATTLEFIELD && child.info.categoryID == TYPE.Equipment && timeline.playerPriority)
                {
                    if (PlayerPrefs.GetInt("tutorial" + (int)TUTORIAL.EQUIP) == 1)
                    {
                        if (PlayerPrefs.GetInt("tutorial" + (int)TUTORIAL.EQUIPNONE) == 1)
                        {
                            tutorial.ShowPopUp(TUTORIAL.EQUIPTWICE);
                        }
                    }
                }
            }
        }
        else
        {
            child.parentCard = parent;

            if ((!reattach) && (!revealPath) && (parent.browseChild == false))
            {
                child.gameObject.SetActive(false);
            }
            else
            {
                child.gameObject.SetActive(true);
            }

            child.parentCard.RefreshAttachmentRow(child);
            child.parentCard.RefreshCardSlots();

            child.state.currentOwner = parent.state.currentOwner;

            if (reattach == true) //untap equipment card is attatched for the 1st time only
            {
                if (child.info.categoryID == TYPE.Equipment)
                {
                    child.state.tap = false;
                }
            }

            if (revealPath)
            {
                child.RevealPath();
            }

            DestroyAllArrows(true);
        }

        if (!child.state.tap)
        {
            child.boardRotation = Quaternion.identity * Quaternion.Euler(90f, 0f, 0f);
        }
        else
        {
            child.boardRotation = Quaternion.identity * Quaternion.Euler(90f, 0f, -20f);
        }

        playerScript.RefreshBattlefieldRows(child);
        opponentScript.RefreshBattlefieldRows(child);
    }

    public void CardWorship(string args)
    {
        string[] split = args.Split(' ');
        uint deckId = uint.Parse(split[0]);
        int lvl = int.Parse(split[1]);
        CardScript card = FindCard(deckId);
        if (card != null)
        {
            card.state.nWorship = lvl;
            card.UpdateCardText();
            GameObject myFX = Instantiate(worshipPrefab, null);
            myFX.transform.position = card.stars[lvl - 1].gameObject.transform.position;
            myFX.transform.rotation = gameCamera.transform.rotation;
            myFX.transform.localScale = Vector3.one * sceneScale * 0.6f;
        }
    }

    public void CopyCard(string args)
    {
        string[] split = args.Split(' ');
        uint deckId = uint.Parse(split[0]);
        uint infoId = uint.Parse(split[1]);
        CardScript card = FindCard(deckId);
        if (card != null)
        {
            card.info = gc.LoadCardID(infoId);
            card.damageCounterValue = 0;
        }
    }

    public List<GameObject> GetCardList(Transform parent)
    {
        if (parent == null || parent == gameObject.transform)
        {
            return null;
        }

        PlayerAppScript ps = null;
        if (parent.parent == playerScript.gameObject.transform)
        {
            ps = playerScript;
        }
        else if (parent.parent == opponentScript.gameObject.transform)
        {
            ps = opponentScript;
        }

        if (ps == null)
        {
            return null;
        }

        if (parent == ps.handPos)
        {
            return ps.handPileList;
        }

        if (parent == ps.junkPos)
        {
            return ps.junkPileList;
        }

        if (parent == ps.drawPos)
        {
            return ps.drawPileList;
        }

        if (parent == ps.discardPos)
        {
            return ps.discardPileList;
        }

        if (parent == ps.battlefieldOffensePos || parent == ps.battlefieldDefensePos)
        {
            return ps.battlefieldPileList;
        }

        if (parent == ps.exilePos)
        {
            return ps.exilePileList;
        }

        return null;
    }
        
        
    public Transform GetParentFromZone(PLAYZONE zone, uint ownerID)
    { 
        PlayerAppScript ps = null;
        if (zone > PLAYZONE.OPPLAYER && zone < PLAYZONE.BATTLEFIELD)
        {
            ps = playerScript;
        }
        else if(zone > PLAYZONE.BATTLEFIELD)
        {
            ps = opponentScript;
            zone -= 5;
        }
        else if (ownerID == gc.playerID)
        {
            ps = playerScript;
        }
        else
        {
            ps = opponentScript;
        }

        if (zone == PLAYZONE.HAND)
        {
            return ps.handPos;
        }

        if (zone == PLAYZONE.JUNK)
        {
            return ps.junkPos;
        }

        if (zone == PLAYZONE.DRAW)
        {
            return ps.drawPos;
        }

        if (zone == PLAYZONE.DISCARD)
        {
            return ps.discardPos;
        }

        if (zone == PLAYZONE.BATTLEFIELD)
        {
            return ps.battlefieldOffensePos;
        }

        if (zone == PLAYZONE.EXILE)
        {
            return ps.exilePos;
        }

        return ps.battlefieldOffensePos;
    }
        
    public void MoveCardToZone(CardScript cs, PLAYZONE zone, PlayerAppScript target)
    {
        if (cs == null)
        {
            return;
        }
        PLAYZONE originalZone = cs.state.zone;
        //Remove from original list, original list is computed from current parent
        List<GameObject> originList = GetCardList(cs.transform.parent);
        if (originList != null)
        {
            originList.Remove(cs.gameObject);
        }

        cs.transform.SetParent(GetParentFromZone(zone, cs.state.currentOwner));

        List<GameObject> targetList = GetCardList(cs.transform.parent);
        if (targetList != null)
        {
            targetList.Add(cs.gameObject);
        }

        cs.state.zone = zone; //precomputed to lock argument errors

        int offset = 0;

        if (zone == PLAYZONE.HAND)
        {
            offset = 150;
        }
        else if (zone == PLAYZONE.JUNK)
        {
            offset = 100;
        }
        else if (zone == PLAYZONE.DRAW)
        {
            offset = 50;
        }
        else if (zone == PLAYZONE.DISCARD)
        {
            offset = 0;
        }


        for (int i = 0; i < targetList.Count; i++)
        {
            targetList[i].GetComponent<CardScript>().state.pileIndex = i;
            targetList[i].GetComponent<CardScript>().sortingGroup.sortingOrder = i + offset;
        }

        if (originList != null)
        {
            // The cards left behind keep the offset of the zone they are in.
            int originOffset = originalZone == PLAYZONE.HAND ? 150 : originalZone == PLAYZONE.JUNK ? 100 : originalZone == PLAYZONE.DRAW ? 50 : 0;
            for (int i = 0; i < originList.Count; i++)
            {
                originList[i].GetComponent<CardScript>().state.pileIndex = i;
                originList[i].GetComponent<CardScript>().sortingGroup.sortingOrder = i + originOffset;
            }
        }

        if (zone != PLAYZONE.BATTLEFIELD)
        {
            playerScript.RefreshHandRow(cs);
            opponentScript.RefreshHandRow(cs);
            if (originalZone == PLAYZONE.BATTLEFIELD)
            {
                //If we remove from battlefield, make sure we bring back the original face...
                //Remember that flipping changes the deckCardID, so this shouldnt be reset
                if (cs.state.zone != PLAYZONE.BATTLEFIELD)
                {
                    if (cs.state.previousSetID != 0)
                    {
                        cs.info = gc.LoadCardID(cs.state.previousSetID);
                        cs.state.previousSetID = 0;
                    }
                }
            }

            cs.ResetCard();
        }
        else
        {
            cs.hover = false; //"reset", the card is not hovering anymore
            playerScript.RefreshBattlefieldRows(cs);
            opponentScript.RefreshBattlefieldRows(cs);
            if (originalZone == PLAYZONE.HAND || originalZone == PLAYZONE.HANDOP)
            {
                gc.audioControl.AddSfx(SFX.CARDWHOOSH, true, cs.transform.position);
            }
        }

        if (zone != originalZone)
        {
            nPasses = 0;
        }
    }

    public void SpawnFX(Transform trans)
    {
        if (replay) return;
        GameObject myFX = Instantiate(spawnPrefab, null);
        myFX.GetComponent<SingleFXScript>().follow = trans;
        myFX.transform.localScale = Vector3.one * sceneScale;
        myFX.transform.position = trans.position + (Vector3.up * 0.2f);
        myFX.transform.rotation = Quaternion.identity * Quaternion.Euler(90f, 0f, 0f);
    }

    public void OrbExplosionFX(Transform trans)
    {
        GameObject myFX = Instantiate(orbExplosionPrefab, null);
        ExplosionScript explosion = myFX.GetComponent<ExplosionScript>();
        explosion.game = this;
        explosion.card = trans.gameObject;
        explosion.cardPosition = trans.position;
        myFX.transform.position = trans.position + (Vector3.up * 0.2f);
        myFX.transform.rotation = Quaternion.identity * Quaternion.Euler(90f, 0f, 0f);
    }

    public void WhoGoesFirst(uint pid)
    {
        bool firstPlayer = false;
        if (pid == gc.playerID)
        {
            firstPlayer = true;
        }

        timeline.playerActive = firstPlayer;
        timeline.playerPriority = firstPlayer;
        nPasses = 0;
        nTurn = 0;
        startTime = Time.time;
    }

    public bool CheckTargetCycle(CardScript targetCard, List<ArrowScript> targetList)
    {
        for (int i = 0; i < targetList.Count; i++)
        {
            ArrowScript tmp = targetList[i];
            CardScript cs = tmp.startCard;
            if (tmp.startCard != null && tmp.endCard != null) continue;
            if (targetCard == cs)
            {
                Debug.Log("Cannot target itself");
                targetList.Remove(tmp);
                Destroy(tmp.gameObject);
                return true;
            }

            List<CardScript> allChildren = new List<CardScript>(cs.childCards);
            for (int j = 0; j < allChildren.Count; j++)
            {
                allChildren.AddRange(allChildren[j].childCards);

                if (targetCard == allChildren[j])
                {
                    Debug.Log("Cycle down");
                    return true;
                }
            }
        }

        return false;
    }

    //Called on every pointer down while a target is awaited
    public void ResolveTargetArrow(CardScript targetCard)
    {
        if (targetCard == null)
        {
            if (forceTarget)
            {
                return;
            }

            if (currentCard != null)
            {
                if ((currentCard.state.zone == PLAYZONE.HAND) && (currentCard.stack == true))
                {
                    currentCard.stack = false;
                }
            }

            currentCard = null;

            CancelTarget();

            if (currentMsg.expected.Contains(MSGID.TARGET))
            {
                SendServerMessage(MSGID.TARGET, "0");
            }
            else if (currentMsg.expected.Contains(MSGID.TARGETADD))
            {
                SendServerMessage(MSGID.CANCEL, "0");
            }

            return;
        }
        else
        {
            if (!(targetCard == null || targetableCards.Contains(targetCard.state.deckCardID)))
            {
                return;
            }
        }

        bool foundFreeArrow = false;
        for (int i = 0; i < currentArrows.Count; i++)
        {
            ArrowScript tmp = currentArrows[i];
            if (tmp.startCard == currentCard && tmp.endCard == targetCard)
            {
                if (currentMsg.expected.Contains(MSGID.TARGETDEL))
                {
                    Destroy(currentArrows[i].gameObject); //tmpArrow stays alive
                    currentArrows.RemoveAt(i);

                    string targetId = targetCard.state.deckCardID.ToString();
                    playerMessage.gameObject.SetActive(false);
                    Debug.Log("REMOVE TARGET " + targetCard.state.deckCardID);
                    SendServerMessage(MSGID.TARGETDEL, targetId);
                    waitForTarget = false;
                    return;
                }
            }

            else if (tmp.startCard == null || tmp.endCard == null)
            {
                if (tmp.startCard != null && tmp.endCard == null)
                {
                    foundFreeArrow = true;
                    tmp.endCard = targetCard;
                    tmp.locked = true;
                    if (targetCard == currentCard.parentCard && currentMsg.msgId == MSGID.TARGET)
                    {
                        Destroy(currentArrows[i].gameObject); //tmpArrow stays alive
                        currentArrows.RemoveAt(i);
                    }

                    break;
                }
            }
        }

        if (!foundFreeArrow)
        {
            if (currentMsg.expected.Contains(MSGID.TARGET))
            {
                Debug.Log("Could not find a free arrow?");
            }
        }

        if (currentMsg.expected.Contains(MSGID.TARGET))
        {
            string targetId = targetCard.state.deckCardID.ToString();
            playerMessage.gameObject.SetActive(false);
            SendServerMessage(MSGID.TARGET, targetId);
        }
        else if (currentMsg.expected.Contains(MSGID.TARGETADD))
        {
            string targetId = targetCard.state.deckCardID.ToString();
            playerMessage.gameObject.SetActive(false);
            SendServerMessage(MSGID.TARGETADD, targetId);
        }

        waitForTarget = false;
    }

    public void OpponentAttackTargets(string args)
    {
        string[] split = args.Split(' ');
        if (split.Length < 2)
        {
            for (int i = 0; i < opponentTargetArrows.Count; i++)
            {
                Destroy(opponentTargetArrows[i].gameObject);
            }

            opponentTargetArrows.Clear();
        }
        else
        {
            for (int i = 0; i < split.Length - 1; i += 2)
            {
                uint startID = uint.Parse(split[i]);
                uint endID = uint.Parse(split[i + 1]);
                CardScript startCard = FindCard(startID);
                CardScript endCard = FindCard(endID);
                startCard.CardEngage();
                endCard.CardEngage();
                opponentTargetArrows.Add(ArrowFX(Vector3.zero, Vector3.zero, true, Color.white, startCard, endCard));
            }
        }
        nPasses = 0;
    }

    public int SetCardsPreviewDamage(CardScript attacker, CardScript defender, ArrowScript arrow, bool precompute = true)
    {
        if(attacker == null || defender == null)
        {
            Debug.Log("A CARD IS NULL");
            return 0;
        }
        int defPow = defender.state.treePower + defender.damageCounterValue;
        if (precompute)
        {
            defPow -= defender.tmpAttackPower;
        }

        if (defPow < 0) defPow = 0;
        int attPow = attacker.state.treePower + attacker.damageCounterValue;
        if (precompute)
        {
            attPow -= attacker.tmpAttackPower;
        }

        if (attPow < 0) attPow = 0;

        bool defDisen = false;

        if (defender.state.tap == true || (defender.info.categoryID != TYPE.Reaper && defender.info.categoryID != TYPE.Ally && defender.info.categoryID != TYPE.Pawn))
        {
            defDisen = true;
        }

        bool attDisen = false;

        if (attPow <= 0 || attacker.state.tap == true || (attacker.info.categoryID != TYPE.Reaper && attacker.info.categoryID != TYPE.Ally && attacker.info.categoryID != TYPE.Pawn))
        {
            attDisen = true;
        }

        int myDmg = attPow;

        if (defender.info.categoryID != TYPE.Reaper)
        {
            if (defDisen == true)
            {
                if (defPow < attPow)
                {
                    myDmg = defPow + 1;
                }
            }
            else
            {
                if (attPow >= (defPow + 1))
                {
                    myDmg = defPow + 1;
                }
            }
        }

        if (attDisen == true)
        {
            myDmg = 0;
        }

        if (arrow == null)
        {
            return myDmg;
        }

        if (myDmg <= 0)
        {
            arrow.color = Color.cyan;
        }
        else
        {
            if (attPow > defPow)
            {
                arrow.color = Color.red;
            }
            else
            {
                arrow.color = Color.cyan;
            }
        }

        return myDmg;
    }

    public void CardAdvance(string args)
    {
        string[] split = args.Split(' ');
        uint deckCardID = uint.Parse(split[0]);
        int tmpPow = int.Parse(split[1]);
        int dmgCounters = int.Parse(split[2]);
        Debug.Log("Not Used");
    }

    public void CardAttack(string args)
    {
        string[] split = args.Split(' ');
        uint deckCardIDAtt = uint.Parse(split[0]);
        uint deckCardIDDef = uint.Parse(split[1]);
        int power = int.Parse(split[2]);
        CardScript cs = FindCard(deckCardIDAtt);
        CardScript ds = FindCard(deckCardIDDef);
        SetCardsPreviewDamage(ds, cs, null, false);
    }

    public void CardRiposte(string args)
    {
        string[] split = args.Split(' ');
        uint deckCardIDAtt = uint.Parse(split[0]);
        uint deckCardIDDef = uint.Parse(split[1]);
        int damage = int.Parse(split[2]);
        int attackerPower = int.Parse(split[3]);

        CardScript cs = FindCard(deckCardIDAtt);
        CardScript ds = FindCard(deckCardIDDef);

        cs.damageCounterValue = cs.damageCounterValue - damage;
        ds.damageCounterValue = ds.damageCounterValue - damage;
        ds.state.hasAttacked = true;
        waitForDamage = false;
    }

    public void DamageFX(Transform trans, int damage, Sprite image)
    {
        if (damage != 0)
        {
            CameraShake(true);
        }

        if (image != null)
        {
            GameObject damageImg = Instantiate(damagePrefab, trans);
            damageImg.transform.localScale = Vector3.one * sceneScale;
            damageImg.transform.position = trans.position;
            damageImg.GetComponent<SpriteChangerScript>().spriteRenderer.sprite = image;
            damageImg.SetActive(true);
        }

        GameObject myFX2 = Instantiate(textPrefab, trans);
        myFX2.transform.localScale = Vector3.one * sceneScale * 0.4f;
        myFX2.transform.position = trans.position + (Vector3.up * 1.5f * sceneScale);
        myFX2.GetComponent<TextScript>().textString = damage.ToString();

        GameObject myFX = Instantiate(dmgFXPrefab, trans);
        myFX.transform.localScale = Vector3.one * sceneScale * 1f;
        myFX.transform.position = trans.position + (Vector3.up * 0.5f);
        myFX.transform.localRotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 360f));
        myFX.transform.SetParent(null);
    }

    public ArrowScript ArrowFX(Vector3 pos, Vector3 endPos, bool locked, Color color, CardScript start, CardScript end = null)
    {
        GameObject myArrow = Instantiate(arrowPrefab, gc.gameView.transform);
        ArrowScript arrow = myArrow.GetComponent<ArrowScript>();
        arrow.game = this;
        arrow.cam = gameCamera;
        arrow.startCard = start;
        arrow.endCard = end;
        arrow.locked = locked;
        arrow.color = color;
        Vector3 startPos;
        if (locked == false)
        {
            UnityEngine.InputSystem.PlayerInput playerInput = gc.GetComponent<UnityEngine.InputSystem.PlayerInput>();
            Vector2 pointPos = playerInput.actions.FindAction("Point").ReadValue<Vector2>();
            endPos = gameCamera.ScreenToWorldPoint(new Vector3(pointPos.x, pointPos.y, 10f));
        }

        startPos = gameCamera.WorldToViewportPoint((pos + gameCamera.transform.position) / 2f);
        startPos.z = 10f;
        myArrow.transform.position = gameCamera.ViewportToWorldPoint(startPos);
        arrow.endPos = endPos;
        arrow.Update();
        myArrow.SetActive(true);
        return arrow;
    }

    public string ConverListToString(List<RESSOURCELIST> input)
    {
        string inputString = "";
        for (int i = 0; i < input.Count; i++)
        {
            inputString = inputString + ((int)input[i].type) + " " + input[i].multiplier + " ";
        }

        return inputString;
    }

    public List<RESSOURCELIST> ConverStringToList(string input)
    {
        List<RESSOURCELIST> tmp = new List<RESSOURCELIST>();
        string[] split = input.Split(' ');
        for (int a = 0; a < split.Length - 1; a += 3)
        {
            RESSOURCELIST c = new RESSOURCELIST();
            c.wildcard = int.Parse(split[a]) > 0;
            c.multiplier = int.Parse(split[a + 1]);
            c.type = (RESSOURCE)int.Parse(split[a + 2]);

            bool found = false;
            for (int i = 0; i < tmp.Count; i++)
            {
                RESSOURCELIST r = tmp[i];
                if (r.type == c.type && r.wildcard == c.wildcard)
                {
                    r.multiplier += c.multiplier;
                    tmp[i] = r;
                    found = true;
                }
            }

            if (found == false)
            {
                tmp.Add(c);
            }
        }

        return tmp;
    }


    public void AddHarvestToCard(string args)
    {
        List<RESSOURCELIST> tmp = new List<RESSOURCELIST>();
        string[] split = args.Split(' ');
        uint deckCardID = uint.Parse(split[0]);
        CardScript cs = FindCard(deckCardID);
        if (cs == null)
        {
            return;
        }

        for (int i = 1; i < split.Length - 1; i += 2)
        {
            RESSOURCE type = (RESSOURCE)int.Parse(split[i]);
            int val = int.Parse(split[i + 1]);
            RESSOURCELIST r = new RESSOURCELIST();
            r.type = type;
            r.multiplier = val;
            tmp.Add(r);
        }

        cs.extraHarvest = tmp;
    }

    public void BGMouseDown()
    {
        if (confirmPopUp.activeSelf) return;
        if (waitForPay)
        {
            CancelPayCost();
            return;
        }

        if (waitForTarget && !forceTarget)
        {
            ResolveTargetArrow(null);
            return;
        }


        ClearSelection();


        dragging = false;
        for (int i = 0; i < playerScript.allCards.Count; i++)
        {
            if (playerScript.allCards[i] == null) continue;
            CardScript cs = playerScript.allCards[i].GetComponent<CardScript>();
            if (cs == null) continue;
            cs.longPress = 0f;
            cs.dragging = false;
            cs.aboutToDrag = false;
            cs.hover = false;
            cs.CardDeselect();
            cs.CollapseChildren();
        }

        for (int i = 0; i < opponentScript.allCards.Count; i++)
        {
            if (opponentScript.allCards[i] == null) continue;
            CardScript cs = opponentScript.allCards[i].GetComponent<CardScript>();
            if (cs == null) continue;
            cs.longPress = 0f;
            cs.dragging = false;
            cs.aboutToDrag = false;
            cs.hover = false;
            cs.CardDeselect();
            cs.CollapseChildren();
        }
    }

    public void HoverSettings(bool hover)
    {
        playerScript.hover = hover;
        opponentScript.hover = hover;
    }

    public void CameraShake(bool play)
    {
        float startPos = 0f;
        if (!play) startPos = 1f;
        gameCameraAnim.Play("CameraShakeAnim", 0, startPos);
    }

    public void PickTarget(MSG msg)
    {
        StopSelection();

        string[] split = msg.args.Split(',');
        int panim1 = int.Parse(split[0]);
        int panim2 = int.Parse(split[1]);
        currentCard = FindCard(System.Convert.ToUInt32(split[2]));
        if (currentCard) currentCard.OnPointerExit(null);

        for (int i = 3; i < split.Length; i++)
        {
            if (split[i] == "") continue;
            uint t = System.Convert.ToUInt32(split[i]);
            if (FindCard(t) != null)
            {
                targetableCards.Add(t);
            }
        }

        if (msg.expected.Contains(MSGID.CANCEL))
        {
            SelectTarget(playerScript, false);
        }
        else
        {
            SelectTarget(playerScript, true);
        }
    }
}

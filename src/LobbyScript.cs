/*
 * Drives the main lobby screen of a Unity card game, reading shared state from the game controller
 * (`gc`) and its checkpoint each frame and turning it into visible panels, reward pop-ups and
 * settings forms. `Init` picks a random background world and decides whether the locally stored
 * private key is password-encrypted. `Update` keeps buttons, warnings and the sync pop-up in step
 * with that state and calls `ShowNotification`, which puts the head of `gc.checkpoint.notifTxs`
 * into `currentNotif`. `RewardClaim` or `OnCancelEvent` then consume that head, prune matching
 * entries from `myNotifications` and call `BlockchainCheckPoint`. The settings methods send
 * account, email and bug-report requests through `gc.SendWebServerMessage` and handle the string
 * replies in matching callbacks.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class LobbyScript : MonoBehaviour
{
    /// <summary>
    /// Shared controller holding the screens, player identity, checkpoint and web access that every
    /// method here reads or changes.
    /// </summary>
    [FormerlySerializedAs("gameController")] public GameControllerScript gc;

    /// <summary>
    /// Multiplier applied to the screen aspect ratio when scaling `worldScale`; at 1920x1080 the
    /// scale is 1920/1080 × 1.2 ≈ 2.13 on each axis.
    /// </summary>
    public float bgScale = 1.2f;

    public GameObject worldBG;
    public GameObject worldScale;
    /// <summary>
    /// Background variants; exactly one is shown at a time, chosen by `worldIndex`.
    /// </summary>
    public List<GameObject> worlds;
    /// <summary>
    /// Set randomly in `Init` and reused by `OnEnable`, so the same background returns whenever the
    /// lobby is re-enabled.
    /// </summary>
    public int worldIndex;

    //ACCOUNT
    public Text accountNameText;
    public InputField accountPublicKeyText;
    public GameObject historyScrollView;
    public GameObject newsScrollView;
    public GameObject syncingPopUp;
    public Slider syncSlider;
    public Slider seasonSlider;
    public GameObject waitForSyncText;
    public GameObject blockchainAccessMenu;
    public GameObject rewardGroup;
    public GameObject rewardCounter;
    public Text rewardCounterText;
    public GameObject gameRewardGroup;
    public GameObject blockRewardGroup;

    //REWARDS
    public GameObject rewardPopUp;
    public GameObject rewardXp;
    public GameObject rewardPack;
    public PackUIScript rewardPackScript;
    public Text rewardPackText;
    public GameObject rewardCard;
    public CardUIScript rewardCardScript;
    public Text rewardCardText;

    public GameObject rewardChoice;
    public RewardChoiceScript rewardChoiceScript;

    public GameObject newsNotif;

    public GameObject newsfeed;
    public GameObject historyfeed;
    public GameObject newsItemPrefab;

    public GameObject welcomeScreen;

    public Text settingsText;
    public GameObject settingsGroup;
    public Text versionText;
    public Button playButton;
    public Button collectionButton;
    public GameObject rulesPopup;

    public UnlockScript unlockScript;

    public GameObject insecureWarning;

    public GameObject discordSpinner;
    public GameObject discordText;

    public GameObject accountSettingsGroup;
    public GameObject accountSettingsEmailGroup;
    public GameObject accountSettingsGuestGroup;
    public GameObject librarySettingsGroup;
    public GameObject creditSettingsGroup;
    public GameObject audioSettingsGroup;
    public GameObject debugSettingsGroup;

    //REGISTERED
    public Text currentEmailText;
    public InputField newEmailInput;
    public Toggle emailUpdates;
    public Text emailInfo;
    public GameObject emailSpinner;

    //GUEST
    public InputField guestUsernameInput;
    public InputField guestEmailInput;
    public Text guestInfo;
    public GameObject guestSpinner;

    /// <summary>
    /// Whether `privateKeyField` currently shows the key in plain text; `ShowPrivateKey` flips it
    /// and `RefreshSettings` resets it to hidden.
    /// </summary>
    public bool showPrivateKey;
    public InputField privateKeyField;
    public InputField publicKeyField;
    public Button settingsCopyButton;

    public InputField oldLibraryPassword;
    public InputField newLibraryPassword;
    public InputField confirmLibraryPassword;
    public Text libraryPasswordInfo;

    public Slider musicVolumeSlider;
    public Slider sfxVolumeSlider;

    public TMP_InputField reportInput;
    public Text reportInfo;
    public Toggle includeGameToggle;
    public GameObject reportSpinner;
    public PackUIScript debugPackScript;

    public GameObject guestFeedback;

    public GameObject deleteAccountPopUp;

    // Start is called before the first frame update
    public void Start()
    {
        // Every overlay, screen and settings panel starts hidden, and `Init` and `Update` switch
        // on the ones the current state calls for.
        blockchainAccessMenu.SetActive(false);
        insecureWarning.SetActive(true);
        newsNotif.SetActive(false);
        rewardGroup.SetActive(false);
        rewardCounter.SetActive(false);

        gc.depositScreen.SetActive(false);
        gc.withdrawScreen.SetActive(false);
        gc.sendScreen.SetActive(false);

        gc.packScreen.SetActive(false);
        gc.playScreen.SetActive(false);
        gc.collectionScreen.SetActive(false);
        gc.deckSelectScreen.SetActive(false);

        settingsGroup.SetActive(false);
        deleteAccountPopUp.SetActive(false);
        accountSettingsGroup.SetActive(false);
        accountSettingsEmailGroup.SetActive(false);
        accountSettingsGuestGroup.SetActive(false);
        librarySettingsGroup.SetActive(false);
        creditSettingsGroup.SetActive(false);
        audioSettingsGroup.SetActive(false);
        debugSettingsGroup.SetActive(false);

        // The update notice is shown only when the build's version number is lower than the
        // version the web server reports.
        if (gc.VERSIONID < gc.webVersion)
        {
            versionText.text = "Update available: " + gc.webVersion + "\nCurrent Version: " + gc.VERSIONID;
        }
        else
        {
            versionText.text = "Current Version: " + gc.VERSIONID;
        }

        // A stored value of 1 means the community link was already opened (`OnDiscord` sets it),
        // so its attention spinner stays hidden.
        if (PlayerPrefs.GetInt("discord") == 1)
        {
            discordSpinner.SetActive(false);
        }

        waitForSyncText.SetActive(false);
        discordText.SetActive(false);
    }

    public void OnDisable()
    {
        // Unity's null check is also true for a destroyed object, so this skips the call during
        // teardown or when nothing is assigned.
        if (worldBG != null)
        {
            worldBG.SetActive(false);
        }
    }

    public void OnEnable()
    {
        // `Vector3.one * Screen.width` is a float vector, so dividing by the height gives the true
        // aspect ratio with no integer truncation.
        var newSize = (Vector3.one * Screen.width / Screen.height) * bgScale;
        worldScale.transform.localScale = newSize;

        foreach (var world in worlds)
        {
            world.SetActive(false);
        }
        // Relies on `worldIndex` having already been set by `Init`; that index is within range
        // only while `worlds` is non-empty.
        worlds[worldIndex].SetActive(true);
        worldBG.SetActive(true);
    }

    public void Init()
    {
        ShowWelcomeScreen();
        var newSize = (Vector3.one * Screen.width / Screen.height) * bgScale;
        worldScale.transform.localScale = newSize;

        foreach (var world in worlds)
        {
            world.SetActive(false);
        }

        // The integer overload of `Random.Range` excludes its upper bound, so with 3 worlds the
        // result is 0, 1 or 2.
        worldIndex = UnityEngine.Random.Range(0, worlds.Count);
        if (worldIndex >= worlds.Count)
        {
            worldIndex = 0;
        }

        worlds[worldIndex].SetActive(true);
        worldBG.SetActive(true);

        newsfeed.SetActive(false);
        historyfeed.SetActive(false);

        settingsGroup.SetActive(false);
        accountSettingsGroup.SetActive(false);
        accountSettingsEmailGroup.SetActive(false);
        accountSettingsGuestGroup.SetActive(false);
        librarySettingsGroup.SetActive(false);
        creditSettingsGroup.SetActive(false);
        audioSettingsGroup.SetActive(false);
        debugSettingsGroup.SetActive(false);
        gc.oppDisconnectNotif.SetActive(false);

        // The private key is stored under "PrivateKey" plus the encoded public key. The
        // `<ReapPrivEncr>` prefix marks a password-encrypted value.
        if (PlayerPrefs.HasKey("PrivateKey" + RCrypto.Encode(gc.checkpoint.playerPublicKey)))
        {
            var privateKey = PlayerPrefs.GetString("PrivateKey" + RCrypto.Encode(gc.checkpoint.playerPublicKey));
            gc.libraryKeyExists = true;
            if (privateKey.StartsWith("<ReapPrivEncr>"))
            {
                gc.libraryIsSecure = true;
            }
            else
            {
                Debug.Log("UNENCRYPTED!!!");
                gc.libraryIsSecure = false;
                // With no library password there is nothing to ask the user for, so the unlock
                // screen is tried at once with an empty password.
                gc.unlockScreen.GetComponent<UnlockScreenScript>().TryUnlock("");
            }
        }
        else
        {
            gc.libraryIsSecure = false;
            gc.libraryKeyExists = false;
            // No stored key for this public key: the library counts as insecure and the same
            // empty-password unlock is attempted.
            gc.unlockScreen.GetComponent<UnlockScreenScript>().TryUnlock("");
        }

        // The season progress bar is filled only when the server settings include a season goal;
        // otherwise the slider keeps its previous value.
        if (gc.settings.ContainsKey("SEASONGOAL"))
        {
            seasonSlider.value = gc.settings["SEASONGOAL"];
        }

        waitForSyncText.SetActive(false);
        discordText.SetActive(false);

        gc.GetEventScore(true);
    }

    public void CreateHistoryItem(string date, string msg)
    {
        // Child 0 of the history view is never removed, not even by `ClearHistory`, so each new
        // item goes at index 1, newest first.
        var item = Instantiate(newsItemPrefab, historyScrollView.transform);
        item.transform.SetSiblingIndex(1);
        var itemScript = item.GetComponent<NewsItemScript>();
        // The id is the child count after insertion: with 5 children before the call, the new item
        // gets id 6.
        itemScript.id = Convert.ToUInt32(historyScrollView.transform.childCount);
        itemScript.date.text = date;
        itemScript.msg.text = msg;
        // Caps the feed at about 30 children by destroying the bottom (oldest) item. `Destroy`
        // takes effect at the end of the frame, so the count drops back to 29 afterwards.
        if (historyScrollView.transform.childCount >= 30)
        {
            Destroy(historyScrollView.transform.GetChild(historyScrollView.transform.childCount - 1).gameObject);
        }
    }

    public void ClearHistory()
    {
        // Counts down to 1 so child 0 survives; destroying from the end keeps the remaining
        // indices valid while the loop runs.
        for (var i = historyScrollView.transform.childCount - 1; i >= 1; i--)
        {
            Destroy(historyScrollView.transform.GetChild(i).gameObject);
        }
    }

    // Update is called once per frame
    public void Update()
    {
        // Recomputed every frame so the background follows window resizes.
        var newSize = (Vector3.one * Screen.width / Screen.height) * bgScale;
        worldScale.transform.localScale = newSize;

        // An empty private key means the library is still locked, so the blockchain menu and the
        // key-copy button are hidden.
        if (gc.checkpoint.playerPrivateKey != "")
        {
            blockchainAccessMenu.SetActive(true);
            settingsCopyButton.gameObject.SetActive(true);
        }
        else
        {
            blockchainAccessMenu.SetActive(false);
            settingsCopyButton.gameObject.SetActive(false);
        }

        // Guest accounts and libraries whose key is stored without a password both show the
        // warning.
        if (gc.playerName.StartsWith("Guest") || !gc.libraryIsSecure)
        {
            insecureWarning.SetActive(true);
        }
        else
        {
            insecureWarning.SetActive(false);
        }

        // Play and Collection need a known public key.
        if (gc.checkpoint.playerPublicKey != "")
        {
            playButton.interactable = true;
            collectionButton.interactable = true;
        }
        else
        {
            playButton.interactable = false;
            collectionButton.interactable = false;
        }

        publicKeyField.text = RCrypto.Encode(gc.checkpoint.playerPublicKey);

        // `waitForSyncText` is shown only by `OnClickCollection` during a sync, and it is cleared
        // here once syncing and checkpoint loading have both finished.
        if (gc.checkpoint.syncing || gc.checkpoint.checkpointLoading)
        {
            syncingPopUp.SetActive(true);
        }
        else
        {
            syncingPopUp.SetActive(false);
            waitForSyncText.SetActive(false);
        }

        ShowNotification();
        
        // The collect tutorial appears only after the welcome screen has been dismissed and no
        // reward pop-up, settings panel or unread notification is in the way, and only once the
        // player owns a card or a pack.
        if (PlayerPrefs.GetInt("welcome") == 1 && !rewardPopUp.activeSelf && !settingsGroup.activeSelf && gc.checkpoint.checkpoint.myNotifications.Count == 0)
        {
            if (gc.checkpoint.checkpoint.myCards.Count > 0 || gc.checkpoint.checkpoint.myPacks.Count > 0)
            {
                gc.game.tutorial.ShowPopUp(TUTORIAL.COLLECT);
            }
        }

        if (gc.playerName.StartsWith("Guest"))
        {
            // For guests, the register prompt appears once a REGISTER tutorial flag equals 1 and
            // the player holds any card, pack, gold or XP entry.
            if (PlayerPrefs.GetInt("tutorial"+(int)TUTORIAL.REGISTER) == 1 && !rewardPopUp.activeSelf && !settingsGroup.activeSelf )
            {
                if (gc.checkpoint.checkpoint.myCards.Count > 0 || gc.checkpoint.checkpoint.myPacks.Count > 0 || gc.checkpoint.checkpoint.myGold.Count > 0 || gc.checkpoint.checkpoint.myXp.Count > 0)
                {
                    gc.game.tutorial.ShowPopUp(TUTORIAL.REGISTER);
                }
            }
        }
    }

    public void OnClickCollection()
    {
        // The collection reads checkpoint data, so opening it is refused while a sync or
        // checkpoint load is running.
        if (gc.checkpoint.syncing || gc.checkpoint.checkpointLoading)
        {
            waitForSyncText.SetActive(true);
        }
        else
        {
            gc.collectionScreen.SetActive(true);
            gc.collectionScreen.GetComponent<CollectionScript>().Init();
            // Turning the lobby off runs `OnDisable`, which hides the world background behind the
            // collection.
            gameObject.SetActive(false);
            gc.audioControl.AddSfx(SFX.TAP, true, transform.position);
        }
    }

    public void OnCancelEvent()
    {
        // Works only while a reward notification is visible and no other pop-up or screen is open;
        // otherwise the cancel event is ignored.
        if (rewardGroup.activeSelf)
        {
            if (rewardPopUp.activeSelf || settingsGroup.activeSelf || gc.cardsScreen.activeSelf || gc.unlockScreen.activeSelf || gc.keyScreen.gameObject.activeSelf || gc.depositScreen.activeSelf || gc.withdrawScreen.activeSelf || gc.sendScreen.activeSelf || gc.packScreen.activeSelf || gc.playScreen.activeSelf || gc.gameScreen.activeSelf || gc.collectionScreen.activeSelf || gc.deckSelectScreen.activeSelf || gc.deckBuilderScreen.activeSelf || gc.waitScreen.activeSelf || gc.splashScreen.activeSelf)
            {
                return;
            }

            // The loop runs once per queued notification but always handles index 0, and it
            // removes index 0 at the end of each pass, so the whole queue is drained in order.
            for (var i = gc.checkpoint.notifTxs.Count - 1; i >= 0; i--)
            {
                gc.checkpoint.currentNotif = gc.checkpoint.notifTxs[0];

                var foundXP = false;
                // Same pruning as in `RewardClaim`. For XP it scans from the end, and once the
                // matching hash is found it removes that entry and every entry before it. For
                // example, in [A, B, X, C] with X matching, the result is [C]. Other types lose
                // only the last matching entry.
                for (var j = gc.checkpoint.checkpoint.myNotifications.Count - 1; j >= 0; j--)
                {
                    if (gc.checkpoint.currentNotif.type == RTYPE.R_XP)
                    {
                        if (!foundXP && gc.checkpoint.checkpoint.myNotifications[j].txHash == gc.checkpoint.currentNotif.txHash)
                        {
                            foundXP = true;
                        }

                        if (foundXP)
                        {
                            gc.checkpoint.checkpoint.myNotifications.RemoveAt(j);
                        }
                    }
                    else
                    {
                        if (gc.checkpoint.checkpoint.myNotifications[j].txHash == gc.checkpoint.currentNotif.txHash)
                        {
                            gc.checkpoint.checkpoint.myNotifications.RemoveAt(j);
                            break;
                        }
                    }
                }

                gc.checkpoint.notifTxs.RemoveAt(0);
            }

            // Marks the last handled notification as consumed; `ShowNotification` only reacts to a
            // different head object.
            gc.checkpoint.currentNotif.txId = TXID.TX_INVALID;



            rewardGroup.SetActive(false);
            rewardXp.SetActive(false);
            rewardPack.SetActive(false);
            rewardCard.SetActive(false);
            rewardChoice.SetActive(false);

            // Records the pruned notification list through the checkpoint after the queue is
            // emptied.
            gc.checkpoint.BlockchainCheckPoint();
        }
    }

    public void OnClickOpenChoice()
    {
        // Choices are offered only when reward notifications are no longer queued ahead of them.
        if (gc.checkpoint.checkpoint.myChoices.Count == 0 ||
            gc.checkpoint.notifTxs.Count != 0)
        {
            rewardPopUp.SetActive(false);
            return;
        }

        RChoice choice = null;
        for (var i = 0; i < gc.checkpoint.checkpoint.myChoices.Count; i++)
        {
            var c = gc.checkpoint.checkpoint.myChoices[i];
            var isPending = false;
            for (var j = 0; j < gc.checkpoint.pendingUUIDs.Count; j++)
            {
                // A choice counts as pending when any pending UUID starts with "CHOICE:" followed
                // by its transaction hash; pending choices are skipped.
                if (gc.checkpoint.pendingUUIDs[j].StartsWith("CHOICE:" + c.txHash))
                {
                    isPending = true;
                    break;
                }
            }

            if (isPending)
            {
                continue;
            }

            choice = c;
            break;
        }

        // Every choice is pending, so the pop-up is closed instead of showing one that is already
        // being processed.
        if (choice == null)
        {
            rewardPopUp.SetActive(false);
            return;
        }

        rewardChoiceScript.Init(choice);
        rewardChoice.SetActive(true);
        rewardPopUp.SetActive(true);
    }

    public void ShowNotification()
    {
        if (gc.checkpoint.notifTxs.Count == 0)
        {
            rewardGroup.SetActive(false);
        }
        else
        {
            // Reacts only when the queue head changes, so the group visibility is not reset each
            // frame while the same reward waits.
            if (gc.checkpoint.currentNotif != gc.checkpoint.notifTxs[0])
            {
                gc.checkpoint.currentNotif = gc.checkpoint.notifTxs[0];
                // Miner (block) rewards and game rewards have separate visual groups; any other
                // transaction id logs a message and leaves both groups as they are.
                if (gc.checkpoint.currentNotif.txId == TXID.TX_MINER)
                {
                    blockRewardGroup.SetActive(true);
                    gameRewardGroup.SetActive(false);
                }
                else if (gc.checkpoint.currentNotif.txId == TXID.TX_GAME)
                {
                    blockRewardGroup.SetActive(false);
                    gameRewardGroup.SetActive(true);
                }
                else
                {
                    Debug.Log("Unable to find reward");
                }

                rewardGroup.SetActive(true);
            }

            // The counter appears only with two or more queued notifications; for example, 3
            // queued shows "3".
            if (gc.checkpoint.notifTxs.Count > 1)
            {
                rewardCounterText.text = gc.checkpoint.notifTxs.Count.ToString();
                rewardCounter.SetActive(true);
            }
            else
            {
                rewardCounter.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Drops every queued notification without pruning `myNotifications` and without a checkpoint,
    /// unlike `RewardClaim` and `OnCancelEvent`.
    /// </summary>
    public void ForceCloseNotif()
    {
        rewardGroup.SetActive(false);
        rewardXp.SetActive(false);
        rewardPack.SetActive(false);
        rewardCard.SetActive(false);
        rewardChoice.SetActive(false);
        gc.checkpoint.notifTxs.Clear();
        gc.checkpoint.currentNotif.txId = TXID.TX_INVALID;
    }

    /// <summary>
    /// Claims the notification that `ShowNotification` placed in `currentNotif`, which is the queue
    /// head; it needs `notifTxs` to be non-empty, since index 0 is removed below.
    /// </summary>
    public void RewardClaim()
    {
        rewardGroup.SetActive(false);
        rewardXp.SetActive(false);
        rewardPack.SetActive(false);
        rewardCard.SetActive(false);
        rewardChoice.SetActive(false);

        if (gc.checkpoint.currentNotif.type == RTYPE.R_PACK)
        {
            rewardPackScript.LoadPackInfo(gc, gc.checkpoint.currentNotif.pack.nft.ID, gc.checkpoint.currentNotif.pack.nft.level);
            rewardPack.SetActive(true);
            // Set ids start at 1 while `allSets` starts at 0, so pack set id 3 reads `allSets[2]`.
            rewardPackText.text = gc.allSets[(int)gc.checkpoint.currentNotif.pack.nft.ID - 1].setName + " Booster Pack";
            gc.game.tutorial.ShowPopUp(TUTORIAL.REWARDPACK);
        }
        else if (gc.checkpoint.currentNotif.type == RTYPE.R_CARD)
        {
            var cardInfo = gc.LoadCardID(gc.checkpoint.currentNotif.card.nft.ID);
            rewardCardScript.LoadCardInfo(gc, cardInfo, gc.checkpoint.currentNotif.card.nft.level);
            rewardCard.SetActive(true);
            // The card's set name comes from the card definition's source set, not from the
            // notification, using the same 1-based offset.
            rewardCardText.text = gc.allSets[(int)cardInfo.sourceSet.setID - 1].setName + " Card";
            gc.game.tutorial.ShowPopUp(TUTORIAL.REWARDCARD);
        }
        else if (gc.checkpoint.currentNotif.type == RTYPE.R_XP)
        {
            rewardXp.GetComponentInChildren<Text>().text = gc.checkpoint.currentNotif.xp.amount + " XP";
            rewardXp.SetActive(true);
            gc.game.tutorial.ShowPopUp(TUTORIAL.REWARDXP);
        }
        else if (gc.checkpoint.currentNotif.type == RTYPE.R_CHOICE)
        {
            rewardChoiceScript.Init(gc.checkpoint.currentNotif.choice);
            rewardChoice.SetActive(true);
            gc.game.tutorial.ShowPopUp(TUTORIAL.REWARDCHOICE);
        }

        // Removes the claimed notification from the stored list; for XP it also removes every
        // earlier entry, as described in `OnCancelEvent`.
        var foundXP = false;
        for (var i = gc.checkpoint.checkpoint.myNotifications.Count - 1; i >= 0; i--)
        {
            if (gc.checkpoint.currentNotif.type == RTYPE.R_XP)
            {
                if (!foundXP && gc.checkpoint.checkpoint.myNotifications[i].txHash == gc.checkpoint.currentNotif.txHash)
                {
                    foundXP = true;
                }

                if (foundXP)
                {
                    gc.checkpoint.checkpoint.myNotifications.RemoveAt(i);
                }
            }
            else
            {
                if (gc.checkpoint.checkpoint.myNotifications[i].txHash == gc.checkpoint.currentNotif.txHash)
                {
                    gc.checkpoint.checkpoint.myNotifications.RemoveAt(i);
                    break;
                }
            }
        }

        // The reward pop-up opens for every type, but only the panel chosen above is active inside
        // it.
        rewardPopUp.SetActive(true);
        gc.checkpoint.notifTxs.RemoveAt(0);
        gc.checkpoint.currentNotif.txId = TXID.TX_INVALID;

        // Saves the pruned notification list through the checkpoint after the claim is dequeued.
        gc.checkpoint.BlockchainCheckPoint();
    }

    public void OpenRulesPopup()
    {
        rulesPopup.SetActive(true);
    }

    public void OpenRules()
    {
        Application.OpenURL("https://" + gc.webServer + "/rules.php");
    }

    public void OnDiscord()
    {
        Application.OpenURL("https://discord.gg/invite-code");
        PlayerPrefs.SetInt("discord", 1);
        discordSpinner.SetActive(false);
    }

    public void OnDiscordHover()
    {
        discordText.SetActive(true);
    }

    public void OnDiscordExit()
    {
        discordText.SetActive(false);
    }

    public void RegisterButton()
    {
        // A username starting with "guest" in any letter case is refused, because names starting
        // with "Guest" mark guest accounts elsewhere in this class.
        if (guestUsernameInput.text == "" ||
            guestUsernameInput.text.ToLower().StartsWith("guest"))
        {
            guestInfo.text = "Please enter a valid username!";
            return;
        }

        if (guestEmailInput.text == "")
        {
            guestInfo.text = "Please enter your email!";
            return;
        }

        guestSpinner.SetActive(true);

        var sendData = new Dictionary<string, string>();
        sendData.Add("user", guestUsernameInput.text);
        sendData.Add("email", guestEmailInput.text);
        // `RegisterButtonCallback` receives the server's reply string; the spinner stays on until
        // then.
        gc.SendWebServerMessage("UPGRADEACCOUNT", sendData, RegisterButtonCallback);

        guestInfo.text = "";
    }

    public void RegisterButtonCallback(string data)
    {
        // Only the reply "VERIFY" counts as success. The new email is saved, the stored guest
        // login is blanked, and the player is logged out.
        if (data == "VERIFY")
        {
            guestInfo.text = "SUCCESS!";
            gc.playerEmail = guestEmailInput.text;
            currentEmailText.text = "Current Email: " + gc.playerEmail;
            Debug.Log("New email saved: " + gc.playerEmail);
            PlayerPrefs.SetString("email", gc.playerEmail);
            PlayerPrefs.SetString("loginGuest", "");
            PlayerPrefs.Save();
            gc.Logout();
        }
        else
        {
            guestInfo.text = "FAILED! " + data;
        }

        guestSpinner.SetActive(false);
    }

    public void RefreshSettings()
    {
        gc.SyncVolumes();

        accountSettingsGroup.SetActive(false);
        accountSettingsEmailGroup.SetActive(false);
        accountSettingsGuestGroup.SetActive(false);
        librarySettingsGroup.SetActive(false);
        creditSettingsGroup.SetActive(false);
        audioSettingsGroup.SetActive(false);
        debugSettingsGroup.SetActive(false);

        // Guests see the register form and the guest feedback panel; registered players see the
        // email-change form.
        if (gc.playerName.StartsWith("Guest"))
        {
            // On the Steam build, the register form is prefilled with the Steam persona name as a
            // suggested username.
            if (gc.STEAMBUILD)
            {
                guestUsernameInput.text = SteamFriends.GetPersonaName();
            }

            accountSettingsGuestGroup.SetActive(true);
            guestFeedback.SetActive(true);
        }
        else
        {
            accountSettingsEmailGroup.SetActive(true);
            guestFeedback.SetActive(false);
        }

        currentEmailText.text = "Current Email: " + gc.playerEmail;
        newEmailInput.text = gc.playerEmail;
        // The newsletter toggle is switched on again each time the settings are refreshed.
        emailUpdates.isOn = true;
        emailInfo.text = "Changing your email will log you out.";
        emailSpinner.SetActive(false);

        guestEmailInput.text = "";
        guestInfo.text = "Changing your email will log you out.";
        guestSpinner.SetActive(false);

        // Hides the private key each time settings open; `ShowPrivateKey` must be used again to
        // reveal it.
        showPrivateKey = false;
        privateKeyField.text = "";
        privateKeyField.contentType = InputField.ContentType.Password;
        // Deactivating and reactivating the field makes it redraw with the new content type.
        privateKeyField.DeactivateInputField();
        privateKeyField.ActivateInputField();

        publicKeyField.text = RCrypto.Encode(gc.checkpoint.playerPublicKey);

        oldLibraryPassword.text = "";
        newLibraryPassword.text = "";
        confirmLibraryPassword.text = "";
        libraryPasswordInfo.text = "";

        // The debug pack preview shows the current set at level 0.
        debugPackScript.LoadPackInfo(gc, gc.currentSetID, 0);
    }

    public void SettingsCopyClipboard()
    {
        // Copies nothing while the library is locked. The clipboard text holds the raw private key
        // and the encoded public key between marker lines.
        if (gc.checkpoint.playerPrivateKey != "")
        {
            var text = "Reapers Key Pair\n\n";
            text += "Save this information somewhere safe. Without your key pair, you cannot access your library.\n";
            text += "Never share your Private Key!\n";
            text += "\n";

            //INSECURE LIBRARY WARNING
            if (!gc.libraryIsSecure)
            {
                text += "No Library Password!\n";
            }
            text += "\n";
            text += "\n";

            text = text + "---Reapers Private Key---\n";
            text = text + gc.checkpoint.playerPrivateKey + "\n";
            text = text + "---End Private Key---\n";

            text = text + "\n";

            text = text + "---Reapers Public Key---\n";
            text = text + RCrypto.Encode(gc.checkpoint.playerPublicKey)+"\n";
            text = text + "---End Public Key---\n";

            GUIUtility.systemCopyBuffer = text;
        }
    }

    public void ShowPrivateKey()
    {
        // With no key loaded, this starts the library unlock flow instead of toggling visibility.
        if (gc.checkpoint.playerPrivateKey == "")
        {
            unlockScript.UnlockLibrary();
            return;
        }

        // Toggles between showing the key in plain text and clearing the field back to a masked,
        // empty state.
        if (!showPrivateKey)
        {
            privateKeyField.text = gc.checkpoint.playerPrivateKey;
            privateKeyField.contentType = InputField.ContentType.Standard;
            showPrivateKey = true;
        }
        else
        {
            privateKeyField.text = "";
            privateKeyField.contentType = InputField.ContentType.Password;
            showPrivateKey = false;
        }

        privateKeyField.DeactivateInputField();
        privateKeyField.ActivateInputField();
    }

    public void ShowOldLibraryPassword(bool show)
    {
        // Switches masking for the old-password field only; the reactivation below makes the
        // change visible right away.
        if (show)
        {
            oldLibraryPassword.contentType = InputField.ContentType.Standard;
        }
        else
        {
            oldLibraryPassword.contentType = InputField.ContentType.Password;
        }
        oldLibraryPassword.DeactivateInputField();
        oldLibraryPassword.ActivateInputField();
    }

    public void ShowNewLibraryPassword(bool show)
    {
        // The new and confirm fields share one show/hide setting.
        if (show)
        {
            newLibraryPassword.contentType = InputField.ContentType.Standard;
            confirmLibraryPassword.contentType = InputField.ContentType.Standard;
        }
        else
        {
            newLibraryPassword.contentType = InputField.ContentType.Password;
            confirmLibraryPassword.contentType = InputField.ContentType.Password;
        }

        newLibraryPassword.DeactivateInputField();
        newLibraryPassword.ActivateInputField();
        confirmLibraryPassword.DeactivateInputField();
        confirmLibraryPassword.ActivateInputField();
    }

    public void ChangeLibraryPassword()
    {
        // Checks run in order: the new passwords must match, the new password must differ from the
        // old one, and it must be at most 128 characters, so 129 is refused.
        if (newLibraryPassword.text != confirmLibraryPassword.text)
        {
            libraryPasswordInfo.text = "New passwords don't match!";
            return;
        }

        // `confirm` already equals `new` at this point, so this compares old with new; for
        // example, empty old and empty new are refused.
        if (oldLibraryPassword.text == confirmLibraryPassword.text)
        {
            libraryPasswordInfo.text = "New password must be different!";
            return;
        }

        if (newLibraryPassword.text.Length > 128)
        {
            libraryPasswordInfo.text = "Password is too long!";
            return;
        }

        // Check if a key pair are used
        var privateKey = "";
        if (PlayerPrefs.HasKey("PrivateKey" + RCrypto.Encode(gc.checkpoint.playerPublicKey)))
        {
            privateKey = PlayerPrefs.GetString("PrivateKey" + RCrypto.Encode(gc.checkpoint.playerPublicKey));
            gc.libraryKeyExists = true;
            if (privateKey.StartsWith("<ReapPrivEncr>"))
            {
                // The stored value minus its marker is decrypted with the old password; a null or
                // empty result is treated as a wrong password.
                var pk = RCrypto.SimpleDecryptWithPassword(privateKey.Replace("<ReapPrivEncr>", ""), oldLibraryPassword.text);

                if (pk != null && pk != "")
                {
                    // An empty new password removes protection: the decrypted key is stored in
                    // plain form and the library is flagged insecure.
                    if (newLibraryPassword.text == "")
                    {
                        var pub = RCrypto.Encode(gc.checkpoint.playerPublicKey);
                        PlayerPrefs.SetString("PrivateKey" + pub, pk);
                        PlayerPrefs.Save();
                        gc.libraryIsSecure = false;
                    }
                    else
                    {
                        var encryptedPK = "<ReapPrivEncr>" + RCrypto.SimpleEncryptWithPassword(pk, newLibraryPassword.text);
                        var pub = RCrypto.Encode(gc.checkpoint.playerPublicKey);
                        // Also records which public key belongs to this player id, next to the
                        // re-encrypted private key.
                        PlayerPrefs.SetString("PublicKey" + gc.playerID, pub);
                        PlayerPrefs.SetString("PrivateKey" + pub, encryptedPK);
                        PlayerPrefs.Save();
                        gc.libraryIsSecure = true;
                    }

                    libraryPasswordInfo.text = "SUCCESS!";
                    oldLibraryPassword.text = "";
                    newLibraryPassword.text = "";
                    confirmLibraryPassword.text = "";
                }
                else
                {
                    libraryPasswordInfo.text = "FAILED!";
                }
            }
            else if (privateKey != null && privateKey != "" && gc.checkpoint.IsHex(privateKey))
            {
                var encryptedPK = "<ReapPrivEncr>" + RCrypto.SimpleEncryptWithPassword(privateKey, newLibraryPassword.text);
                var pub = RCrypto.Encode(gc.checkpoint.playerPublicKey);
                PlayerPrefs.SetString("PublicKey" + gc.playerID, pub);
                PlayerPrefs.SetString("PrivateKey" + pub, encryptedPK);
                PlayerPrefs.Save();

                libraryPasswordInfo.text = "SUCCESS!";
                oldLibraryPassword.text = "";
                newLibraryPassword.text = "";
                confirmLibraryPassword.text = "";
                gc.libraryIsSecure = true;
            }
            else // UNENCRYPTED!!!
            {
                libraryPasswordInfo.text = "FAILED!";

                Debug.Log("FAILED UNENCRYPTED!!!");
                gc.libraryIsSecure = false;
                gc.unlockScreen.GetComponent<UnlockScreenScript>().TryUnlock("");
            }
        }
        else
        {
            gc.libraryIsSecure = false;
            gc.libraryKeyExists = false;
            gc.unlockScreen.GetComponent<UnlockScreenScript>().TryUnlock("");
        }
    }

    public void SettingsUpdateEmail()
    {
        if (newEmailInput.text == "")
        {
            emailInfo.text = "Enter a valid email!";
            return;
        }

        emailSpinner.SetActive(true);

        var sendData = new Dictionary<string, string>();
        sendData.Add("old", gc.playerEmail);
        sendData.Add("new", newEmailInput.text);
        // The newsletter flag is sent as "1" or "0".
        sendData.Add("nl", emailUpdates.isOn ? "1" : "0");
        gc.SendWebServerMessage("CHANGEEMAIL", sendData, ChangeEmailCallback);
        emailInfo.text = "";
    }

    public void ChangeEmailCallback(string data)
    {
        // "SUCCESS" only reports success; the local email changes only on "VERIFY", which also
        // logs the player out, as the form text warns.
        if (data == "SUCCESS")
        {
            emailInfo.text = "SUCCESS!";
        }
        else if (data == "VERIFY")
        {
            emailInfo.text = "SUCCESS!";
            gc.playerEmail = newEmailInput.text;
            currentEmailText.text = "Current Email: " + gc.playerEmail;
            newEmailInput.text = gc.playerEmail;
            PlayerPrefs.SetString("email", gc.playerEmail);
            PlayerPrefs.Save();
            gc.Logout();
        }
        else
        {
            emailInfo.text = "FAILED! " + data;
        }

        emailSpinner.SetActive(false);
    }

    public void OpenWebPage(string web)
    {
        Application.OpenURL(web);
    }

    public void SetMusicVolume()
    {
        // Returns early while the lobby is inactive, so slider changes then write no prefs and
        // change no volume.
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
        // Plays a short sample at the new level so the player hears the result.
        gc.audioControl.AddSfx(SFX.HITSMALL, true, Vector3.zero);
    }

    /// <summary>
    /// Folds each segment onto the path with `Path.Combine`; for example, ("a", "b", "c") gives
    /// a/b/c with the platform separator. A rooted segment restarts the path from that segment.
    /// </summary>
    public static string CombinePaths(string path1, params string[] paths)
    {
        if (path1 == null)
            throw new System.ArgumentNullException("path1");
        if (paths == null)
            throw new System.ArgumentNullException("paths");
        // Arrays are accepted because older `Path.Combine` overloads take only two parts.
        return paths.Aggregate(path1, (acc, p) => Path.Combine(acc, p));
    }

    public void SendBugReport()
    {
        reportInfo.text = "";
        var bug = reportInput.text;
        var key = RCrypto.Encode(gc.checkpoint.playerPublicKey);
        var id = gc.playerID.ToString();

        // The report needs a message, an encoded public key and a nonzero player id.
        if(bug == "" || key == "" || gc.playerID == 0)
        {
            reportInfo.text = "Invalid report";
            return;
        }

        if(key == "")
        {
            reportInfo.text = "Invalid public key";
            return;
        }

        if(gc.playerID == 0)
        {
            reportInfo.text = "Invalid player";
            return;
        }

        var log = "";
        // Starting from the roaming application-data folder, this goes up one level into LocalLow,
        // the Windows location of the Unity player log. If AppData is unset, the path is relative
        // to the working directory.
        var logPath = CombinePaths(Environment.GetEnvironmentVariable("AppData") ?? "", "..", "LocalLow", Application.companyName, Application.productName, "Player.log");
        if (System.IO.File.Exists(logPath))
        {
            // `FileShare.ReadWrite` lets the log be read while the running player still has it
            // open for writing.
            using (FileStream fileStream = new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (fileStream != null && fileStream.CanRead)
                {
                    using (StreamReader reader = new StreamReader(fileStream))
                    {
                        log = reader.ReadToEnd();
                        reader.Close();
                        // The log is percent-escaped for sending; escaped spaces are turned back
                        // into spaces, escaped colons and "!" become spaces, and CRLF becomes
                        // "<br>".
                        log = Uri.EscapeDataString(log);
                        log = log.Replace("%20", " ");
                        log = log.Replace("%3A", " ");
                        log = log.Replace("%3A", " ");
                        log = log.Replace("%0D%0A", "<br>");
                        log = log.Replace("%0D", " ");
                        log = log.Replace("%21", " ");
                    }
                }
                else
                {
                    reportInfo.text = "Unable to read log file. ";
                }
            }
        }

        var replayName = "";
        if(includeGameToggle.isOn)
        {
            // `CreateDirectory` returns the history folder, creating it first if it does not
            // exist, so `GetFiles` does not fail when no games are saved.
            var directory = Directory.CreateDirectory(Application.persistentDataPath + "/history");
            var fileList = directory.GetFiles("*.replay").OrderByDescending(p => p.CreationTime).ToArray();
            foreach (var file in fileList)
            {
                // The newest replay whose name before its first dot has exactly two ';' parts is
                // used: "opp;123.replay" becomes "Game #123 by opp". Only this label is sent, not
                // the file.
                var nameParts = file.Name.Split('.')[0].Split(';');
                if(nameParts.Length == 2)
                {
                    var gameID = nameParts[1];
                    var opp = nameParts[0];
                    replayName = "Game #" + gameID + " by " + opp;
                    break;
                }
            }
        }

        reportSpinner.SetActive(true);
        var sendData = new Dictionary<string, string>();
        sendData.Add("bug", bug);
        sendData.Add("key", key);
        sendData.Add("id", id); //player ID
        sendData.Add("email", gc.playerEmail);
        sendData.Add("log", log);
        sendData.Add("game", replayName);
        gc.SendWebServerMessage("BUGREPORT", sendData, ReportCallback);
    }

    public void ReportCallback(string data)
    {
        // Only "SUCCESS" clears the input; on failure the report text is kept so it can be sent
        // again.
        if (data == "SUCCESS")
        {
            reportInfo.text = "Thank you!";
            reportInput.text = "";
        }
        else
        {
            reportInfo.text = "FAILED! " + data;
        }

        reportSpinner.SetActive(false);
    }

    

    public void ShowWelcomeScreen()
    {
        // The welcome screen shows until `CloseWelcomeScreen` stores 1 under "welcome".
        if (!PlayerPrefs.HasKey("welcome") || PlayerPrefs.GetInt("welcome") != 1)
        {
            welcomeScreen.SetActive(true);
        }
        else
        {
            welcomeScreen.SetActive(false);
        }
    }

    public void CloseWelcomeScreen()
    {
        welcomeScreen.SetActive(false);
        PlayerPrefs.SetInt("welcome", 1);
        PlayerPrefs.Save();
    }

    public void ResetTutorial()
    {
        // Clearing these keys brings back the welcome screen, every tutorial pop-up below
        // `TUTORIAL.MAX`, and the community-link spinner at the next `Start`.
        PlayerPrefs.DeleteKey("welcome");
        PlayerPrefs.DeleteKey("shared");
        PlayerPrefs.DeleteKey("collection");
        PlayerPrefs.DeleteKey("buy");
        for (var i = 0; i < (int)TUTORIAL.MAX; i++)
        {
            if (PlayerPrefs.HasKey("tutorial" + i))
            {
                PlayerPrefs.DeleteKey("tutorial" + i);
            }
        }
        PlayerPrefs.DeleteKey("discord");
    }

    public void ShowDeleteAccount()
    {
        deleteAccountPopUp.SetActive(true);
    }

    public void HideNewsNotif()
    {
        newsNotif.SetActive(false);

        // Stores the highest news id seen across the news items and the saved value, so only later
        // news can count as new.
        var latestID = gc.checkpoint.checkpoint.lastNewsID;
        for (var i = newsScrollView.transform.childCount - 1; i >= 0; i--)
        {
            var child = newsScrollView.transform.GetChild(i).GetComponent<NewsItemScript>();
            if (child.id > latestID)
            {
                latestID = child.id;
            }
        }
        gc.checkpoint.checkpoint.lastNewsID = latestID;
    }
}

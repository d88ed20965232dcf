/*
 * Builds the game's whole object tree in code through EngineLoop: a canvas, a GameController
 * carrying GameControllerScript, one object per screen carrying its script, list fields filled
 * with new child objects, and prefabs assigned to script fields. BuildScene does the building
 * inside the EngineLoop.LoadScene callback, calls EngineLoop.FillScene partway, then wires
 * buttons, dropdowns, toggles and sliders to script methods and moves objects under their parents.
 * After the load it adds an InputEventScript to objects whose scripts have keyboard handlers.
 * Prefab, Sized and Part find fields by name through reflection, so a renamed field fails only at
 * run time. Main builds the scene, then hands standard input to StandInConsole.Run.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using TMPro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

/// <summary>
/// The start: builds the scene the scripts expect (the GameController, each screen with its script and the prefabs
/// the scripts instantiate), hands it to the engine's frame loop, whose splash animation then starts the game.
/// </summary>
public static class Program
{
    /// <summary>
    /// Copied into gc.VERSIONID when the controller is built.
    /// </summary>
    public const uint VERSIONID = 1;

    /// <summary>
    /// Set at the start of the LoadScene callback; Screen and Sized use it as the parent when they
    /// are given no Component owner, so they must only run after it is set.
    /// </summary>
    static Transform canvas;

    /// <summary>Builds the scene and returns its GameController.</summary>
    public static GameControllerScript BuildScene()
    {
        // Init is handed the assembly that holds Program before any scene is loaded.
        EngineLoop.Init(typeof(Program).Assembly);
        // Assigned inside the callback and returned at the end, so the method returns null if the
        // callback never ran.
        GameControllerScript gc = null;
        // Order inside this callback matters: objects and prefabs are created first, FillScene
        // runs, and only then is wiring done that reads fields this method never sets.
        EngineLoop.LoadScene(() => {
            canvas = new GameObject("Canvas").transform;
            // Its two AudioSources and its song and sound lists are added further down, still
            // inside this callback.
            AudioControlScript audio = Screen<AudioControlScript>("Audio");    // started before the controller, which plays a song
            GameObject controller = new GameObject("GameController");
            controller.tag = "GameController";
            gc = controller.AddComponent<GameControllerScript>();
            gc.VERSIONID = VERSIONID;
            // One entry per EQUIPICON value below LAST; Sized makes a child object under the
            // controller for each entry when the element type is GameObject or a Component, and a
            // default instance otherwise.
            Sized(gc, "equipSprites", (int)EQUIPICON.LAST);
            Sized(gc, "packSprites", 2);
            Sized(gc, "packLevels", 4);
            Sized(gc, "cardStarSprites", 2);
            Sized(gc, "cardAttackSprites", 2);
            RARITYSPRITES rarities = new RARITYSPRITES();
            // One entry fewer than the RARITY values below LAST: if LAST were 5, the list would
            // hold 4. RARITYSPRITES is not a Component, so any objects Sized makes for it go under
            // the canvas.
            Sized(rarities, "rarity", (int)RARITY.LAST - 1);
            gc.cardRaritySprites = new List<RARITYSPRITES> { rarities };
            // The checkpoint's rewardNotifPrefab is assigned further down, in the prefab section.
            CheckpointScript checkpoint = controller.AddComponent<CheckpointScript>();
            // PlayerInput sits on the same object as the controller script.
            gc.playerInput = controller.AddComponent<PlayerInput>();

            // Screens that the controller shows and hides, each carrying the script fetched from it
            SplashScript splash = Screen<SplashScript>("Splash");
            // The controller keeps the screen object itself, not the script, so it can show and
            // hide the whole screen.
            gc.splashScreen = splash.gameObject;
            // Adds one clip event at time 1 that names SplashStartAnim.
            splash.gameObject.AddComponent<Animator>().clipEvents.Add(new KeyValuePair<float, string>(1f, "SplashStartAnim"));
            Screen<AccountScript>("Account", splash);    // the account forms show with the splash
            // The lobby is the parent of many later screens: rewards, bank, blockchain info,
            // event, upgrade and update forms.
            LobbyScript lobby = Screen<LobbyScript>("Lobby");
            gc.lobbyScreen = lobby.gameObject;
            // A single world entry.
            Sized(lobby, "worlds", 1);
            GenerateKeyScript keys = Screen<GenerateKeyScript>("GenerateKey");
            // Only the Unlock screen is stored on the controller; the Lock screen is created but
            // held by no local or field here.
            gc.unlockScreen = Screen<UnlockScreenScript>("Unlock").gameObject;
            Screen<UnlockScript>("Lock");
            gc.playScreen = Screen<PlayGameScript>("Play").gameObject;
            // The format options live under the play screen, with one option group per GAMEFORMAT
            // value below WATCH.
            Sized(Screen<FormatOptionScript>("FormatOptions", gc.playScreen.transform), "formatOptionGroups", (int)GAMEFORMAT.WATCH);
            DeckScript selectedDeck = Screen<DeckScript>("selectedDeck", gc.playScreen.transform);    // the chosen deck shows as a deck row
            // The chosen-deck row gets an Image, as the deck rows made from deckPrefab do.
            selectedDeck.gameObject.AddComponent<UnityEngine.UI.Image>();
            // Both the script and its object are stored, because the play screen keeps the two in
            // separate fields.
            gc.playScreen.GetComponent<PlayGameScript>().selectedDeckScript = selectedDeck;
            gc.playScreen.GetComponent<PlayGameScript>().selectedDeck = selectedDeck.gameObject;
            gc.waitScreen = Screen<WaitRoomScript>("WaitRoom").gameObject;
            gc.deckSelectScreen = Screen<DeckSelectScript>("DeckSelect").gameObject;
            gc.deckBuilderScreen = Screen<DeckBuilderScript>("DeckBuilder").gameObject;
            CollectionScript collection = Screen<CollectionScript>("Collection");
            gc.collectionScreen = collection.gameObject;
            // The action popup sits under the collection; collection.actionPopup is pointed at it
            // after FillScene.
            ActionScript action = Screen<ActionScript>("Action", collection);
            // Both lists get one entry per ACTION value below LAST; buttons are read later through
            // onClick and allAction entries take components, so each entry is a new child object
            // under the action popup.
            Sized(action, "buttons", (int)ACTION.LAST);
            Sized(action, "allAction", (int)ACTION.LAST);
            gc.packScreen = Screen<BuyPackScript>("BuyPack").gameObject;
            gc.depositScreen = Screen<DepositGoldScript>("Deposit").gameObject;
            gc.withdrawScreen = Screen<WithdrawGoldScript>("Withdraw").gameObject;
            gc.sendScreen = Screen<SendGoldScript>("SendGold").gameObject;
            // These lobby children are fetched by the lobby script; rewardChoice is moved into the
            // reward popup later.
            RewardChoiceScript rewardChoice = Screen<RewardChoiceScript>("RewardChoice", lobby);
            Screen<BankScript>("Bank", lobby);
            Screen<BlockchainInfoScript>("BlockchainInfo", lobby);
            EventScript lobbyEvent = Screen<EventScript>("Event", lobby);
            Screen<InsecureScript>("Insecure", lobby);
            UpgradeAccountScript upgrade = Screen<UpgradeAccountScript>("UpgradeAccount", lobby);
            UpdateAccountScript update = Screen<UpdateAccountScript>("UpdateAccount", lobby);
            // Two AudioSources are added to the same object as the audio script.
            audio.gameObject.AddComponent<AudioSource>();
            audio.gameObject.AddComponent<AudioSource>();
            // One entry per song up to and including ENDGAME, hence the +1; the sound list is
            // sized the same way up to ENDSFX.
            Sized(audio, "allSongs", (int)SONG.ENDGAME + 1);
            Sized(audio, "allSfxs", (int)SFX.ENDSFX + 1);
            HelpScript help = Screen<HelpScript>("Help");
            SetPlateScript plate = Screen<SetPlateScript>("SetPlate");
            lobby.rewardCardScript = Screen<CardUIScript>("RewardCard", lobby);
            lobby.rewardPackScript = Screen<PackUIScript>("RewardPack", lobby);
            lobby.debugPackScript = Screen<PackUIScript>("DebugPack", lobby);
            // Only the debug pack tile gets its token row here; the reward pack tile gets its own
            // at the tile loop further down.
            lobby.debugPackScript.ownTokenGroup = TokenGroup(lobby.debugPackScript);

            // The game view: one GameScript, two players with a reserve each
            GameScript game = Screen<GameScript>("Game");
            // The game screen is the parent of every game view part below, including both players.
            gc.gameScreen = game.gameObject;
            Screen<ReplayScript>("Replay", game);
            TimelineScript timeline = Screen<TimelineScript>("Timeline", game);
            Sized(timeline, "timelineSprites", 2);
            // The timeline has two sprites and nine phase positions.
            Sized(timeline, "phasePositions", 9);
            StackScript stack = Screen<StackScript>("Stack", game);
            ChoiceScript choice = Screen<ChoiceScript>("Choice", game);
            game.choicePopUp = choice.gameObject;
            // One tutorial popup per TUTORIAL value below MAX.
            Sized(Screen<TutorialScript>("Tutorial", game), "popups", (int)TUTORIAL.MAX);
            ParticleAttractorScript particles = Screen<ParticleAttractorScript>("Particles", game);
            // One particle sprite per RESSOURCE value up to and including POWER.
            Sized(particles, "sprites", (int)RESSOURCE.POWER + 1);
            Screen<GameSettingsScript>("GameSettings", game);
            game.largeCard = Screen<MultiCardUIScript>("LargeCard", game);
            // The player and opponent views carry the same script and differ only in which game
            // field holds them.
            game.playerScript = Screen<PlayerAppScript>("Player", game);
            game.opponentScript = Screen<PlayerAppScript>("Opponent", game);
            game.playerScript.reserve = Screen<ReserveScript>("PlayerReserve", game.playerScript);
            game.opponentScript.reserve = Screen<ReserveScript>("OpponentReserve", game.opponentScript);
            // Both reserves get the same six resource objects and six texts.
            foreach (ReserveScript reserve in new[] { game.playerScript.reserve, game.opponentScript.reserve })
            {
                // Six entries each; the reserve's tmpCostPrefab is assigned in the prefab section.
                Sized(reserve, "ressourcesObj", 6);
                Sized(reserve, "ressourcesText", 6);
            }

            // Prefabs that the scripts instantiate, each carrying the scripts fetched from its copies
            Sized(Prefab(checkpoint, "rewardNotifPrefab", typeof(NotifScript)).GetComponent<NotifScript>(), "sprites", 4);    // card, pack and token icons
            // Each call below makes a prefab with one child object, adds the listed components to
            // its root and stores it in the named field of the given owner.
            Prefab(lobby, "newsItemPrefab", typeof(NewsItemScript));
            // The Button on the player tag is read back after FillScene as friendTag.playerButton.
            Prefab(gc.playScreen.GetComponent<PlayGameScript>(), "playerTagPrefab", typeof(PlayerTagScript), typeof(UnityEngine.UI.Button));
            DeckSelectScript deckSelect = gc.deckSelectScreen.GetComponent<DeckSelectScript>();
            // This row prefab's invalid, shared and modify parts get their text and click handler
            // after FillScene.
            DeckScript deckRow = Prefab(deckSelect, "deckPrefab", typeof(DeckScript), typeof(UnityEngine.UI.Image)).GetComponent<DeckScript>();
            DeckBuilderScript builder = gc.deckBuilderScreen.GetComponent<DeckBuilderScript>();
            // The builder's card list prefab gets a full card stack: scroll view, card prefab with
            // tokens and a help view.
            CardStackParts(Prefab(builder, "listCardPrefab", typeof(MultiCardUIScript), typeof(FixScrollRect)).GetComponent<MultiCardUIScript>());
            // The deck card item's counter and name buttons get their own FixScrollRect after
            // FillScene.
            DeckCardItemScript deckItem = Prefab(builder, "deckCardPrefab", typeof(DeckCardItemScript), typeof(FixScrollRect)).GetComponent<DeckCardItemScript>();
            builder.hoverPopup = new GameObject("hoverPopup");
            // The hover popup is a plain object under the deck builder that holds the hover card
            // stack.
            builder.hoverPopup.transform.SetParent(builder.transform);
            builder.hoverCard = Screen<MultiCardUIScript>("hoverCard", builder.hoverPopup.transform);
            CardStackParts(builder.hoverCard);
            game.largeCard.helpView = help;    // with a second card stack in the scene, the help card goes to its own
            help.mcui = game.largeCard;
            // The collection's card list uses the same card stack setup as the deck builder's.
            CardStackParts(Prefab(collection, "listCardPrefab", typeof(MultiCardUIScript), typeof(FixScrollRect)).GetComponent<MultiCardUIScript>());
            PackUIScript packTile = Prefab(collection, "listPackPrefab", typeof(PackUIScript), typeof(FixScrollRect)).GetComponent<PackUIScript>();
            packTile.ownTokenGroup = TokenGroup(packTile);
            // Prefab already put its "child" at index 0, so "buying" becomes child 1 of the
            // buy-sell prefab.
            new GameObject("buying").transform.SetParent(Prefab(collection, "buySellPrefab").transform);    // child 0 marks a listed item, child 1 a bid
            Prefab(action, "marketTagPrefab", typeof(MarketTagScript));
            // GetChild(0) is the "child" object that Prefab made.
            Prefab(action, "fireballFXPrefab").transform.GetChild(0).gameObject.AddComponent<FireballScript>();
            CardStackParts(Prefab(rewardChoice, "cardPrefab", typeof(MultiCardUIScript), typeof(FixScrollRect)).GetComponent<MultiCardUIScript>());
            PackUIScript choicePack = Prefab(rewardChoice, "packPrefab", typeof(PackUIScript), typeof(FixScrollRect)).GetComponent<PackUIScript>();
            choicePack.ownTokenGroup = TokenGroup(choicePack);
            // The XP tile's text sits on the prefab's single child.
            Prefab(rewardChoice, "xpPrefab").transform.GetChild(0).gameObject.AddComponent<UnityEngine.UI.Text>();
            // The reward choice has its own fireball prefab, separate from the action popup's.
            GameObject choiceFireball = Prefab(rewardChoice, "fireballFXPrefab").transform.GetChild(0).gameObject;
            choiceFireball.AddComponent<FireballScript>();
            choiceFireball.AddComponent<Animator>().clipEvents.Add(new KeyValuePair<float, string>(1f, "ended=true"));    // the burn clip ends after a second
            // The large card's card prefab gets no token row or double-click timer, unlike the
            // card stacks built by CardStackParts.
            Prefab(game.largeCard, "cardUIPrefab", typeof(CardUIScript), typeof(FixScrollRect));
            Prefab(plate, "cardUIPrefab", typeof(CardUIScript));
            // The on-board card prefab carries the components the card scripts use: click timer,
            // animator, collider and sorting group.
            CardScript card = Prefab(game, "cardPrefab", typeof(CardScript), typeof(DoubleClickerScript), typeof(Animator), typeof(BoxCollider), typeof(SortingGroup)).GetComponent<CardScript>();
            card.slots = Screen<CardSlotScript>("slots", card);    // the equipment slots under the card (its Start hides them)
            // The slot prefab's sprite sits on its single child, not on the root.
            Prefab(card.slots, "cardSlotPrefab").transform.GetChild(0).gameObject.AddComponent<SpriteRenderer>();
            // Five star objects under the card prefab.
            Sized(card, "stars", 5);
            Prefab(game, "listCardPrefab", typeof(CardUIScript), typeof(FixScrollRect));
            // Kept so that the arrow head can be given its SpriteRenderer at the end.
            GameObject arrow = Prefab(game, "arrowPrefab", typeof(ArrowScript), typeof(LineRenderer));
            Prefab(game, "orbExplosionPrefab", typeof(ExplosionScript));
            Prefab(game, "spawnPrefab", typeof(SingleFXScript));
            Prefab(game, "harvestPrefab", typeof(TextScript));
            Prefab(game, "textPrefab", typeof(TextScript));
            // Damage numbers use a sprite changer, while harvest and plain text use TextScript.
            Prefab(game, "damagePrefab", typeof(SpriteChangerScript));
            Prefab(game, "chatTextPrefab", typeof(ChatTextScript));
            Prefab(stack, "cardPrefab", typeof(CardUIScript));
            Prefab(stack, "abilityPrefab", typeof(AbilityScript));
            Prefab(choice, "listCardPrefab", typeof(CardUIScript), typeof(FixScrollRect));
            Prefab(choice, "listAbilityPrefab", typeof(AbilityScript), typeof(FixScrollRect));
            Prefab(particles, "ressourcePrefab", typeof(RessourceScript));
            // Each reserve gets its own cost text prefab, with an EventTrigger on the same object.
            Prefab(game.playerScript.reserve, "tmpCostPrefab", typeof(TextMeshProUGUI), typeof(EventTrigger));
            Prefab(game.opponentScript.reserve, "tmpCostPrefab", typeof(TextMeshProUGUI), typeof(EventTrigger));
            // The help view of the game gets keyword prefabs like the help views that
            // CardStackParts makes.
            Prefab(help, "keywordPrefab", typeof(TextMeshProUGUI));

            // Collection, action popup and token screens: the item shown in the action popup and the buy screen, one option
            // panel per ACTION (none for BUYPACK), the reward tiles of the lobby and the ten card slots of the new-cards popup
            action.card = Screen<MultiCardUIScript>("card", action).gameObject;
            CardStackParts(action.card.GetComponent<MultiCardUIScript>());
            // The array literal also assigns the buy screen's packScript, so that field is set
            // before its tile gets tokens; all three tiles get a token row.
            foreach (PackUIScript tile in new[] { Screen<PackUIScript>("pack", action), lobby.rewardPackScript, gc.packScreen.GetComponent<BuyPackScript>().packScript = Screen<PackUIScript>("pack", gc.packScreen.transform) })
                tile.ownTokenGroup = TokenGroup(tile);
            // The search includes inactive objects and takes index 0, so it depends on a
            // PackUIScript being under the action popup, which the "pack" tile just above
            // provides.
            action.pack = action.GetComponentsInChildren<PackUIScript>(true)[0].gameObject;
            // Panels from OPENPACK up to LAST minus one get an option script that knows its
            // ACTION; the wiring loop further down reads this component back over the same range.
            for (int i = (int)ACTION.OPENPACK; i < (int)ACTION.LAST; i++) action.allAction[i].AddComponent<ActionOptionTextScript>().action = (ACTION)i;
            // The assignment inside the call stores the popup on the controller and sizes its card
            // list at once.
            Sized(gc.newCardsPopUp = Screen<NewCardsScript>("NewCards"), "rewardOpenCardsScript", 10);    // over every screen

            // Objects that carry more than the fields' own types, and where they sit
            EngineLoop.FillScene();
            // With no component type, Part only returns the field's object, which is then moved
            // under the splash.
            foreach (string part in new[] { "splashText", "splashVersionText", "splashLoading", "splashLoadingIcon" })
                Part(gc, part, null).transform.SetParent(splash.transform);
            AccountScript account = gc.accountScript;
            // Login fields go under the login form and verify fields under the verify form.
            foreach (string part in new[] { "emailField", "emailFieldError" }) Part(account, part, null).transform.SetParent(account.loginForm.transform);
            foreach (string part in new[] { "verifyField", "verifyFieldError", "verifyDescription" }) Part(account, part, null).transform.SetParent(account.verifyForm.transform);
            // Part adds the component only when the object lacks it.
            Part(gc, "connectionNotif", typeof(TextMeshProUGUI));
            Part(gc, "noPrivKeyNotif", typeof(TextMeshProUGUI));
            Part(keys, "enthropyButton", typeof(UnityEngine.UI.Image));
            // Adds a child named rewardXpText carrying a Text to the XP reward object.
            Part(lobby, "rewardXp", null, typeof(UnityEngine.UI.Text));
            // Lobby: the player's event score sits in the event notice; the volume sliders call their handlers
            gc.eventNotif.transform.SetParent(lobby.transform);
            lobbyEvent.transform.SetParent(gc.eventNotif.transform);
            lobbyEvent.playerScore = true;
            // The slider's new value is dropped, so the handler is called with no argument; the
            // game's sliders are wired the same way.
            lobby.musicVolumeSlider.onValueChanged.AddListener(_ => lobby.SetMusicVolume());
            lobby.sfxVolumeSlider.onValueChanged.AddListener(_ => lobby.SetSfxVolume());
            // Settings: the guest upgrade form and the e-mail form, each with its fields, in the group that RefreshSettings shows
            upgrade.transform.SetParent(lobby.accountSettingsGuestGroup.transform);
            update.transform.SetParent(lobby.accountSettingsEmailGroup.transform);
            // The guest name and e-mail inputs go into the upgrade form and the new e-mail input
            // into the update form.
            foreach (UnityEngine.UI.InputField f in new[] { lobby.guestUsernameInput, lobby.guestEmailInput }) f.transform.SetParent(upgrade.transform);
            lobby.newEmailInput.transform.SetParent(update.transform);
            Part(action, "infoText", null, typeof(UnityEngine.UI.Text));
            // Both list parents get a GridLayoutGroup, and the builder's deck list view a
            // ScrollRect.
            Part(collection, "cardListParent", typeof(UnityEngine.UI.GridLayoutGroup));
            Part(builder, "cardListParent", typeof(UnityEngine.UI.GridLayoutGroup));
            Part(builder, "deckListView", typeof(UnityEngine.UI.ScrollRect));
            // Deck select and deck builder: the play screen's deck buttons open the deck list; the row markers; what the buttons and fields call
            PlayGameScript play = gc.playScreen.GetComponent<PlayGameScript>();
            // Both the deck button and the chosen-deck row open the deck list: hide the play
            // screen, show deck select, then call Init.
            foreach (GameObject b in new[] { play.selectDeck, play.selectedDeck })
                b.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { gc.playScreen.SetActive(false); gc.deckSelectScreen.SetActive(true); deckSelect.Init(); });
            GameObject newDeck = new GameObject("newDeckButton");    // the first row of the deck list, which a refresh keeps
            newDeck.transform.SetParent(deckSelect.playerDeckView.transform);
            newDeck.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(deckSelect.CreateNewDeck);
            // These markers get fixed texts, and the modify button calls the row's double-click
            // handler.
            deckRow.invalid.AddComponent<UnityEngine.UI.Text>().text = "Invalid";
            deckRow.shared.AddComponent<UnityEngine.UI.Text>().text = "Shared";
            deckRow.modifyButton.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(deckRow.OnDeckDoubleClick);
            // The import input and button are moved inside the import screen.
            deckSelect.importInput.transform.SetParent(deckSelect.importScreen.transform);
            deckSelect.importButton.transform.SetParent(deckSelect.importScreen.transform);
            deckSelect.confirmButton.onClick.AddListener(deckSelect.SelectDeck);
            deckSelect.importButton.onClick.AddListener(deckSelect.ImportDeckConfirm);
            deckSelect.importInput.onValueChanged.AddListener(_ => deckSelect.ImportDeckChange());
            // Adds a FixScrollRect to the counter and name buttons of the deck card item.
            deckItem.cardCounterButton.gameObject.AddComponent<FixScrollRect>();
            deckItem.cardNameButton.gameObject.AddComponent<FixScrollRect>();
            // A dropdown's value is the index into these lists, so reordering them changes what
            // each value means. The builder's upgrade list starts with "No Upgrade" and the
            // collection's with "Any Upgrade", so the same index means different choices on the
            // two screens.
            builder.libraryFilter.AddOptions(new List<string> { "Possible", "Owned", "All Cards" });
            builder.levelFilter.AddOptions(new List<string> { "No Upgrade", "Upgrade 1", "Upgrade 2", "Upgrade 3", "Any Upgrade" });
            builder.cardFilter.AddOptions(new List<string> { "Any Category", "Orbs / Reapers", "Allies", "Constructs", "Equipments", "Modifiers", "Actions", "Items" });
            builder.colorFilter.AddOptions(new List<string> { "Any Color", "Gold Only", "Contains Blue", "Contains Yellow", "Contains Black", "Contains Red", "Contains Purple", "Contains X" });
            builder.rarityFilter.AddOptions(new List<string> { "Any Rarity", "Common", "Uncommon", "Rare", "Special" });
            builder.setsFilter.AddOptions(new List<string> { "All sets" });
            // Any of the six dropdowns or the untested toggle calls the same refresh.
            foreach (UnityEngine.UI.Dropdown filter in new[] { builder.libraryFilter, builder.levelFilter, builder.cardFilter, builder.colorFilter, builder.rarityFilter, builder.setsFilter })
                filter.onValueChanged.AddListener(_ => builder.FilterDropDownChanged());
            builder.untestedOnly.onValueChanged.AddListener(_ => builder.FilterDropDownChanged());
            builder.searchFilter.onValueChanged.AddListener(_ => builder.SearchFilterChanged());
            builder.scaleSlider.onValueChanged.AddListener(_ => builder.SaveListSize());
            // Play screen and wait room: the lobby's Play button opens the play screen, its Back button the lobby; what the buttons call
            lobby.playButton.onClick.AddListener(() => { gc.playScreen.SetActive(true); play.Init(); lobby.gameObject.SetActive(false); });
            GameObject back = new GameObject("backButton");    // the play screen's way back to the lobby
            back.transform.SetParent(gc.playScreen.transform);
            // The button has no listener here; the CloseWindowScript on the same object holds
            // lobby as its visibleObject and an empty blocking list.
            back.AddComponent<UnityEngine.UI.Button>();
            back.AddComponent<UnityEngine.UI.Text>().text = "Back";
            CloseWindowScript closer = back.AddComponent<CloseWindowScript>();
            closer.visibleObject = lobby.gameObject;
            closer.blockingObjects = new List<GameObject>();
            play.startGame.onClick.AddListener(play.StartGame);
            play.friendNameField.transform.SetParent(play.friendNamePopUp.transform);
            play.friendNameButton.transform.SetParent(play.friendNamePopUp.transform);
            play.friendNameButton.onClick.AddListener(play.AddFriendConfirm);
            // onEndEdit fires when editing ends, and its text argument is dropped.
            play.friendNameField.onEndEdit.AddListener(_ => play.OnSubmit());    // Enter in the name field
            // The tag's own Button becomes playerButton and calls OnClick, and its remove child
            // gets a Button that calls OnRemove.
            PlayerTagScript friendTag = play.playerTagPrefab.GetComponent<PlayerTagScript>();    // a friend's row: a button that picks it, with one that removes it
            friendTag.playerButton = friendTag.GetComponent<UnityEngine.UI.Button>();
            friendTag.playerButton.onClick.AddListener(friendTag.OnClick);
            friendTag.removeButton.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(friendTag.OnRemove);
            // Index 0 is "Select a format...", so the five formats take indices 1 to 5.
            play.formatOptions.formatDropdown.AddOptions(new List<string> { "Select a format...", "Standard", "Friendly", "Bot", "Replay", "Watch" });
            play.formatOptions.formatDropdown.onValueChanged.AddListener(_ => play.formatOptions.OnFormatChange());
            play.formatOptions.replayDropdown.onValueChanged.AddListener(_ => play.formatOptions.ChangeReplay());
            play.mirrorDeckToggle.onValueChanged.AddListener(_ => play.SaveBotMirror());
            WaitRoomScript waitRoom = gc.waitScreen.GetComponent<WaitRoomScript>();
            // The wait room's cancel button calls OnCancelEvent, the same method the keyboard part
            // below can target.
            waitRoom.cancelGame.onClick.AddListener(waitRoom.OnCancelEvent);
            // Collection: the buy-pack tile kept as the grid's first child, the filters by their labels, the action popup
            collection.actionPopup = action.gameObject;
            // The pile popup is hidden along with the choice popup.
            game.pilePopUp.SetActive(false);    // the game's popups start hidden: a card click checks them first
            game.choicePopUp.SetActive(false);
            // The buy-pack tile sits inside the card grid, and a click on it calls BuyPackButton.
            collection.buyPackButton.transform.SetParent(collection.cardListParent.transform);
            collection.buyPackButton.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(collection.BuyPackButton);
            collection.marketFilter.AddOptions(new List<string> { "My Packs & Cards", "My Packs", "My Cards", "My Store", "My Bids" });
            collection.levelFilter.AddOptions(new List<string> { "Any Upgrade", "No Upgrade", "Upgrade 1", "Upgrade 2", "Upgrade 3" });
            collection.cardFilter.AddOptions(new List<string> { "Any Category", "Orbs / Reapers", "Allies", "Constructs", "Equipments", "Modifiers", "Actions", "Items" });
            collection.colorFilter.AddOptions(new List<string> { "Any Color", "Gold Only", "Contains Blue", "Contains Yellow", "Contains Black", "Contains Red", "Contains Purple", "Contains X" });
            collection.rarityFilter.AddOptions(new List<string> { "Any Rarity", "Common", "Uncommon", "Rare", "Special" });
            collection.setsFilter.AddOptions(new List<string> { "All sets" });    // Init lists the sets after its first rebuild
            foreach (UnityEngine.UI.Dropdown d in new[] { collection.marketFilter, collection.levelFilter, collection.cardFilter, collection.colorFilter, collection.rarityFilter, collection.setsFilter })
                d.onValueChanged.AddListener(_ => collection.FilterDropDownChanged());
            collection.searchFilter.onValueChanged.AddListener(_ => collection.SearchFilterChanged());
            collection.allToggle.onValueChanged.AddListener(_ => collection.ToggleAll());
            collection.scaleSlider.onValueChanged.AddListener(_ => collection.SaveListSize());
            // Previous and next move the result page by minus one and one.
            collection.prevButton.onClick.AddListener(() => collection.OffsetResults(-1));
            collection.nextButton.onClick.AddListener(() => collection.OffsetResults(1));
            // Action popup: each action button opens its option panel (BUYPACK the buy screen); a panel's buttons count and
            // confirm (CANCEL's confirm is ActionScript.ConfirmCancel); the bid input shows the total with fees
            action.buttons[(int)ACTION.BUYPACK].onClick.AddListener(collection.BuyPackButton);
            // Labels go to buttons 0 to 6 by position in the ACTION order.
            string[] labels = { "Buy", "Open", "Upgrade", "Send", "Burn", "Sell", "Bid" };
            for (int i = 0; i < labels.Length; i++) action.buttons[i].gameObject.AddComponent<UnityEngine.UI.Text>().text = labels[i];
            // The cancel text is moved under the CANCEL button.
            action.cancelButtonText.transform.SetParent(action.buttons[(int)ACTION.CANCEL].transform);
            // Same range as the loop that added the option scripts, so GetComponent below finds
            // one on each panel.
            for (int i = (int)ACTION.OPENPACK; i < (int)ACTION.LAST; i++)
            {
                // panel and option are declared inside the loop, so each listener keeps its own
                // pair, not the last one.
                GameObject panel = action.allAction[i];
                ActionOptionTextScript option = panel.GetComponent<ActionOptionTextScript>();
                // A click shows only this panel, hides the others and calls the option's Init.
                action.buttons[i].onClick.AddListener(() => { foreach (GameObject p in action.allAction) p.SetActive(p == panel); option.Init(); });
                // The handler is picked once here: the CANCEL panel confirms through the popup,
                // every other panel through its option.
                option.confirmButton.onClick.AddListener(option.action == ACTION.CANCEL ? action.ConfirmCancel : option.Confirm);
                // The less and more buttons step the count by one down or up.
                option.lessButton.onClick.AddListener(() => option.AddPack(-1));
                option.moreButton.onClick.AddListener(() => option.AddPack(1));
                // Every panel starts hidden until its action button is clicked.
                panel.SetActive(false);
            }
            // The fee text sits in the bid panel, and edits to that panel's input call
            // ChangeBuyInput.
            action.buyFeeText.transform.SetParent(action.allAction[(int)ACTION.DEMAND].transform);
            action.allAction[(int)ACTION.DEMAND].GetComponent<ActionOptionTextScript>().input.onValueChanged.AddListener(_ => action.ChangeBuyInput());
            // Lobby rewards: the popup holds the claimed reward; the bank's buttons open the token screens
            foreach (GameObject r in new[] { lobby.rewardXp, lobby.rewardPack = lobby.rewardPackScript.gameObject, lobby.rewardCard = lobby.rewardCardScript.gameObject, lobby.rewardChoice = rewardChoice.gameObject })
                r.transform.SetParent(lobby.rewardPopUp.transform);
            // The choice's confirm object gets a Button that calls OnConfirm.
            rewardChoice.confirmButton.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(rewardChoice.OnConfirm);
            lobby.rewardPopUp.SetActive(false);
            lobby.rewardCounterText.transform.SetParent(lobby.rewardCounter.transform);    // the badge's count
            foreach (GameObject shown in new[] { gc.eventPrizePopUp, lobby.rulesPopup, lobby.reportSpinner, lobby.guestSpinner }) shown.SetActive(false);    // shown only when called for
            // The new-cards popup and the cards screen also start hidden.
            gc.newCardsPopUp.gameObject.SetActive(false);
            gc.cardsScreen.SetActive(false);
            // The lobby reward popup and the four token screens each get a SimpleCloseScript.
            foreach (GameObject popup in new[] { lobby.rewardPopUp, gc.depositScreen, gc.withdrawScreen, gc.sendScreen, gc.packScreen })
                popup.AddComponent<SimpleCloseScript>().blockingObjects = new List<GameObject>();    // Escape closes it
            // Each bank button gets its own screen: a Text with its label and a Button that shows
            // that screen.
            foreach ((string label, GameObject screen) in new[] { ("Deposit", gc.depositScreen), ("Withdraw", gc.withdrawScreen), ("Send", gc.sendScreen) })
            {
                GameObject b = new GameObject(label + "Button");
                // The buttons go under the first BankScript found under the lobby.
                b.transform.SetParent(lobby.GetComponentInChildren<BankScript>().transform);
                b.AddComponent<UnityEngine.UI.Text>().text = label;
                b.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(() => screen.SetActive(true));
            }
            BuyPackScript buyPack = gc.packScreen.GetComponent<BuyPackScript>();
            // Buy calls BuyPack, and less and more step the pack count by one.
            buyPack.buyButton.onClick.AddListener(buyPack.BuyPack);
            buyPack.lessButton.onClick.AddListener(() => buyPack.AddPack(-1));
            buyPack.moreButton.onClick.AddListener(() => buyPack.AddPack(1));
            SendGoldScript send = gc.sendScreen.GetComponent<SendGoldScript>();
            send.continueButton.onClick.AddListener(send.OnClick);
            // Edits to either the amount or the target call the same check.
            send.amountInput.onValueChanged.AddListener(_ => send.OnValueChange());
            send.targetInput.onValueChanged.AddListener(_ => send.OnValueChange());
            DepositGoldScript deposit = gc.depositScreen.GetComponent<DepositGoldScript>();
            deposit.buyButton.onClick.AddListener(deposit.OnClick);
            WithdrawGoldScript withdraw = gc.withdrawScreen.GetComponent<WithdrawGoldScript>();
            withdraw.wireButton.onClick.AddListener(withdraw.OnClick);
            // The amount field gets a new Text object as its placeholder, parented under the
            // field.
            withdraw.amountInput.placeholder = new GameObject("placeholder").AddComponent<UnityEngine.UI.Text>();
            withdraw.amountInput.placeholder.transform.SetParent(withdraw.amountInput.transform);
            // The game view: each player's piles sit under its PlayerAppScript, with a zone collider (tag, layer Zones) and one child that is not a card
            foreach (PlayerAppScript side in new[] { game.playerScript, game.opponentScript })
            {
                // The opponent's tags get an "Op" suffix: its draw pile is tagged "DrawOp" and the
                // player's "Draw".
                string op = side == game.opponentScript ? "Op" : "";
                foreach (var (pile, tag) in new[] { (side.drawPos, "Draw"), (side.discardPos, "Discard"), (side.junkPos, "Junk"), (side.handPos, "Hand"), (side.exilePos, "") })
                {
                    // The exile pile has an empty tag, so it gets no collider, tag or Zones layer.
                    if (tag != "") { pile.gameObject.AddComponent<BoxCollider>(); pile.gameObject.tag = tag + op; pile.gameObject.layer = LayerMask.NameToLayer("Zones"); }
                    // Every pile but the hand gets a pileBase child.
                    if (pile != side.handPos) new GameObject("pileBase").transform.SetParent(pile);
                }
            }
            game.largeCard.gameObject.AddComponent<UnityEngine.UI.ScrollRect>();
            // Each choice button is paired with its label and its handler.
            foreach (var (button, label, click) in new (UnityEngine.UI.Button, string, UnityEngine.Events.UnityAction)[] { (choice.cancelButton, "Cancel", choice.Cancel), (choice.submitButton, "Submit", choice.Submit), (choice.hideButton, "Hide", choice.ToggleBG) })
            {
                // Cancel and Submit get a new child with a Text; the hide button uses
                // hideButtonText instead.
                if (button != choice.hideButton) new GameObject(label + "Text").AddComponent<UnityEngine.UI.Text>().transform.SetParent(button.transform);
                button.onClick.AddListener(click);
            }
            choice.hideButtonText.transform.SetParent(choice.hideButton.transform);
            foreach (var (popup, label) in new[] { ("endGameVictory", "Victory!"), ("endGameDefeat", "Defeat..."), ("endGameDraw", "Draw") })
                Part(game, popup, null, typeof(UnityEngine.UI.Text)).GetComponentInChildren<UnityEngine.UI.Text>(true).text = label;
            // The volume sliders and the abandon toggle move into the menu popup.
            foreach (Component part in new Component[] { game.musicVolumeSlider, game.sfxVolumeSlider, game.abandonToggle }) part.transform.SetParent(game.menuPopup.transform);
            game.musicVolumeSlider.onValueChanged.AddListener(_ => game.SetMusicVolume());
            game.sfxVolumeSlider.onValueChanged.AddListener(_ => game.SetSfxVolume());
            // The chat input passes its text straight to ChatSend when editing ends.
            game.chatInput.onEndEdit.AddListener(game.ChatSend);
            game.chatToggle.onValueChanged.AddListener(_ => game.ChatToggle());
            game.abandonToggle.onValueChanged.AddListener(_ => game.AbandonToggle());
            game.autoPassButton.onValueChanged.AddListener(_ => game.AutoPassButton());
            // The pay button is made here, placed in the pay popup, and calls ConfirmPayCost.
            GameObject payButton = new GameObject("payButton");    // the pay popup's button holds its text
            payButton.transform.SetParent(game.payPopUp.transform);
            payButton.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(game.ConfirmPayCost);
            game.payButtonText.transform.SetParent(payButton.transform);
            // Three clip events on the orb explosion: HideCard at 0.3, PlaySound at 0.4 and
            // DestroyFX at 1.
            game.orbExplosionPrefab.AddComponent<Animator>().clipEvents.AddRange(new[] { new KeyValuePair<float, string>(0.3f, "HideCard"), new KeyValuePair<float, string>(0.4f, "PlaySound"), new KeyValuePair<float, string>(1f, "DestroyFX") });
            gc.replayScript.gameObject.SetActive(false);    // the replay controls show only for a replay
            // Moving the replay slider calls OnTimeChange.
            gc.replayScript.timeSlider.onValueChanged.AddListener(_ => gc.replayScript.OnTimeChange());
            // Part adds each of these components only if the object lacks one.
            Part(game, "canvasScaler", typeof(Canvas));
            Part(game, "uiCamera", typeof(UnityEngine.Rendering.Universal.UniversalAdditionalCameraData));
            Part(card, "haloFX", typeof(SpriteRenderer));
            Part(arrow.GetComponent<ArrowScript>(), "arrowHead", typeof(SpriteRenderer));
        });
        // The keyboard: an object whose script handles Enter, Esc, Tab or the Step key gets the part that sends it those
        // actions (added to the loaded scene, so that the targets it leaves empty stay empty)
        foreach (GameObject g in EngineLoop.AllObjects)
        {
            // Finds the object's MonoBehaviours and which of the four handler names any of them
            // declares as a public method.
            MonoBehaviour[] scripts = g.GetComponents<MonoBehaviour>();
            GameObject[] targets = new[] { "OnSubmitEvent", "OnCancelEvent", "OnTabEvent", "OnStepEvent" }
                .Select(m => scripts.Any(s => s.GetType().GetMethod(m) != null) ? g : null).ToArray();
            // Objects with none of the four handlers get no input part.
            if (targets.All(t => t == null)) continue;
            // The four slots map in order to submit, cancel, tab and step.
            InputEventScript input = g.AddComponent<InputEventScript>();
            (input.onSubmit, input.onCancel, input.onTab, input.onStep) = (targets[0], targets[1], targets[2], targets[3]);
        }
        // The controller built in the callback.
        return gc;
    }

    /// <summary>A screen object under the canvas (or a parent screen) carrying script T.</summary>
    static T Screen<T>(string name, Component parent = null) where T : Component
    {
        // The object takes the screen's name, so several objects can share one, such as the two
        // "pack" tiles.
        GameObject g = new GameObject(name);
        // Unity's bool test on parent picks the parent's transform, else the canvas.
        g.transform.SetParent(parent ? parent.transform : canvas);
        return g.AddComponent<T>();
    }

    /// <summary>A prefab with one child, carrying the given components, assigned to owner's field.</summary>
    static GameObject Prefab(object owner, string field, params Type[] components)
    {
        // EngineLoop makes the prefab, named after its field.
        GameObject prefab = EngineLoop.NewPrefab(field);
        // Every prefab gets one child, which callers reach through GetChild(0).
        new GameObject("child").transform.SetParent(prefab.transform);
        // Components go on the prefab's root in the order given.
        foreach (Type t in components) prefab.AddComponent(t);
        // Non-public fields are searched as well, and the field must accept a GameObject; a
        // missing field throws here.
        owner.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(owner, prefab);
        return prefab;
    }

    /// <summary>An Inspector list of n entries: new objects under the owner for engine objects, else default values.</summary>
    static void Sized(object owner, string field, int n)
    {
        // GetField with no flags finds only public fields.
        FieldInfo f = owner.GetType().GetField(field);
        // The field must be a generic list; its single type argument decides what each entry is.
        Type t = f.FieldType.GetGenericArguments()[0];
        // A new list of the field's own type replaces any list already in the field.
        var list = (System.Collections.IList)Activator.CreateInstance(f.FieldType);
        for (int i = 0; i < n; i++)
        {
            // For a non-engine element type, each entry is a default instance and no object is
            // made.
            if (t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t)) { list.Add(Activator.CreateInstance(t)); continue; }
            // Objects are named after the field and their index: "stars0" to "stars4" for the
            // card's five stars.
            GameObject g = new GameObject(field + i);
            // Components are owned by their own object; other owners put the entries under the
            // canvas.
            g.transform.SetParent(owner is Component c ? c.transform : canvas);
            // GameObject lists hold the new object itself, and component lists hold the component
            // added to it.
            list.Add(t == typeof(GameObject) ? g : g.AddComponent(t));
        }
        f.SetValue(owner, list);
    }

    /// <summary>The object held by owner's field, given a component of type t, or a child carrying childType.</summary>
    static GameObject Part(object owner, string field, Type t, Type childType = null)
    {
        // Only public fields are found, and the field may hold either a GameObject or a Component.
        object value = owner.GetType().GetField(field).GetValue(owner);
        // For a Component the object it sits on is used.
        GameObject g = value as GameObject ?? ((Component)value).gameObject;
        if (t != null && g.GetComponent(t) == null) g.AddComponent(t);
        // The child is named after the field plus "Text", whatever childType is.
        if (childType != null) { GameObject child = new GameObject(field + "Text"); child.transform.SetParent(g.transform); child.AddComponent(childType); }
        // Returned so callers can move it or read its children.
        return g;
    }

    /// <summary>What a card stack (MultiCardUIScript) holds: a scroll view, the card prefab it stacks (with its deck tokens and click timer) and a help card.</summary>
    static void CardStackParts(MultiCardUIScript stack)
    {
        // The stack's scroll view.
        stack.gameObject.AddComponent<UnityEngine.UI.ScrollRect>();
        // The card prefab carries a click timer and a FixScrollRect besides its script.
        CardUIScript card = Prefab(stack, "cardUIPrefab", typeof(CardUIScript), typeof(FixScrollRect), typeof(DoubleClickerScript)).GetComponent<CardUIScript>();
        // Each stacked card prefab gets its own token row.
        card.ownTokenGroup = TokenGroup(card);
        // The help view sits under the stack and points back to it through mcui.
        stack.helpView = Screen<HelpScript>("helpView", stack);
        stack.helpView.mcui = stack;
        // The help view gets its own keyword prefab.
        Prefab(stack.helpView, "keywordPrefab", typeof(TextMeshProUGUI));
    }

    /// <summary>The row of copy tokens a pack or card tile carries (its ownTokenGroup).</summary>
    static GameObject TokenGroup(Component tile)
    {
        // The token row is a child of the tile.
        GameObject g = new GameObject("ownTokenGroup");
        g.transform.SetParent(tile.transform);
        CardTokenUseScript tokens = g.AddComponent<CardTokenUseScript>();
        // Four sprite entries, and a token prefab carrying an Image.
        Sized(tokens, "sprites", 4);
        Prefab(tokens, "tokenPrefab", typeof(UnityEngine.UI.Image));
        // Returned so the caller can store it as the tile's ownTokenGroup.
        return g;
    }

    /// <summary>
    /// Builds the scene first, so StandInConsole.Run starts with the scene in place.
    /// </summary>
    public static void Main(string[] args)
    {
        BuildScene();
        // Reads from standard input.
        StandInConsole.Run(Console.In);
    }
}

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using TMPro;
using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// The start: builds the scene the scripts expect (the GameController, each screen with its script and the prefabs
/// the scripts instantiate), hands it to the engine's frame loop, whose splash animation then starts the game.
/// </summary>
public static class Program
{
    public const uint VERSIONID = 1;

    static Transform canvas;

    /// <summary>Builds the scene and returns its GameController.</summary>
    public static GameControllerScript BuildScene()
    {
        EngineLoop.Init(typeof(Program).Assembly);
        GameControllerScript gc = null;
        EngineLoop.LoadScene(() => {
            canvas = new GameObject("Canvas").transform;
            AudioControlScript audio = Screen<AudioControlScript>("Audio");    // started before the controller, which plays a song
            GameObject controller = new GameObject("GameController");
            controller.tag = "GameController";
            gc = controller.AddComponent<GameControllerScript>();
            gc.VERSIONID = VERSIONID;
            Sized(gc, "equipSprites", (int)EQUIPICON.LAST);
            Sized(gc, "packSprites", 2);
            Sized(gc, "packLevels", 4);
            Sized(gc, "cardStarSprites", 2);
            Sized(gc, "cardAttackSprites", 2);
            RARITYSPRITES rarities = new RARITYSPRITES();
            Sized(rarities, "rarity", (int)RARITY.LAST - 1);
            gc.cardRaritySprites = new System.Collections.Generic.List<RARITYSPRITES> { rarities };
            CheckpointScript checkpoint = controller.AddComponent<CheckpointScript>();
            controller.AddComponent<PlayerInput>();

            // Screens that the controller shows and hides, each carrying the script fetched from it
            SplashScript splash = Screen<SplashScript>("Splash");
            gc.splashScreen = splash.gameObject;
            splash.gameObject.AddComponent<Animator>().clipEvents.Add(new KeyValuePair<float, string>(1f, "SplashStartAnim"));
            Screen<AccountScript>("Account");
            LobbyScript lobby = Screen<LobbyScript>("Lobby");
            gc.lobbyScreen = lobby.gameObject;
            Sized(lobby, "worlds", 1);
            GenerateKeyScript keys = Screen<GenerateKeyScript>("GenerateKey");
            gc.unlockScreen = Screen<UnlockScreenScript>("Unlock").gameObject;
            Screen<UnlockScript>("Lock");
            gc.playScreen = Screen<PlayGameScript>("Play").gameObject;
            Sized(Screen<FormatOptionScript>("FormatOptions"), "formatOptionGroups", (int)GAMEFORMAT.WATCH);
            gc.waitScreen = Screen<WaitRoomScript>("WaitRoom").gameObject;
            gc.deckSelectScreen = Screen<DeckSelectScript>("DeckSelect").gameObject;
            gc.deckBuilderScreen = Screen<DeckBuilderScript>("DeckBuilder").gameObject;
            CollectionScript collection = Screen<CollectionScript>("Collection");
            gc.collectionScreen = collection.gameObject;
            ActionScript action = Screen<ActionScript>("Action", collection);
            Sized(action, "buttons", (int)ACTION.LAST);
            Sized(action, "allAction", (int)ACTION.LAST);
            gc.packScreen = Screen<BuyPackScript>("BuyPack").gameObject;
            gc.depositScreen = Screen<DepositGoldScript>("Deposit").gameObject;
            gc.withdrawScreen = Screen<WithdrawGoldScript>("Withdraw").gameObject;
            gc.sendScreen = Screen<SendGoldScript>("SendGold").gameObject;
            Screen<NewCardsScript>("NewCards", lobby);
            RewardChoiceScript rewardChoice = Screen<RewardChoiceScript>("RewardChoice", lobby);
            Screen<BankScript>("Bank", lobby);
            Screen<BlockchainInfoScript>("BlockchainInfo", lobby);
            Screen<EventScript>("Event", lobby);
            Screen<InsecureScript>("Insecure", lobby);
            Screen<UpgradeAccountScript>("UpgradeAccount", lobby);
            Screen<UpdateAccountScript>("UpdateAccount", lobby);
            audio.gameObject.AddComponent<AudioSource>();
            audio.gameObject.AddComponent<AudioSource>();
            Sized(audio, "allSongs", (int)SONG.ENDGAME + 1);
            Sized(audio, "allSfxs", (int)SFX.ENDSFX + 1);
            HelpScript help = Screen<HelpScript>("Help");
            SetPlateScript plate = Screen<SetPlateScript>("SetPlate");
            lobby.rewardCardScript = Screen<CardUIScript>("RewardCard", lobby);
            lobby.rewardPackScript = Screen<PackUIScript>("RewardPack", lobby);
            lobby.debugPackScript = Screen<PackUIScript>("DebugPack", lobby);

            // The game view: one GameScript, two players with a reserve each
            GameScript game = Screen<GameScript>("Game");
            gc.gameScreen = game.gameObject;
            Screen<ReplayScript>("Replay", game);
            TimelineScript timeline = Screen<TimelineScript>("Timeline", game);
            Sized(timeline, "timelineSprites", 2);
            Sized(timeline, "phasePositions", 9);
            StackScript stack = Screen<StackScript>("Stack", game);
            ChoiceScript choice = Screen<ChoiceScript>("Choice", game);
            Sized(Screen<TutorialScript>("Tutorial", game), "popups", (int)TUTORIAL.MAX);
            ParticleAttractorScript particles = Screen<ParticleAttractorScript>("Particles", game);
            Sized(particles, "sprites", (int)RESSOURCE.POWER + 1);
            Screen<GameSettingsScript>("GameSettings", game);
            game.largeCard = Screen<MultiCardUIScript>("LargeCard", game);
            game.playerScript = Screen<PlayerAppScript>("Player", game);
            game.opponentScript = Screen<PlayerAppScript>("Opponent", game);
            game.playerScript.reserve = Screen<ReserveScript>("PlayerReserve", game.playerScript);
            game.opponentScript.reserve = Screen<ReserveScript>("OpponentReserve", game.opponentScript);
            foreach (ReserveScript reserve in new[] { game.playerScript.reserve, game.opponentScript.reserve })
            {
                Sized(reserve, "ressourcesObj", 6);
                Sized(reserve, "ressourcesText", 6);
            }

            // Prefabs that the scripts instantiate, each carrying the scripts fetched from its copies
            Prefab(checkpoint, "rewardNotifPrefab", typeof(NotifScript));
            Prefab(lobby, "newsItemPrefab", typeof(NewsItemScript));
            Prefab(gc.playScreen.GetComponent<PlayGameScript>(), "playerTagPrefab", typeof(PlayerTagScript), typeof(UnityEngine.UI.Button));
            Prefab(gc.deckSelectScreen.GetComponent<DeckSelectScript>(), "deckPrefab", typeof(DeckScript));
            DeckBuilderScript builder = gc.deckBuilderScreen.GetComponent<DeckBuilderScript>();
            Prefab(builder, "listCardPrefab", typeof(MultiCardUIScript), typeof(FixScrollRect));
            Prefab(builder, "deckCardPrefab", typeof(DeckCardItemScript), typeof(FixScrollRect));
            Prefab(collection, "listCardPrefab", typeof(MultiCardUIScript), typeof(FixScrollRect));
            Prefab(collection, "listPackPrefab", typeof(PackUIScript), typeof(FixScrollRect));
            Prefab(collection, "buySellPrefab");
            Prefab(action, "marketTagPrefab", typeof(MarketTagScript));
            Prefab(action, "fireballFXPrefab").transform.GetChild(0).gameObject.AddComponent<FireballScript>();
            Prefab(rewardChoice, "cardPrefab", typeof(MultiCardUIScript), typeof(FixScrollRect));
            Prefab(rewardChoice, "packPrefab", typeof(PackUIScript), typeof(FixScrollRect));
            Prefab(rewardChoice, "xpPrefab").transform.GetChild(0).gameObject.AddComponent<UnityEngine.UI.Text>();
            Prefab(rewardChoice, "fireballFXPrefab").transform.GetChild(0).gameObject.AddComponent<FireballScript>();
            Prefab(game.largeCard, "cardUIPrefab", typeof(CardUIScript), typeof(FixScrollRect));
            Prefab(plate, "cardUIPrefab", typeof(CardUIScript));
            CardScript card = Prefab(game, "cardPrefab", typeof(CardScript), typeof(DoubleClickerScript), typeof(CardSlotScript), typeof(Animator), typeof(BoxCollider), typeof(SortingGroup)).GetComponent<CardScript>();
            Sized(card, "stars", 5);
            Prefab(game, "listCardPrefab", typeof(CardUIScript), typeof(FixScrollRect));
            GameObject arrow = Prefab(game, "arrowPrefab", typeof(ArrowScript), typeof(LineRenderer));
            Prefab(game, "orbExplosionPrefab", typeof(ExplosionScript));
            Prefab(game, "spawnPrefab", typeof(SingleFXScript));
            Prefab(game, "harvestPrefab", typeof(TextScript));
            Prefab(game, "textPrefab", typeof(TextScript));
            Prefab(game, "damagePrefab", typeof(SpriteChangerScript));
            Prefab(game, "chatTextPrefab", typeof(ChatTextScript));
            Prefab(stack, "cardPrefab", typeof(CardUIScript));
            Prefab(stack, "abilityPrefab", typeof(AbilityScript));
            Prefab(choice, "listCardPrefab", typeof(CardUIScript), typeof(FixScrollRect));
            Prefab(choice, "listAbilityPrefab", typeof(AbilityScript), typeof(FixScrollRect));
            Prefab(particles, "ressourcePrefab", typeof(RessourceScript));
            Prefab(game.playerScript.reserve, "tmpCostPrefab", typeof(TextMeshProUGUI), typeof(EventTrigger));
            Prefab(game.opponentScript.reserve, "tmpCostPrefab", typeof(TextMeshProUGUI), typeof(EventTrigger));
            Prefab(help, "keywordPrefab", typeof(TextMeshProUGUI));

            // Objects that carry more than the fields' own types, and where they sit
            EngineLoop.FillScene();
            foreach (string part in new[] { "splashText", "splashVersionText", "splashLoading", "splashLoadingIcon" })
                Part(gc, part, null).transform.SetParent(splash.transform);
            AccountScript account = gc.accountScript;
            foreach (string part in new[] { "emailField", "emailFieldError" }) Part(account, part, null).transform.SetParent(account.loginForm.transform);
            foreach (string part in new[] { "verifyField", "verifyFieldError", "verifyDescription" }) Part(account, part, null).transform.SetParent(account.verifyForm.transform);
            Part(gc, "connectionNotif", typeof(TextMeshProUGUI));
            Part(gc, "noPrivKeyNotif", typeof(TextMeshProUGUI));
            Part(keys, "enthropyButton", typeof(UnityEngine.UI.Image));
            Part(lobby, "rewardXp", null, typeof(UnityEngine.UI.Text));
            Part(action, "infoText", null, typeof(UnityEngine.UI.Text));
            Part(collection, "cardListParent", typeof(UnityEngine.UI.GridLayoutGroup));
            Part(builder, "cardListParent", typeof(UnityEngine.UI.GridLayoutGroup));
            Part(builder, "deckListView", typeof(UnityEngine.UI.ScrollRect));
            Part(game, "canvasScaler", typeof(Canvas));
            Part(game, "uiCamera", typeof(UnityEngine.Rendering.Universal.UniversalAdditionalCameraData));
            Part(card, "haloFX", typeof(SpriteRenderer));
            Part(arrow.GetComponent<ArrowScript>(), "arrowHead", typeof(SpriteRenderer));
        });
        return gc;
    }

    /// <summary>A screen object under the canvas (or a parent screen) carrying script T.</summary>
    static T Screen<T>(string name, Component parent = null) where T : Component
    {
        GameObject g = new GameObject(name);
        g.transform.SetParent(parent ? parent.transform : canvas);
        return g.AddComponent<T>();
    }

    /// <summary>A prefab with one child, carrying the given components, assigned to owner's field.</summary>
    static GameObject Prefab(object owner, string field, params Type[] components)
    {
        GameObject prefab = EngineLoop.NewPrefab(field);
        new GameObject("child").transform.SetParent(prefab.transform);
        foreach (Type t in components) prefab.AddComponent(t);
        owner.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(owner, prefab);
        return prefab;
    }

    /// <summary>An Inspector list of n entries: new objects under the owner for engine objects, else default values.</summary>
    static void Sized(object owner, string field, int n)
    {
        FieldInfo f = owner.GetType().GetField(field);
        Type t = f.FieldType.GetGenericArguments()[0];
        var list = (System.Collections.IList)Activator.CreateInstance(f.FieldType);
        for (int i = 0; i < n; i++)
        {
            if (t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t)) { list.Add(Activator.CreateInstance(t)); continue; }
            GameObject g = new GameObject(field + i);
            g.transform.SetParent(owner is Component c ? c.transform : canvas);
            list.Add(t == typeof(GameObject) ? g : g.AddComponent(t));
        }
        f.SetValue(owner, list);
    }

    /// <summary>The object held by owner's field, given a component of type t, or a child carrying childType.</summary>
    static GameObject Part(object owner, string field, Type t, Type childType = null)
    {
        object value = owner.GetType().GetField(field).GetValue(owner);
        GameObject g = value as GameObject ?? ((Component)value).gameObject;
        if (t != null && g.GetComponent(t) == null) g.AddComponent(t);
        if (childType != null) { GameObject child = new GameObject(field + "Text"); child.transform.SetParent(g.transform); child.AddComponent(childType); }
        return g;
    }

    public static void Main(string[] args)
    {
        BuildScene();
        StandInConsole.Run(Console.In);
    }
}

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using TMPro;
using System;
using System.Reflection;

/// <summary>
/// The start: builds the scene the scripts expect (the GameController, each screen with its script and the prefabs
/// the scripts instantiate), hands it to the engine's frame loop, then plays the splash animation's event.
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
            GameObject controller = new GameObject("GameController");
            controller.tag = "GameController";
            gc = controller.AddComponent<GameControllerScript>();
            gc.VERSIONID = VERSIONID;
            CheckpointScript checkpoint = controller.AddComponent<CheckpointScript>();
            controller.AddComponent<PlayerInput>();
            canvas = new GameObject("Canvas").transform;

            // Screens that the controller shows and hides, each carrying the script fetched from it
            gc.splashScreen = Screen<SplashScript>("Splash").gameObject;
            Screen<AccountScript>("Account");
            gc.lobbyScreen = Screen<LobbyScript>("Lobby").gameObject;
            Screen<GenerateKeyScript>("GenerateKey");
            gc.unlockScreen = Screen<UnlockScreenScript>("Unlock").gameObject;
            Screen<UnlockScript>("Lock");
            gc.playScreen = Screen<PlayGameScript>("Play").gameObject;
            Screen<FormatOptionScript>("FormatOptions");
            gc.waitScreen = Screen<WaitRoomScript>("WaitRoom").gameObject;
            gc.deckSelectScreen = Screen<DeckSelectScript>("DeckSelect").gameObject;
            gc.deckBuilderScreen = Screen<DeckBuilderScript>("DeckBuilder").gameObject;
            gc.collectionScreen = Screen<CollectionScript>("Collection").gameObject;
            ActionScript action = Screen<ActionScript>("Action");
            gc.packScreen = Screen<BuyPackScript>("BuyPack").gameObject;
            gc.depositScreen = Screen<DepositGoldScript>("Deposit").gameObject;
            gc.withdrawScreen = Screen<WithdrawGoldScript>("Withdraw").gameObject;
            gc.sendScreen = Screen<SendGoldScript>("SendGold").gameObject;
            Screen<NewCardsScript>("NewCards");
            RewardChoiceScript rewardChoice = Screen<RewardChoiceScript>("RewardChoice");
            Screen<BankScript>("Bank");
            Screen<BlockchainInfoScript>("BlockchainInfo");
            Screen<EventScript>("Event");
            Screen<InsecureScript>("Insecure");
            Screen<UpgradeAccountScript>("UpgradeAccount");
            Screen<UpdateAccountScript>("UpdateAccount");
            Screen<AudioControlScript>("Audio");
            HelpScript help = Screen<HelpScript>("Help");
            SetPlateScript plate = Screen<SetPlateScript>("SetPlate");
            LobbyScript lobby = gc.lobbyScreen.GetComponent<LobbyScript>();
            lobby.rewardCardScript = Screen<CardUIScript>("RewardCard");
            lobby.rewardPackScript = Screen<PackUIScript>("RewardPack");
            lobby.debugPackScript = Screen<PackUIScript>("DebugPack");

            // The game view: one GameScript, two players with a reserve each
            GameScript game = Screen<GameScript>("Game");
            gc.gameScreen = game.gameObject;
            Screen<ReplayScript>("Replay");
            Screen<TimelineScript>("Timeline");
            StackScript stack = Screen<StackScript>("Stack");
            ChoiceScript choice = Screen<ChoiceScript>("Choice");
            Screen<TutorialScript>("Tutorial");
            ParticleAttractorScript particles = Screen<ParticleAttractorScript>("Particles");
            Screen<GameSettingsScript>("GameSettings");
            game.largeCard = Screen<MultiCardUIScript>("LargeCard");
            game.playerScript = Screen<PlayerAppScript>("Player");
            game.opponentScript = Screen<PlayerAppScript>("Opponent");
            game.playerScript.reserve = Screen<ReserveScript>("PlayerReserve");
            game.opponentScript.reserve = Screen<ReserveScript>("OpponentReserve");

            // Prefabs that the scripts instantiate, each carrying the scripts fetched from its copies
            Prefab(checkpoint, "rewardNotifPrefab", typeof(NotifScript));
            Prefab(lobby, "newsItemPrefab", typeof(NewsItemScript));
            Prefab(gc.playScreen.GetComponent<PlayGameScript>(), "playerTagPrefab", typeof(PlayerTagScript));
            Prefab(gc.deckSelectScreen.GetComponent<DeckSelectScript>(), "deckPrefab", typeof(DeckScript));
            DeckBuilderScript builder = gc.deckBuilderScreen.GetComponent<DeckBuilderScript>();
            Prefab(builder, "listCardPrefab", typeof(MultiCardUIScript), typeof(FixScrollRect));
            Prefab(builder, "deckCardPrefab", typeof(DeckCardItemScript), typeof(FixScrollRect));
            CollectionScript collection = gc.collectionScreen.GetComponent<CollectionScript>();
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
            Prefab(game, "cardPrefab", typeof(CardScript), typeof(DoubleClickerScript), typeof(CardSlotScript), typeof(Animator), typeof(BoxCollider), typeof(SortingGroup));
            Prefab(game, "listCardPrefab", typeof(CardUIScript), typeof(FixScrollRect));
            Prefab(game, "arrowPrefab", typeof(ArrowScript), typeof(LineRenderer));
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
        });
        return gc;
    }

    /// <summary>A screen object under the canvas carrying script T.</summary>
    static T Screen<T>(string name) where T : Component
    {
        GameObject g = new GameObject(name);
        g.transform.SetParent(canvas);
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

    public static void Main(string[] args)
    {
        GameControllerScript gc = BuildScene();
        EngineLoop.RunFor(1f);
        gc.splashScreen.GetComponent<SplashScript>().SplashStartAnim();    // the splash animation's event
        StandInConsole.Run(Console.In);
    }
}

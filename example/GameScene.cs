// The host's "Game" scene: what the scene file would hold, built in code.
using Brinonor.OilHunt2;
using Brinonor.OilHunt2.Tutorial;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Host
{
    static void BuildGame()
    {
        var cam = MainCamera();
        var metaballs = cam.gameObject.AddComponent<MetaballEffect>();
        Set(metaballs, "shader", Shader.Find("Hidden/Metaball"));
        var layerType = typeof(MetaballEffect).GetNestedType("MetaballLayer", System.Reflection.BindingFlags.NonPublic);
        var layers = System.Array.CreateInstance(layerType, 1);
        layers.SetValue(Set(System.Activator.CreateInstance(layerType), "cullingMask", (LayerMask)(1 << 9)), 0);
        Set(metaballs, "layers", layers);
        Set(metaballs, "color", new Color(0.1f, 0.1f, 0.1f, 1f));
        Set(metaballs, "lightDir", new Vector2(0.5f, 0.5f));

        var game = Add<GameManagerV2>("GameManager");
        Set(game, "cam", cam);
        Set(game, "defaultLevel", Resources.Load<LevelData>("Levels/Level1"));

        var system = Add<ParticleSystem>("OilSpawner");
        var main = system.main;
        main.maxParticles = 120;
        main.startLifetime = 2f;
        main.loop = false;
        main.playOnAwake = false;
        main.gravityModifier = 1f;
        var emission = system.emission;
        emission.rateOverTime = 30f;
        system.gameObject.AddComponent<ParticleSystemRenderer>();
        var spawner = system.gameObject.AddComponent<OilSpawner>();
        Set(spawner, "prefabOil", Resources.Load<OilParticle>("Prefabs/OilParticle"));
        Set(spawner, "system", system);
        Set(spawner, "maxParticles", 120);
        Set(spawner, "soundFloorHit", "FloorHit");
        Set(spawner, "playLength", 0.5f);
        Set(game, "spawner", spawner);

        var canvas = Canvas("GameUI");
        var ui = canvas.gameObject.AddComponent<GameUI>();
        Set(game, "gameUI", ui);
        Set(ui, "oilRatio", Ui<Image>("OilBar", canvas));
        Set(ui, "labelOilRatio", Label("OilPercent", canvas));
        Set(ui, "labelEnergy", Ui<Text>("Energy", canvas));
        Set(ui, "labelOilCollected", Ui<Text>("OilCollected", canvas));
        Get<Text>(ui, "labelEnergy").text = "Energy";
        Get<Text>(ui, "labelOilCollected").text = "Oil";

        var caveRun = Ui<UICaveRun>("CaveRun", canvas);
        Set(caveRun, "prefabButton", Resources.Load<UIPipeButton>("Prefabs/PipeButton"));
        Set(caveRun, "rootLeft", Ui("Left", caveRun));
        Set(caveRun, "rootRight", Ui("Right", caveRun));
        Set(ui, "caveRun", caveRun);

        var pause = Button("Pause", canvas);
        Set(ui, "pauseButton", pause);
        var tokens = Ui<UITokenCounter>("TokenCounter", canvas);
        Set(tokens, "labelCount", Label("Count", tokens));
        Set(ui, "tokenCounter", tokens);

        var continueUI = Panel<UIContinue>("ContinuePanel", canvas, false);
        Set(continueUI, "btnBackground", Button("Background", continueUI));
        Set(continueUI, "labelCounter", Label("Counter", continueUI));
        Set(continueUI, "countdownTextId", "ContinueCountdown");
        Set(continueUI, "adContinueFailed", "AdRewardNotGiven");
        Set(continueUI, "adCannotShow", "NoAds");
        Set(continueUI, "btnContinueAd", Button("ContinueAd", continueUI));
        Set(continueUI, "btnContinueCurrency", Button("ContinueToken", continueUI));
        Button("NoThanks", continueUI, continueUI, "CancelContinue").gameObject.AddComponent<UIBackButton>();
        Set(continueUI, "btnPause", pause.gameObject);
        Set(continueUI, "labelFlood", Label("Flood", continueUI));
        Set(continueUI, "txtLabelFlood", "FloodLabel");
        Set(continueUI, "imgFloodProgress", Ui<Image>("FloodMeter", continueUI));
        Set(continueUI, "rectFaucet", Ui("Faucet", continueUI));
        Set(continueUI, "sfxFaucet", "Faucet");
        Set(continueUI, "fillTime", 0.5f);
        Set(continueUI, "fillWait", 0.5f);
        Set(continueUI, "faucetTurnAngle", 90f);
        Set(continueUI, "faucetTurnTime", 0.5f);
        Set(continueUI, "drainTime", 0.5f);
        Set(continueUI, "store", StorePanel(canvas));
        Set(ui, "continueUI", continueUI);

        var pauseUI = Panel<UIPause>("PausePanel", canvas, false);
        Label("Title", pauseUI, "Paused");
        Button("Resume", pauseUI, pauseUI, "ButtonResume").gameObject.AddComponent<UIBackButton>();
        Set(ui, "pauseUI", pauseUI);

        var flow = Add<TutorialFlow>("Tutorial");
        var notification = Panel<UITutorialNotification>("TutorialNotification", canvas, false);
        Set(notification, "layout", notification.GetComponent<RectTransform>());
        Set(notification, "imageStatus", Ui<Image>("Status", notification));
        Set(notification, "labelStatus", Label("Step", notification));
        Set(notification, "notifEmpty", Art(0.5f, 0.5f));
        Set(notification, "notifDone", Art(0.5f, 0.5f));
        Set(notification, "notifIncomplete", Art(0.5f, 0.5f));
        Set(notification, "completeSound", "Complete");
        Set(notification, "incompleteSound", "Incomplete");
        Set(flow, "labelNext", Label("Label", Button("TutorialNext", notification, notification, "ShowPanel", false)));
        Set(flow, "notification", notification);

        var gameOver = Panel<UIGameOver>("GameOverPanel", canvas, false);
        Label("Title", gameOver, "Game over");
        Set(ui, "gameOver", gameOver);
    }
}

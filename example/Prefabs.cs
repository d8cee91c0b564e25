// The host's prefabs: what the game's prefab files would hold, built in code with blank art.
using System.Collections.Generic;
using System.Linq;
using Brinonor.OilHunt2;
using Brinonor.OilHunt2.Ads;
using Brinonor.OilHunt2.Cheats;
using Brinonor.OilHunt2.Notifications;
using Spine.Unity;
using SpineExtensions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Host
{
    /// <summary>Whether the AppManager prefab runs the test ad panel instead of the ad network.</summary>
    public static bool UseDummyAds;

    static void BuildPrefabs()
    {
        EngineHost.Prefab("AppManager", BuildAppManager);
        EngineHost.Prefab("Prefabs/Player", BuildPlayer);
        EngineHost.Prefab("Prefabs/Balloon", BuildBalloon);
        EngineHost.Prefab("Prefabs/Pipe", BuildPipe);
        EngineHost.Prefab("Prefabs/OilParticle", BuildOilParticle);
        EngineHost.Prefab("Prefabs/PipeButton", () =>
        {
            var button = Button("PipeButton", null);
            Label("Label", button, "Drill");
            Set(button.gameObject.AddComponent<UIPipeButton>(), "button", button);
            return button.gameObject;
        });
        EngineHost.Prefab("Blocks/Plain", () => Block("Plain", 20f));
        EngineHost.Prefab("Blocks/Cave", () => Block("Cave", 20f, new CaveSpec(10f, -3f, 40f, 0.5f)));
        EngineHost.Prefab("Blocks/CaveLow", () => Block("CaveLow", 20f, new CaveSpec(10f, -3f, 5f, 0.05f)));
        EngineHost.Prefab("Blocks/TwoCaves", () => Block("TwoCaves", 24f, new CaveSpec(6f, -3f, 30f, 0.5f), new CaveSpec(18f, -3f, 30f, 0.5f)));
        EngineHost.Prefab("Blocks/Hills", () => Block("Hills", 12f));
        EngineHost.Prefab("Blocks/Clouds", () => Block("Clouds", 10f));
    }

    static GameObject BuildAppManager()
    {
        var app = Add<AppManager>("AppManager");
        Set(app, "useDummyAds", UseDummyAds);
        var notifier = Add<NotificationSystem>("Notifications", app);
        Set(notifier, "title", "NotifyTitle");
        Set(notifier, "messageGeneric", "NotifyGeneric");
        Set(notifier, "messages", new[] { "NotifyMessage1", "NotifyMessage2" });
        Set(app, "notifier", notifier);

        var canvas = Canvas("AppCanvas");
        canvas.transform.SetParent(app.transform, false);
        var fader = Ui<CanvasGroup>("Fader", canvas, Screen.width, Screen.height);
        fader.alpha = 0f;
        fader.gameObject.AddComponent<Image>().color = Color.black;
        Set(app, "fader", fader);
        var spinner = Ui("LoadSpinner", canvas);
        spinner.gameObject.SetActive(false);
        Set(app, "loadSpinner", spinner.gameObject);

        var modal = Panel<UIModal>("Modal", canvas, false);
        Set(modal, "labelMessage", Label("Message", modal));
        Set(modal, "buttonOk", Button("OK", modal, modal, "ButtonConfirm").gameObject);
        Set(modal, "buttonYes", Button("Yes", modal, modal, "ButtonConfirm").gameObject);
        var no = Button("No", modal, modal, "ButtonCancel");
        no.gameObject.AddComponent<UIBackButton>();
        Set(modal, "buttonNo", no.gameObject);
        Set(app, "modal", modal);

        var cheats = Add<CheatListener>("Cheats", app);
        cheats.rootStart = Ui("CheatsStart", canvas).gameObject;
        cheats.lvlInput = Ui<TMP_InputField>("LevelInput", cheats.rootStart.transform);
        Button("LevelDown", cheats.rootStart.transform, cheats, "AddPlayerLevel", -1);
        Button("LevelUp", cheats.rootStart.transform, cheats, "AddPlayerLevel", 1);
        Button("SetLevel", cheats.rootStart.transform, cheats, "SetPlayerLevel");
        Button("ClearSave", cheats.rootStart.transform, cheats, "ClearPersistentSave");
        Button("CloseCheats", cheats.rootStart.transform, cheats, "CloseCheats");
        cheats.rootGame = Ui("CheatsGame", canvas).gameObject;
        cheats.levelSlider = Ui<Slider>("OilSlider", cheats.rootGame.transform);
        cheats.levelInput = Ui<InputField>("OilField", cheats.rootGame.transform);
        Button("DebugWin", cheats.rootGame.transform, cheats, "DebugGameEnd", false);
        Button("DebugLose", cheats.rootGame.transform, cheats, "DebugGameEnd", true);
        Button("CloseGameCheats", cheats.rootGame.transform, cheats, "CloseCheats");

        var ad = Panel<UIDummyAd>("DummyAd", canvas);
        Label("Title", ad, "Test ad");
        Button("Reward", ad, ad, "ButtonReward");
        Button("Close", ad, ad, "ButtonClose");
        Set(app, "dummyAds", ad);
        return app.gameObject;
    }

    /// <summary>Every SpineAnim field of a struct or object named after its field.</summary>
    static object NamedAnims(object target)
    {
        foreach (var f in target.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            if (f.FieldType == typeof(SpineAnim)) f.SetValue(target, new SpineAnim { animName = f.Name });
        return target;
    }

    static SkeletonAnimation Skeleton(Component parent, string data, float w, float h)
    {
        var skeleton = Add<SkeletonAnimation>("Skeleton", parent);
        skeleton.skeletonDataAsset = Resources.Load<SkeletonDataAsset>(data);
        var renderer = skeleton.gameObject.AddComponent<MeshRenderer>();
        EngineHost.SetArtSize(renderer, new Vector3(w, h, 0f), new Vector3(0f, h / 2f, 0f));
        return skeleton;
    }

    static GameObject BuildPlayer()
    {
        var player = Add<PlayerCatcher>("Player");
        Set(player, "spineSprite", Skeleton(player, "Spine/Player", 1.2f, 2f));
        var legs = Add<MeshRenderer>("Legs", player);
        EngineHost.SetArtSize(legs, new Vector3(0.8f, 0.8f, 0f), new Vector3(0f, 0.4f, 0f));
        Set(player, "legRenderers", new[] { legs });

        var target = Add<CircleCollider2D>("Target", player);
        target.isTrigger = true;
        target.radius = 1.2f;
        target.offset = new Vector2(0f, 1f);
        Set(player, "target", target);
        Set(player, "targetActual", target.gameObject.AddComponent<CollisionHelper>());
        Set(player, "effector", Add<PointEffector2D>("Effector", player));
        Set(player, "targetOffset", new Vector2(0f, 1f));
        Set(player, "pipeSpawn", Obj("PipeSpawn", player, 0.6f, 1.5f).transform);
        Set(player, "spawnFollow", Obj("PipeFollow", player, 0.6f, 1.5f).transform);
        Set(player, "soundFootstep", "Footstep");
        player.anims = (PlayerCatcher.AnimList)NamedAnims(new PlayerCatcher.AnimList());
        return player.gameObject;
    }

    static GameObject BuildBalloon()
    {
        var balloon = Add<Balloon>("Balloon");
        Set(balloon, "spine", Skeleton(balloon, "Spine/Balloon", 3f, 5f));
        var fill = Add<SpriteFill>("OilDisplay", balloon, 0f, 3f);
        Set(fill, "sprite", SpriteArt("Sprite", fill, 1f, 1f));
        Set(balloon, "oilDisplay", fill);
        Set(balloon, "oilDeposit", Add<ParticleSystem>("OilDeposit", balloon));
        Set(balloon, "oilSuction", Add<ParticleSystem>("OilSuction", balloon));
        Set(balloon, "playerAttachTarget", Obj("AttachPoint", balloon, -1f, -1f).transform);
        Set(balloon, "playerAttachOffset", new Vector2(-1f, -1f));
        Set(balloon, "burnerSound", "Burner");
        Set(balloon, "soundDuration", 3f);
        Set(balloon, "blowOilTime", 0.5f);
        NamedAnims(balloon);
        Set(balloon, "animAttachHose", new[] { new SpineAnim { animName = "attachHose" } });
        Set(balloon, "animDetachHose", new[] { new SpineAnim { animName = "detachHose" } });
        Set(balloon, "animHoseRide", new[] { new SpineAnim { animName = "hoseRide" }, new SpineAnim { animName = "hoseRideLoop" } });
        Set(balloon, "animHoseDismount", new[] { new SpineAnim { animName = "hoseDismount" }, new SpineAnim { animName = "animIdleDismounted" } });
        return balloon.gameObject;
    }

    static GameObject BuildPipe()
    {
        var pipe = Add<OilPipe>("Pipe");
        Set(pipe, "spriteBottom", SpriteArt("Bottom", pipe, 0.3f, 0.3f));
        Set(pipe, "spriteMid", SpriteArt("Mid", pipe, 0.3f, 0.4f));
        Set(pipe, "spriteTop", SpriteArt("Top", pipe, 0.3f, 0.3f));
        Set(pipe, "spriteHole", SpriteArt("Hole", pipe, 0.5f, 0.2f));
        Set(pipe, "floorClearance", 0.05f);
        pipe.OnFloorHit = new UnityEvent();
        return pipe.gameObject;
    }

    static GameObject BuildOilParticle()
    {
        var oil = Add<OilParticle>("Oil");
        oil.gameObject.layer = 9;
        var body = oil.gameObject.AddComponent<Rigidbody2D>();
        var circle = oil.gameObject.AddComponent<CircleCollider2D>();
        circle.radius = 0.15f;
        Set(oil, "body", body);
        Set(oil, "circle", circle);
        Set(oil, "sprite", SpriteArt("Sprite", oil, 0.3f, 0.3f));
        Set(oil, "finalScaleRange", new Vector2(1f, 1.5f));
        Set(oil, "scaleUpTimeRange", new Vector2(0.1f, 0.2f));
        Set(oil, "shrinkSpeed", 0.2f);
        Set(oil, "shrinkCurve", AnimationCurve.Constant(0f, 2f, 1f));
        Set(oil, "colorCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
        return oil.gameObject;
    }

    struct CaveSpec
    {
        public float x, y, amount, level;
        public CaveSpec(float x, float y, float amount, float level)
        {
            this.x = x;
            this.y = y;
            this.amount = amount;
            this.level = level;
        }
    }

    /// <summary>A level block: ground whose top is the block's origin, and caves of 4 x 2 below it.</summary>
    static GameObject Block(string name, float width, params CaveSpec[] caves)
    {
        var block = Add<LevelBlock>(name);
        SpriteArt("Ground", block, width, 4f, width / 2f, -2f).gameObject.layer = 8;
        var caveList = new List<OilCaveData>();
        foreach (var spec in caves)
        {
            var cave = Add<OilCaveData>("Cave", block, spec.x, spec.y);
            var display = Add<OilCaveDisplay>("CaveDisplay", cave);
            var renderer = display.gameObject.AddComponent<MeshRenderer>();
            EngineHost.SetArtSize(renderer, new Vector3(4f, 2f, 0f));
            Set(display, "targetRenderer", renderer);
            var shape = new[] { new Vector2(-2f, -1f), new Vector2(2f, -1f), new Vector2(2f, 1f), new Vector2(-2f, 1f) };
            display.gameObject.AddComponent<PolygonCollider2D>().points = shape;
            display.gameObject.AddComponent<PolyMesh>().keyPoints = shape.Select(p => (Vector3)p).ToList();
            Set(cave, "view", display);
            Set(cave, "amount", spec.amount);
            Set(cave, "oilLevel", spec.level);
            cave.catchData = new OilCaveData.CatchSettings();
            cave.CalculateCaveAreaAmount();
            caveList.Add(cave);
        }
        Set(block, "renderers", block.GetComponentsInChildren<Renderer>().Where(r => r.gameObject.layer == 8).ToList());
        Set(block, "oilCaves", caveList);
        return block.gameObject;
    }
}

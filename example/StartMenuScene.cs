// The host's "StartMenu" scene: what the scene file would hold, built in code.
using Brinonor.OilHunt2;
using Brinonor.OilHunt2.Store;
using Brinonor.OilHunt2.Tutorial;
using DarkTonic.MasterAudio;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityToolbag.TextSource;

public static partial class Host
{
    static Camera MainCamera()
    {
        var cam = Add<Camera>("Main Camera", null, 0f, 0f);
        cam.tag = "MainCamera";
        cam.orthographic = true;
        cam.orthographicSize = 5f;
        cam.transform.position = new Vector3(0f, 0f, -10f);
        return cam;
    }

    static PlaylistController Playlist(string name, params string[] songs)
    {
        var playlist = Add<PlaylistController>(name);
        playlist.playlists.Add(new PlaylistController.Playlist { playlistName = name, songs = new System.Collections.Generic.List<string>(songs) });
        playlist.startPlaylistName = name;
        playlist.startPlaylistOnAwake = true;
        return playlist;
    }

    static void BuildStartMenu()
    {
        var cam = MainCamera();
        var menu = Add<StartMenu>("StartMenu");
        Set(menu, "cam", cam);
        Set(menu, "playerPosition", Obj("PlayerPosition", null, -3f, -2f).transform);
        Set(menu, "playerPositionSad", Obj("PlayerPositionSad", null, 1f, -2f).transform);
        Set(menu, "shipPosition", Obj("ShipPosition", null, 3f, -2f).transform);
        var fill = Add<SpriteFill>("OilFill", null, -6f, 2f);
        Set(fill, "sprite", SpriteArt("Sprite", fill, 1f, 3f));
        Set(menu, "oilFill", fill);
        var world = Obj("World").transform;
        foreach (var quest in new[] { "Quest1", "Quest2", "Quest3" }) Obj(quest, world).SetActive(false);

        var ground = SpriteArt("Ground", null, 2f, 1f, 0f, -3f);
        ground.transform.localScale = new Vector3(10.5f, 1f, 1f);
        Set(ground.gameObject.AddComponent<SpriteTiled>(), "sprite", ground);
        var character = Skeleton(null, "Spine/Character", 1f, 2f);
        character.name = "Character";
        character.transform.position = new Vector3(-6f, -2f, 0f);
        Set(character.gameObject.AddComponent<AnimatedCharacter>(), "animations", new System.Collections.Generic.List<AnimatedCharacter.AnimList>
        {
            new AnimatedCharacter.AnimList { anims = new System.Collections.Generic.List<string> { "wave", "idle" } },
            new AnimatedCharacter.AnimList { anims = new System.Collections.Generic.List<string> { "look", "idle" } }
        });

        var sounds = Add<DynamicSoundGroupCreator>("Sounds");
        sounds.groupNames.AddRange(new[] { "Seagull", "UI_Button", "Burner", "OilDeposit", "LevelUp", "Footstep", "FloorHit", "Faucet", "Complete", "Incomplete" });
        Set(menu, "sounds", sounds);
        Set(menu, "playlistMusic", "Music");
        Set(menu, "playlistWaves", "Waves");
        Set(menu, "music", Playlist("Music", "Song1", "Song2", "Song3", "Song4"));
        Set(menu, "waves", Playlist("Waves", "Waves"));
        Set(menu, "fadeTime", 0.5f);
        Set(menu, "sfxOilDeposit", "OilDeposit");
        Set(menu, "panUp", 10f);
        Set(menu, "panTime", 1f);
        Set(menu, "txtRateTitle", "RateTitle");
        Set(menu, "txtRateMessage", "RateMessage");
        Set(menu, "txtConfirmReset", "ConfirmReset");
        Set(menu, "txtConfirmExit", "ConfirmExit");
        Set(menu, "ratingGoogleId", "market://details");

        var canvas = Canvas("UI");
        var title = Label("Title", canvas, "Welcome");
        var warp = title.gameObject.AddComponent<TMPro.Examples.TextMeshWarp>();
        warp.VertexCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 2f), new Keyframe(0.5f, 0.5f), new Keyframe(1f, 0f, -2f, 0f));
        warp.CurveScale = 40f;
        var back = Ui<UIBackButton>("BackExit", canvas, 0f, 0f);
        Set(back, "action", new UnityEngine.Events.UnityEvent());
        EngineHost.Wire(Get<UnityEngine.Events.UnityEvent>(back, "action"), menu, "ButtonExit");
        var ui = canvas.gameObject.AddComponent<UIStartMenu>();
        Set(menu, "uiRoot", ui);

        var quests = Panel<UIQuestDisplay>("QuestPanel", canvas);
        var inProgress = Ui("InProgress", quests);
        Set(quests, "rootInProgress", inProgress.gameObject);
        Set(quests, "labelMissionCount", Label("MissionCount", inProgress));
        Set(quests, "labelNextUnlock", Label("NextUnlock", inProgress));
        Set(quests, "labelAreaName", Label("AreaName", inProgress));
        Set(quests, "labelProgressCounter", Label("Progress", inProgress));
        Set(quests, "imageProgress", Ui<Image>("ProgressBar", inProgress));
        var complete = Ui("Complete", quests);
        Label("Label", complete, "All missions complete");
        complete.gameObject.SetActive(false);
        Set(quests, "rootComplete", complete.gameObject);
        Set(quests, "unlockId", "QuestUnlock");
        Set(quests, "textDisplayTime", 1.5f);
        Set(quests, "alertScale", new Vector3(0.2f, 0.2f, 0.2f));
        Set(quests, "alertTime", 0.3f);
        Set(quests, "fillTime", 0.5f);
        Set(quests, "hideTime", 0.5f);
        Set(quests, "sfxLevelUp", "LevelUp");
        Set(quests, "fxWin", Ui<ParticleSystem>("WinFx", quests));
        Set(ui, "questDisplay", quests);

        var buttonRoot = Ui("Buttons", canvas);
        buttonRoot.anchorMin = buttonRoot.anchorMax = buttonRoot.pivot = new Vector2(0.5f, 0f);
        var group = Ui<CanvasGroup>("ButtonGroup", buttonRoot);
        var play = Button("Play", group);
        var playLabel = Label("PlayLabel", play, "Play");
        Set(playLabel.gameObject.AddComponent<TextSourceField>(), "textId", "Play");
        Set(ui, "buttonRoot", buttonRoot.gameObject);
        Set(ui, "buttonGroup", group);
        Set(ui, "btnPlay", play);
        Set(ui, "labelPlay", playLabel);
        Set(ui, "mainButton", play.transform);
        Set(ui, "hideTime", 0.3f);
        Set(ui, "scaleUp", 1.1f);
        Set(ui, "scaleTime", 0.3f);
        Set(ui, "loops", 2);
        Set(ui, "pause", 2f);
        Set(ui, "ease", Ease.InOutSine);

        var tokens = Ui<UITokenCounter>("TokenCounter", canvas);
        Set(tokens, "labelCount", Label("Count", tokens));
        Set(ui, "tokenCount", tokens);
        Set(menu, "tokenCount", tokens);

        var settings = Panel<UIPanel>("SettingsPanel", canvas, false);
        Set(ui, "panelSettings", settings);
        Set(ui, "btnSettings", Button("Settings", group, settings, "ShowPanel", true));
        var popup = Ui<UIStartPopup>("Popup", settings);
        Button("Menu", popup, popup, "OpenMenuToggle");
        Set(popup, "graphicOpen", Ui("OpenGraphic", popup));
        var subRoot = Ui("SubButtons", popup, 160f, 500f);
        var layout = subRoot.gameObject.AddComponent<VerticalLayoutUpwards>();
        layout.childControlHeight = false;
        layout.childForceExpandHeight = false;
        Set(popup, "buttonRoot", subRoot);
        Set(popup, "layout", layout);
        var subs = new System.Collections.Generic.List<CanvasGroup>();
        foreach (var name in new[] { "Reset", "Rate", "Achievements", "Tutorial", "Exit" })
        {
            var sub = Button(name, subRoot, menu, name == "Reset" ? "ButtonResetData" : "Button" + name);
            subs.Add(sub.gameObject.AddComponent<CanvasGroup>());
            if (name == "Achievements") Set(popup, "btnAchievement", sub.gameObject);
        }
        Set(popup, "subButtons", subs.ToArray());
        Set(popup, "spacingCollapsed", -80f);
        Set(popup, "spacingOpened", 10f);
        Set(popup, "animTime", 0.3f);
        Set(popup, "easingOpen", Ease.OutBack);
        Set(popup, "easingClose", Ease.InBack);
        Set(ui, "buttonPopup", popup);
        Button("CloseSettings", settings, settings, "ShowPanel", false).gameObject.AddComponent<UIBackButton>();

        var store = StorePanel(canvas, quests.gameObject);
        Set(ui, "panelStore", store);
        Set(ui, "btnStore", Button("Store", group, store, "ShowPanel", true));

        var flow = Add<TutorialFlow>("Tutorial");
        var dialogue = Panel<UIDialogue>("Dialogue", canvas, false);
        var next = Ui<UIFakeGraphic>("DialogueNext", dialogue, Screen.width, Screen.height).gameObject.AddComponent<Button>();
        EngineHost.Wire(next.onClick, flow, "ButtonDialogueNext");
        Set(dialogue, "canvas", canvas.GetComponent<Canvas>());
        Set(dialogue, "labelDialogue", Label("Line", dialogue));
        Set(dialogue, "tBubble", Ui("Bubble", dialogue));
        Set(dialogue, "tTail", Ui("Tail", dialogue, 40f, 40f));
        Set(dialogue, "tTailShadow", Ui("TailShadow", dialogue, 40f, 40f));
        Set(dialogue, "shadowOffset", new Vector2(4f, -4f));
        Set(flow, "dialogue", dialogue);

        var progress = Panel<UILevelProgress>("LevelProgress", canvas, false);
        Set(progress, "labelWorld", Label("World", progress));
        Set(progress, "labelLevel", Label("Level", progress));
        Set(progress, "imageProgress", Ui<Image>("Progress", progress));
        Set(ui, "levelProgress", progress);
    }

    /// <summary>The store panel (also in the game scene's continue offer).</summary>
    static UIStoreInterface StorePanel(Component parent, params GameObject[] hide)
    {
        var store = Panel<UIStoreInterface>("StorePanel", parent, false);
        foreach (var pack in new[] { "PackSmall", "PackMedium", "PackLarge" })
        {
            var item = Ui<UIStoreItem>(pack, store);
            Set(item, "productId", pack);
            Set(item, "labelName", Label("Name", item, pack));
            Set(item, "labelPrice", Label("Price", item));
            Set(item, "labelContentCount", Label("Count", item));
            Set(item, "buttonPurchase", Button("Buy" + pack, item, item, "HandlePurchase"));
            Set(store, "item" + pack.Substring(4), item);
        }
        var noAds = Ui<UIStoreNoAdsItem>("NoAds", store);
        Set(noAds, "productId", "NoAds");
        Set(noAds, "labelPrice", Label("Price", noAds));
        Set(noAds, "buttonPurchase", Button("BuyNoAds", noAds, noAds, "HandlePurchase"));
        Set(store, "hideObjects", hide);
        Button("CloseStore", store, store, "ShowPanel", false).gameObject.AddComponent<UIBackButton>();
        return store;
    }
}

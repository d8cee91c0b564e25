/*
 * Plays the start menu through Host taps, touches, key presses and scene loads, then checks the
 * resulting screen text, animations, audio and saved values. The menu reads PlayerData and app
 * parameters such as IsAnimating, QuestUpdate and DidPlayerLose when it loads, so tests set these
 * before loading StartMenu to replay the return from a won or lost game. StartWith writes progress
 * through the save adapter and restarts, so the menu boots from that save rather than from
 * in-memory values. EngineHost.Run waits give animations time to finish before the checks.
 */
using System.Linq;
using Brinonor.OilHunt2;
using Brinonor.OilHunt2.Save;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The boot, the start menu and its buttons, driven as a player would.</summary>
public class StartMenuTests : HostTest
{
    static StartMenu Menu { get { return StartMenu.Instance; } }

    /// <summary>
    /// Reads the name of the animation on track 0 of the player's Spine sprite, which is how the
    /// tests check the player's pose.
    /// </summary>
    static string PlayerAnim { get { return Menu.Player.SpineSprite.AnimationState.GetCurrent(0).Animation.Name; } }

    /// <summary>Restarts the program with this much progress saved.</summary>
    void StartWith(int levels, int tokens = 0)
    {
        // The current save is read first, so every field other than levels and tokens keeps its
        // value through the rewrite.
        var values = new EasySaveAdapter().Values;
        values.levels = levels;
        values.continueTokens = tokens;
        new EasySaveAdapter().Values = values;
        Start();
    }

    [Fact]
    public void ProgressTokensAndSettingsSurviveQuittingAndStartingAgain()
    {
        Assert.True(App.Social.IsAuthenticated);
        App.PlayerData.levelsWon.Value = 2;
        App.PlayerData.continueTokenCount.Value = 4;
        App.PlayerData.buttonSide.Value = "Right";
        App.PlayerData.notifications.Value = false;
        // DataSave writes the in-memory values. Without it, the restart would load the previous
        // save.
        App.DataSave();

        Start();

        var values = App.PlayerData.Values;
        Assert.Equal((2, 4, "Right", false), (values.levels, values.continueTokens, values.buttonSide, values.notifications));
        // 1/2 is Q2's progress at 2 levels, shown on the rebooted menu.
        Assert.Contains("1/2", Screen);
    }

    [Fact]
    public void TheMenuShowsTheNextQuestWonQuestsMusicAndThePlayersPose()
    {
        // A fresh save shows the sad pose and Song1. One won level switches to Song2, a happy pose
        // and the balloon ship's connected idle.
        Assert.Equal("beachSad", PlayerAnim);
        Assert.Equal("Song1", AudioHost.CurrentSong(Host.Get<PlaylistController>(Menu, "music")));

        StartWith(1);

        // At 1 level the next quest is Q2, with 0 of its 2 levels won, and only Quest1's marker
        // exists.
        Assert.Contains("Win 2 levels in the desert to unlock the tower (0/2)", Screen);
        Assert.NotNull(GameObject.Find("Quest1"));
        Assert.Null(GameObject.Find("Quest2"));
        Assert.Equal("Song2", AudioHost.CurrentSong(Host.Get<PlaylistController>(Menu, "music")));
        Assert.StartsWith("beachHappy", PlayerAnim);
        Assert.Equal("animIdleConnected", Host.Get<Balloon>(Menu, "ship").GetComponentInChildren<Spine.Unity.SkeletonAnimation>().AnimationState.GetCurrent(0).Animation.Name);

        // At LevelCount every quest is won, so the menu shows the completion text instead of a
        // next quest.
        App.PlayerData.levelsWon.Value = OverworldSettings.Instance.LevelCount;
        SceneManager.LoadScene("StartMenu");
        EngineHost.Run(1f);
        Assert.Contains("All missions complete", Screen);
    }

    [Fact]
    public void AfterAWonGameTheOilIsDepositedThePlayerWalksBackAndTheRatingIsAsked()
    {
        App.PlayerData.levelsWon.Value = 1;
        // IsAnimating together with QuestUpdate replays the return after a won game. Play stays
        // hidden while the deposit and walk-back run.
        App.SetParameter("IsAnimating", true);
        App.SetParameter("QuestUpdate", true);
        SceneManager.LoadScene("StartMenu");
        EngineHost.Run(0.5f);
        Assert.DoesNotContain("[Play", Screen);

        EngineHost.Run(6f);

        // After six seconds the oil fill is full, the player stands at playerPosition, Play is
        // back, and the rating prompt has been shown once.
        Assert.Equal(1f, Host.Get<SpriteFill>(Menu, "oilFill").FillAmount);
        Assert.Equal(Host.Get<Transform>(Menu, "playerPosition").position, Menu.Player.transform.position);
        Assert.Contains("[Play]", Screen);
        Assert.Single(RateHost.Prompts);
    }

    [Fact]
    public void AfterALostGameThePlayerStaysHangingFromTheBalloon()
    {
        // With DidPlayerLose, the player is expected to stay a child of the balloon in the hanging
        // pose, and no rating prompt follows.
        App.SetParameter("IsAnimating", true);
        App.SetParameter("DidPlayerLose", true);
        SceneManager.LoadScene("StartMenu");
        EngineHost.Run(4f);

        Assert.Equal("balloonHang", PlayerAnim);
        Assert.NotNull(Menu.Player.GetComponentInParent<Balloon>());
        Assert.Contains("[Play]", Screen);
        Assert.Empty(RateHost.Prompts);
    }

    [Fact]
    public void PlayFliesOffAndLoadsTheGameBehindTheLevelProgress()
    {
        Tap("Play");
        // Play sets IsAnimating at once, so during the flight Store is hidden and taps on it fail.
        Assert.True(App.GetParameter("IsAnimating", false));
        EngineHost.Run(0.5f);
        Assert.DoesNotContain("[Store", Screen);
        Assert.False(Host.Tap("Store"));
        EngineHost.Run(1f);
        // Halfway through, UsePlayerLevel is set and the desert progress reads 1/3 while StartMenu
        // is still active. The Game scene follows two seconds later.
        Assert.True(App.GetParameter("UsePlayerLevel", false));
        Assert.Contains("the desert\n  1/3", Screen);
        Assert.Equal("StartMenu", SceneManager.GetActiveScene().name);

        EngineHost.Run(2f);

        Assert.Equal("Game", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void OnTheLastWorldPlayFadesInsteadOfShowingTheProgress()
    {
        // One level below LevelCount puts the next level in the last world, where no progress text
        // appears before the scene change.
        StartWith(OverworldSettings.Instance.LevelCount - 1);
        Tap("Play");
        EngineHost.Run(1.5f);
        Assert.DoesNotContain("the glacier", Screen);
        EngineHost.Run(2f);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TheSettingsPopupOpensAndAnyTouchClosesIt()
    {
        Tap("Settings");
        var layout = Object.FindObjectOfType<VerticalLayoutUpwards>();
        // Reset cannot be tapped until the Menu entry has opened the popup's list.
        Assert.False(Host.Tap("Reset"));
        Tap("Menu");
        EngineHost.Run(0.5f);
        // The list's spacing is 10 while open and -80 after closing. Any touch closes the list and
        // plays the UI_Button sound.
        Assert.Equal(10f, layout.spacing);
        Assert.Contains("[Tutorial]", Screen);

        Host.Touch(0.1f, new Vector2(0.5f, 0.5f));
        EngineHost.Run(0.5f);

        Assert.Equal(-80f, layout.spacing);
        Assert.Contains("[Menu]", Screen);
        Assert.DoesNotContain("[Tutorial", Screen);
        Assert.Contains("UI_Button", AudioHost.Played);
    }

    [Fact]
    public void ResetDataAsksFirstAndKeepsTokensAndSettings()
    {
        // The save holds 3 levels and 5 tokens. No keeps the levels. Yes clears them to 0 both in
        // memory and in the save, tokens stay at 5, and the menu asks for the first level again.
        StartWith(3, 5);
        Tap("Settings");
        Tap("Menu");
        EngineHost.Run(0.5f);
        Tap("Reset");
        Assert.Contains("Reset your progress?", Screen);
        Tap("No");
        Assert.Equal(3, App.PlayerData.levelsWon.Value);

        EngineHost.Run(0.5f);
        Tap("Menu");
        EngineHost.Run(0.5f);
        Tap("Reset");
        Tap("Yes");
        EngineHost.Run(1f);

        Assert.Equal((0, 5), (App.PlayerData.levelsWon.Value, App.PlayerData.continueTokenCount.Value));
        Assert.Equal(0, new EasySaveAdapter().Values.levels);
        Assert.Contains("Win 1 level", Screen);
    }

    [Fact]
    public void RateExitAndEscape()
    {
        Tap("Settings");
        Tap("Store");
        Tap("CloseSettings");
        // Escape closes the store opened over settings. After a reload it closes settings, then
        // toggles the exit prompt on the bare menu, and none of these presses quits.
        Host.Key(KeyCode.Escape);
        Assert.DoesNotContain("[CloseStore]", Screen);

        SceneManager.LoadScene("StartMenu");
        EngineHost.Run(1f);
        Tap("Settings");
        Tap("Menu");
        EngineHost.Run(0.5f);
        Tap("Rate");
        EngineHost.Run(0.1f);
        // Rate shows one prompt, with the title and the message joined by a bar.
        Assert.Equal(new[] { "Enjoying the game?|Please rate us in the store." }, RateHost.Prompts);

        Host.Key(KeyCode.Escape);
        Assert.DoesNotContain("[CloseSettings]", Screen);
        Host.Key(KeyCode.Escape);
        Assert.Contains("Leave the game?", Screen);
        Host.Key(KeyCode.Escape);
        Assert.DoesNotContain("Leave the game?", Screen);
        Host.Key(KeyCode.Escape);
        Assert.Contains("Leave the game?", Screen);
        Host.Key(KeyCode.Escape);
        Assert.False(EngineHost.QuitRequested);

        // With an unknown text key ButtonExit shows no Yes button. With ConfirmExit the prompt
        // appears and Yes requests the quit.
        Host.Set(Menu, "txtConfirmExit", "NoSuchText");
        Menu.ButtonExit();
        Assert.DoesNotContain("[Yes]", Screen);
        Host.Set(Menu, "txtConfirmExit", "ConfirmExit");
        Menu.ButtonExit();
        Tap("Yes");
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void TheStoreListsThePacksWithTheTokenCounter()
    {
        App.PlayerData.continueTokenCount.Value = 2;
        Tap("Store");
        EngineHost.Run(0.1f);
        var products = App.Store.Products.Select(p => p.definition.id);
        // Products come in store order: three packs, then NoAds. The screen lists each pack's id,
        // price, a number and its buy button.
        Assert.Equal(new[] { "PackSmall", "PackMedium", "PackLarge", "NoAds" }, products);
        Assert.Contains("PackMedium\n  $2.99\n  10\n  [BuyPackMedium]", Screen);
        Assert.Contains("$1.99\n  [BuyNoAds]", Screen);
        // The counter shows the 2 tokens set before opening, and the quest text is hidden while
        // the store is open.
        Assert.Contains("\n  2\n", Screen);
        Assert.DoesNotContain("Win 1 level", Screen);
    }
}

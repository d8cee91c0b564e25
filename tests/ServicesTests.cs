/*
 * Exercises achievements, reminder notifications and the cheat panels through the SocialHost,
 * NotificationsHost and RateHost test hosts, and checks what the game reports to them. Achievement
 * reporting is set off by returning to the start menu with a given levelsWon. Reminders are set
 * off by saving progress and restarting the program. Cheat panels open when touches land at two
 * opposite corners through Host.Touch. Each test starts from a fresh save, so the first menu has
 * already logged in, unless authentication is made to fail before the boot.
 */
using System.IO;
using Brinonor.OilHunt2;
using Brinonor.OilHunt2.Save;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using UTNotifications;
using Xunit;

/// <summary>Achievements, reminder notifications and the cheat panel.</summary>
public class ServicesTests : HostTest
{
    static void BackToMenuWith(int levels)
    {
        // The new progress is set before StartMenu loads, so the menu load sees it. The one-second
        // run lets the load and its reporting finish.
        App.PlayerData.levelsWon.Value = levels;
        SceneManager.LoadScene("StartMenu");
        EngineHost.Run(1f);
    }

    [Fact]
    public void TheFirstMenuLogsInAndAWonQuestReportsItsAchievement()
    {
        Assert.True(App.Social.IsAuthenticated);
        BackToMenuWith(1);
        EngineHost.Run(0.5f);
        Assert.True(SocialHost.IsCompleted("achievement_Q1"));
        Assert.False(SocialHost.IsCompleted("achievement_Q2"));
    }

    [Fact]
    public void AFailingReportIsRetriedUpToTheLimit()
    {
        SocialHost.ReportsFail = true;
        BackToMenuWith(1);
        EngineHost.Run(2f);
        // With every report failing, the menu is expected to log exactly 11 tries within two
        // seconds and then stop, leaving Q1 incomplete.
        Assert.Equal(11, EngineHost.Logs.FindAll(l => l.Contains("Report achievement. Try")).Count);
        Assert.False(SocialHost.IsCompleted("achievement_Q1"));
    }

    [Fact]
    public void TheAchievementsButtonLogsInFirstAndReportsWonQuests()
    {
        // Authentication fails only during this boot, so the menu starts logged out and the button
        // itself has to log in before it shows achievements.
        Start(() => SocialHost.AuthenticationFails = true);
        Assert.False(App.Social.IsAuthenticated);
        App.PlayerData.levelsWon.Value = 3;
        SocialHost.AuthenticationFails = false;
        // Each press is expected to report one more won quest: Q1 after the first press, Q2 after
        // the second. Q3 is never reported, because it needs 5 levels.
        StartMenu.Instance.ButtonAchievements();
        EngineHost.Run(0.5f);
        Assert.Equal(1, SocialHost.AchievementsUIShown);
        Assert.True(SocialHost.IsCompleted("achievement_Q1"));

        StartMenu.Instance.ButtonAchievements();
        EngineHost.Run(0.5f);
        Assert.Equal(2, SocialHost.AchievementsUIShown);
        Assert.True(SocialHost.IsCompleted("achievement_Q2"));
        Assert.False(SocialHost.IsCompleted("achievement_Q3"));
    }

    [Fact]
    public void AReminderIsScheduledFromTheNextQuestAndTurningNotificationsOffCancelsIt()
    {
        App.PlayerData.levelsWon.Value = 1;
        App.DataSave();
        Start();
        // At 1 level no reminder is scheduled. At 2 levels one is scheduled after the restart.
        Assert.Empty(NotificationsHost.Scheduled);

        App.PlayerData.levelsWon.Value = 2;
        App.DataSave();
        Start();
        var reminder = Assert.Single(NotificationsHost.Scheduled);
        // The reminder repeats every 86400 seconds. Its text is one of two templates filled from
        // Q2: one level left, or 1 of its 2 levels won.
        Assert.Equal(("Oil is waiting", 86400), (reminder.Title, reminder.IntervalSeconds));
        Assert.Contains(reminder.Text, new[] { "1 more levels in the desert to unlock the tower", "Mission 2: 1/2 levels won" });

        App.PlayerData.notifications.Value = false;
        // Turning notifications off cancels the scheduled reminder at once, without a restart.
        Assert.Empty(NotificationsHost.Scheduled);
    }

    [Fact]
    public void WithNoQuestLeftNoReminderIsScheduled()
    {
        App.PlayerData.levelsWon.Value = 5;
        App.DataSave();
        Start();
        // Turning notifications off and on again would reschedule a reminder if a quest were left.
        // With all five levels won, none may appear.
        App.PlayerData.notifications.Value = false;
        App.PlayerData.notifications.Value = true;
        Assert.Empty(NotificationsHost.Scheduled);
    }

    [Fact]
    public void TheCheatGestureOpensTheLevelCheatsOfTheMenu()
    {
        // A second touch at the screen centre must not open the cheats. Only the bottom-left and
        // top-right corners together open them.
        Host.Touch(0.1f, new Vector2(0.01f, 0.01f), new Vector2(0.5f, 0.5f));
        Assert.DoesNotContain("[SetLevel]", Screen);
        Host.Touch(0.1f, new Vector2(0.01f, 0.01f), new Vector2(0.99f, 0.98f));
        Assert.Contains("{LevelInput: 0}", Screen);

        // The command returns null for a non-numeric entry and the input stays at 0, so SetLevel
        // and LevelUp change nothing.
        Assert.Null(Host.Command("type LevelInput many"));
        Tap("SetLevel");
        Tap("LevelUp");
        Assert.Equal(0, App.PlayerData.levelsWon.Value);

        Host.Command("type LevelInput 2");
        Tap("LevelUp");
        // LevelUp with input 2 leaves 3 levels in the save file at once, and the Quest2 marker
        // appears.
        Assert.Equal(3, new EasySaveAdapter().Values.levels);
        Assert.NotNull(GameObject.Find("Quest2"));
        Host.Command("type LevelInput 99");
        Tap("SetLevel");
        // An input of 99 is clamped to 5, the level count, when SetLevel is tapped.
        Assert.Contains("{LevelInput: 5}", Screen);

        // A value is written first, so ClearSave is checked to delete a persistent file that holds
        // data.
        new EasySaveAdapter().SetValue("HasPurchased", true, true);
        Tap("ClearSave");
        Assert.False(File.Exists(Path.Combine(DataPath, EasySaveAdapter.persistentFile)));
        Tap("CloseCheats");
        Assert.DoesNotContain("[SetLevel]", Screen);
    }

    [Fact]
    public void TheGameCheatsSetTheOilAndEndTheGame()
    {
        PlayLevel();
        // In a game, the cheats open with the other pair of corners: bottom-right and top-left.
        Host.Touch(0.1f, new Vector2(0.99f, 0.01f), new Vector2(0.01f, 0.99f));
        Assert.Contains("OilSlider: 0.00", Screen);

        Host.Command("type OilSlider 0.5");
        // Slider 0.5 is expected to give 13.5 collected oil and to move the OilField input to 0.5.
        // Setting OilField to 0.25 sets EnergyRatio and moves the slider back, so the two inputs
        // mirror each other.
        Assert.Equal(13.5f, Game.PlayerOilCollected.Value, 3);
        Assert.Contains("{OilField: 0.5}", Screen);
        Host.Command("type OilField 0.25");
        Assert.Equal(0.25f, Game.EnergyRatio.Value, 3);
        Assert.Contains("OilSlider: 0.25", Screen);

        Tap("DebugLose");
        EngineHost.Run(1.5f);
        Assert.Contains("Game over", Screen);
        EngineHost.Run(8f);
        Assert.True(App.PlayerData.oilFloodCount.Value == 1);

        PlayLevel();
        Host.Touch(0.1f, new Vector2(0.99f, 0.01f), new Vector2(0.01f, 0.99f));
        Tap("DebugWin");
        // Ten seconds cover the win and the return: afterwards one level is won and StartMenu is
        // active.
        EngineHost.Run(10f);
        Assert.Equal(1, App.PlayerData.levelsWon.Value);
        Assert.Equal("StartMenu", SceneManager.GetActiveScene().name);
    }
}

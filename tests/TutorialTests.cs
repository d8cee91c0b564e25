/*
 * Runs the tutorial from the settings popup through its dialogue, the tutorial level and the
 * return to the menu, and checks that skipTutorial turns the button off. OpenTutorialButton opens
 * the popup's list before tapping Tutorial, since the button can only be reached from that list.
 */
using Brinonor.OilHunt2;
using Brinonor.OilHunt2.Tutorial;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The tutorial, from the settings popup's Tutorial button to its end.</summary>
public class TutorialTests : HostTest
{
    static void OpenTutorialButton()
    {
        Tap("Settings");
        Tap("Menu");
        EngineHost.Run(0.5f);
        Tap("Tutorial");
        EngineHost.Run(0.5f);
    }

    [Fact]
    public void TheTutorialRunsFromTheMenuDialogueThroughTheTutorialLevel()
    {
        OpenTutorialButton();
        Assert.Contains("Hi! Let's find some oil.", Screen);
        Assert.DoesNotContain("[Play]", Screen);
        // A second StartTutorial is expected to return false while the tutorial runs, and Play
        // stays hidden until the dialogue ends.
        Assert.False(App.StartTutorial());
        Tap("DialogueNext");
        Assert.Contains("Press Play to start.", Screen);
        Tap("DialogueNext");
        EngineHost.Run(1.5f);
        Assert.Contains("[Play]", Screen);

        PlayLevel();
        Assert.Equal("Tutorial", Game.Level.Data.LevelId);
        Assert.Contains("Touch the right of the screen to run forward", Screen);
        EngineHost.Run(3.5f);
        Assert.Contains("Touch the screen to move", Screen);
        // Each hint waits for its move: a touch on the right, then one on the left, advances the
        // tutorial to finding a cave.
        Host.Touch(0.5f, new Vector2(0.9f, 0.5f));
        EngineHost.Run(1.5f);
        Assert.Contains("Touch the left of the screen to run back", Screen);
        Host.Touch(0.5f, new Vector2(0.1f, 0.5f));
        EngineHost.Run(1.5f);
        Assert.Contains("Find an oil cave", Screen);

        RunTo(Game.Caves[0]);
        EngineHost.Run(1.5f);
        Tap("Left/PipeButton(Clone)");
        // Frames are stepped, at most 300, until the catch hint appears. Time then runs at the
        // tutorial's pause scale.
        for (int i = 0; i < 300 && !Screen.Contains("Catch the oil!"); i++) EngineHost.Frame();
        Assert.Contains("Catch the oil!", Screen);
        Assert.Equal(TutorialSettings.Instance.pauseTimeScale, Time.timeScale);
        EngineHost.Run(2f);
        Host.Touch(0.3f, new Vector2(0.6f, 0.5f));
        // Sixteen seconds cover the rest of the level and the return. The tutorial level counts no
        // win, so levelsWon stays 0.
        EngineHost.Run(16f);

        Assert.False(App.InTutorial);
        Assert.Equal("StartMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(0, App.PlayerData.levelsWon.Value);
        Assert.Contains("[Play]", Screen);
    }

    [Fact]
    public void SkipTutorialMakesTheButtonDoNothing()
    {
        // With skipTutorial set before the tap, the tutorial stays off and the menu is unchanged.
        TutorialSettings.Instance.skipTutorial = true;
        OpenTutorialButton();
        Assert.False(App.InTutorial);
        Assert.DoesNotContain("Hi! Let's find some oil.", Screen);
        Assert.Contains("[Play]", Screen);
    }
}

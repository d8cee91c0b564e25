/*
 * Tests of a game level entered from the start menu through HostTest. PlayLevel opens a level,
 * RunTo walks the player to a cave and Drill presses a pipe button, and the checks read Game
 * state, the rendered Screen text, saved values and the scene's objects. The last test builds
 * levels for editing with LevelController.CreateLevelController next to the running game and
 * compares its panners with those of the played level.
 */
using System.Linq;
using Brinonor.OilHunt2;
using Brinonor.OilHunt2.Save;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>A level of the game scene, played from the start menu.</summary>
public class GameTests : HostTest
{
    [Fact]
    public void ALevelPlayedToAWinAdvancesTheMenusProgress()
    {
        PlayLevel();
        Assert.Equal("Level1", Game.Level.Data.LevelId);
        // The oil goal of the first level, compared to three decimals.
        Assert.Equal(27f, Game.LevelOilGoal, 3);
        Assert.Contains("0%", Screen);
        // No pipe button is shown until the player stands at a cave.
        Assert.DoesNotContain("PipeButton", Screen);

        RunTo(Game.Caves[0]);
        // At a cave the Drill label sits between a left and a right pipe button.
        Assert.Contains("[Left/PipeButton(Clone)]\n  Drill\n  [Right/PipeButton(Clone)]", Screen);
        Drill();

        Assert.True(Game.PlayerOilCollected.Value >= Game.LevelOilGoal);
        // 8 s is enough to win and return to StartMenu, and the save then holds one level. 6 s
        // more lets the menu show the unlock progress.
        EngineHost.Run(8f);
        Assert.Equal("StartMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(1, new EasySaveAdapter().Values.levels);
        EngineHost.Run(6f);
        Assert.Contains("Win 2 levels in the desert to unlock the tower (0/2)", Screen);
    }

    [Fact]
    public void MovingSpendsEnergyAndTheCatchAddsOilAndEnergy()
    {
        PlayLevel();
        // The third panner's first block drifts 0.5 units left during one second with no input.
        var clouds = Game.Level.Panners[2].FirstBlock.transform;
        float cloudX = clouds.position.x;
        EngineHost.Run(1f);
        Assert.Equal(cloudX - 0.5f, clouds.position.x, 2);

        float energy = Game.PlayerEnergy.Value;
        // A 0.02 s touch on the right costs exactly 1 energy, yet the move speed afterwards is 0.
        Host.Touch(0.02f, new Vector2(0.9f, 0.5f));
        Assert.Equal(0f, Game.Player.MoveSpeed);
        Assert.Equal(energy - 1f, Game.PlayerEnergy.Value, 3);

        // A one-second touch at 0.52 of the width, just right of centre, leaves the player at x 0.
        Host.Touch(1f, new Vector2(0.52f, 0.5f));
        Assert.Equal(0f, Game.Player.transform.position.x);

        // The frame step is shortened for this touch only. The finally block restores 0.02 s so
        // later steps use the usual frame length.
        EngineHost.FrameStep = 0.005f;
        try { Host.Touch(0.5f, new Vector2(0.9f, 0.5f)); }
        finally { EngineHost.FrameStep = 0.02f; }
        Assert.True(Game.Player.transform.position.x > 0f);

        Host.Touch(1f, new Vector2(0.9f, 0.5f));
        Assert.True(Game.Player.transform.position.x > 2f);
        Assert.True(Game.PlayerEnergy.Value < energy - 4f);
        // The camera's x follows the player's to three decimals.
        Assert.Equal(Game.Player.transform.position.x, Camera.main.transform.position.x, 3);

        EngineHost.Run(1f);
        // At the exhaustion threshold, a touch held at pixel (100, 500) for one second gives a
        // move speed of minus exhaustionSpeed. SetTouches with no arguments then releases it.
        Game.PlayerEnergy.Value = GameSettings.Instance.movement.exhaustionThreshold;
        EngineHost.SetTouches(new Vector2(100f, 500f));
        EngineHost.Run(1f);
        Assert.Equal(-GameSettings.Instance.movement.exhaustionSpeed, Game.Player.MoveSpeed, 3);
        EngineHost.SetTouches();
        // Energy is refilled to 40 so that the walk to the cave does not run it out.
        Game.PlayerEnergy.Value = 40f;

        RunTo(Game.Caves[0]);
        float before = Game.PlayerEnergy.Value;
        Drill();
        float oil = Game.PlayerOilCollected.Value;
        Assert.True(oil > 20f);
        // The oil drilled is added to energy, compared to one decimal.
        Assert.Equal(before + oil, Game.PlayerEnergy.Value, 1);
    }

    [Fact]
    public void ADrillAboveTheOilMisses()
    {
        PlayLevel();
        var cave = Game.Caves[1];
        RunTo(cave);
        // Drilling cave 1 misses. The hole sprite shows, no oil is collected, and the cave is
        // marked used with amount 5 left. The lose animation plays, and digging is still allowed.
        Drill();

        Assert.True(Object.FindObjectOfType<OilPipe>().HoleSprite.gameObject.activeSelf);
        Assert.Equal(0f, Game.PlayerOilCollected.Value);
        Assert.True(cave.IsUsed);
        Assert.Equal(5f, cave.Amount);
        Assert.Contains("lose", Game.Player.SpineSprite.AnimationState.GetCurrent(0).Animation.Name);
        Assert.True(Game.DigAllowed);
    }

    [Fact]
    public void TheFirstDrillPressSavesTheButtonSide()
    {
        PlayLevel();
        RunTo(Game.Caves[1]);
        // The first press uses the right-hand button, and "Right" is saved. In the next level only
        // the right button is drawn.
        Drill("Right/PipeButton(Clone)");
        Assert.Equal("Right", new EasySaveAdapter().Values.buttonSide);

        // Ends the game with true and waits 6 s in the menu before starting the next level.
        Game.DebugEndGame(true);
        EngineHost.Run(6f);
        PlayLevel();
        RunTo(Game.Caves[1]);

        Assert.Contains("[Right/PipeButton(Clone)]", Screen);
        Assert.DoesNotContain("Left/PipeButton", Screen);
    }

    [Fact]
    public void PauseStopsTimeUntilResumed()
    {
        PlayLevel();
        Tap("Pause");
        Assert.Contains("Paused", Screen);
        Assert.Equal(0f, Time.timeScale);
        Host.Touch(1f, new Vector2(0.9f, 0.5f));
        Assert.Equal(0f, Game.Player.transform.position.x);

        Tap("Resume");
        Assert.DoesNotContain("Paused", Screen);
        Assert.Equal(1f, Time.timeScale);

        Tap("Pause");
        // Escape while paused resumes the game.
        Host.Key(KeyCode.Escape);
        Assert.False(Game.GamePaused.Value);
    }

    [Fact]
    public void CreateLevelControllerBuildsALevelForEditing()
    {
        PlayLevel();
        var data = Resources.Load<LevelData>("Levels/Level3");

        // Built for Level3 while Level1 is being played, so the controller here is separate from
        // Game.Level.
        var controller = LevelController.CreateLevelController(data, Camera.main, true);

        Assert.Equal("Level3 Panners", controller.name);
        Assert.Equal(new[] { "Panner 0", "Panner Hills", "Panner Clouds" }, controller.Panners.Select(p => p.name));
        var main = controller.Panners[0].BlockQueue.ToArray();
        Assert.Equal(new[] { "Plain", "TwoCaves", "Plain" }, main.Select(b => b.name));
        Assert.All(main, b => Assert.True(b.gameObject.activeSelf));
        // The first block's right edge meets the second block's left edge. The static
        // LevelPanner.Limits spans from the first main block to the last.
        Assert.Equal(main[0].GetBounds().max.x, main[1].GetBounds().min.x, 3);
        Assert.Equal(new Vector2(main[0].GetBounds().min.x, main[2].GetBounds().max.x), LevelPanner.Limits);
        // The hills panner of this build holds one block, while the one in the played level holds
        // 8.
        Assert.Single(controller.Panners[1].BlockQueue);
        Assert.Equal(8, Game.Level.Panners[1].BlockQueue.Count);

        // LevelData with only main blocks gives a single panner. Limits is static and now follows
        // this newest build.
        var noLayers = ScriptableObject.CreateInstance<LevelData>();
        noLayers.MainBlocks = data.MainBlocks;
        controller = LevelController.CreateLevelController(noLayers, Camera.main, true);
        main = controller.Panners.Single().BlockQueue.ToArray();
        Assert.Equal(3, main.Length);
        Assert.Equal(new Vector2(main[0].GetBounds().min.x, main[2].GetBounds().max.x), LevelPanner.Limits);
    }
}

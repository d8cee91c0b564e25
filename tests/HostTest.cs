using System;
using System.IO;
using Brinonor.OilHunt2;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh engine per test, the game started from its start menu with its own save folder.
/// </summary>
public abstract class HostTest : IDisposable
{
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    protected HostTest(bool dummyAds = false)
    {
        Host.UseDummyAds = dummyAds;
        Start();
    }

    /// <summary>Starts the program (again), keeping the save folder; setup runs before the boot.</summary>
    protected void Start(Action setup = null)
    {
        Host.Start(DataPath);
        if (setup != null) setup();
        EngineHost.Run(2f);
    }

    protected static AppManager App { get { return AppManager.Instance; } }
    protected static string Screen { get { return Host.ScreenText(); } }

    protected static void Tap(string name)
    {
        Assert.True(Host.Tap(name), name + " could not be tapped:\n" + Screen);
    }

    protected static GameManagerV2 Game { get { return (GameManagerV2)GameManagerBase.Instance; } }

    /// <summary>Plays from the start menu into the game scene.</summary>
    protected static void PlayLevel()
    {
        Tap("Play");
        EngineHost.Run(5f);
        Assert.Equal("Game", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    /// <summary>Runs the player until the pipe is over the cave, in short touches.</summary>
    protected static void RunTo(OilCaveData cave)
    {
        for (int i = 0; i < 30 && Game.OverCave != cave; i++)
        {
            float dx = cave.transform.position.x - Game.Player.PipeSpawn.position.x;
            Host.Touch(Mathf.Clamp(Mathf.Abs(dx) / 8f, 0.1f, 1f), new Vector2(dx > 0f ? 0.9f : 0.1f, 0.5f));
            EngineHost.Run(0.8f);
        }
        Assert.Same(cave, Game.OverCave);
    }

    /// <summary>Presses a drill button and waits for the pipe and its oil.</summary>
    protected static void Drill(string button = "Left/PipeButton(Clone)")
    {
        Tap(button);
        for (int i = 0; i < 200 && Game != null && Game.IsDrilling; i++) EngineHost.Run(0.1f);
    }

    public virtual void Dispose()
    {
        Assert.Empty(EngineHost.Errors);
        EngineHost.Reset();
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }
}

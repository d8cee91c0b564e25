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

    /// <summary>Starts the program (again), keeping the save folder.</summary>
    protected void Start()
    {
        Host.Start(DataPath);
        EngineHost.Run(2f);
    }

    protected static AppManager App { get { return AppManager.Instance; } }
    protected static string Screen { get { return Host.ScreenText(); } }

    protected static void Tap(string name)
    {
        Assert.True(Host.Tap(name), name + " could not be tapped:\n" + Screen);
    }

    public virtual void Dispose()
    {
        Assert.Empty(EngineHost.Errors);
        EngineHost.Reset();
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }
}

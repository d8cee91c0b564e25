// Starts the game as a player meets it: the start menu, then one typed line at a time (see Host.Command),
// printing the screen after each.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        var data = Path.Combine(Path.GetTempPath(), "game-save");
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            if (args[i] == "--log") EngineHost.LogToConsole = true;
            if (args[i] == "--dummy-ads") Host.UseDummyAds = true;
        }
        Host.Start(data);
        EngineHost.Run(2f);
        Console.Write(Host.ScreenText());
        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            var note = Host.Command(line);
            if (note != null) Console.WriteLine(note);
            if (!EngineHost.QuitRequested) Console.Write(Host.ScreenText());
        }
    }
}

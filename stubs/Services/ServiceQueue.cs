// Plain stand-in helper shared by the service stand-ins under Services/ (no library of its own):
// a device service answers asynchronously, so answers are queued here and run on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

internal static class ServiceQueue
{
    static readonly List<(int frame, Action action)> queue = new List<(int, Action)>();

    static ServiceQueue()
    {
        EngineHost.UpdateHook += Run;
        EngineHost.ResetHook += () => queue.Clear();
    }

    // Runs the action in the UpdateHook of the first frame after the current one.
    public static void Later(Action action)
    {
        queue.Add((Time.frameCount, action));
    }

    static void Run()
    {
        int now = Time.frameCount;
        var due = queue.FindAll(e => e.frame < now);
        queue.RemoveAll(e => e.frame < now);
        foreach (var e in due)
        {
            try
            {
                e.action();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}

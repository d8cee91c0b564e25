// Plain stand-in for Unity's runtime services: Time (fixed frame steps scaled by timeScale), Input
// (touches and keys fed by the host), Application, Screen (a fixed landscape phone screen), Debug,
// yield instructions, SystemInfo and AudioListener.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        static float frameDelta, frameTime, fixedTimeValue, unscaled;
        static bool inFixed;
        static int frames;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float deltaTime { get { return inFixed ? fixedDeltaTime : frameDelta; } }
        public static float unscaledDeltaTime { get { return EngineHost.FrameStep; } }
        public static float time { get { return inFixed ? fixedTimeValue : frameTime; } }
        /// <summary>
        /// This is the sum of the host's unscaled frame steps, so it advances only as frames run,
        /// not with the wall clock as in Unity.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaled; } }
        public static int frameCount { get { return frames; } }

        internal static void BeginFrame(float step)
        {
            frames++;
            frameDelta = step * timeScale;
            frameTime += frameDelta;
            unscaled += step;
        }

        internal static void BeginFixed() { inFixed = true; fixedTimeValue += fixedDeltaTime; }
        internal static void EndFixed() { inFixed = false; }

        internal static void Reset()
        {
            // frames keeps counting, as the game's statics outlive a reset in one process.
            frameDelta = frameTime = fixedTimeValue = unscaled = 0f;
            inFixed = false;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    /// <summary>
    /// Holds only position, movement and phase, while Unity's Touch also has fingerId and more. A
    /// finger is known here only by its index, which the host's order of held positions keeps from
    /// frame to frame.
    /// </summary>
    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        Escape = 27
    }

    public static class Input
    {
        static Touch[] current = new Touch[0];
        static Vector2[] held = new Vector2[0];
        static readonly HashSet<KeyCode> pending = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

        public static int touchCount { get { return current.Length; } }
        public static Touch[] touches { get { return (Touch[])current.Clone(); } }
        public static Touch GetTouch(int index) { return current[index]; }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        internal static void SetHeld(Vector2[] positions) { held = positions; }
        internal static void Press(KeyCode key) { pending.Add(key); }

        /// <summary>Fingers held by the host become touches: new ones Began, kept ones Moved or
        /// Stationary, released ones Ended for one frame.</summary>
        internal static void BeginFrame()
        {
            var next = new List<Touch>();
            int count = Math.Max(held.Length, current.Length);
            for (int i = 0; i < count; i++)
            {
                bool wasDown = i < current.Length && current[i].phase != TouchPhase.Ended;
                var t = new Touch();
                if (i < held.Length)
                {
                    t.position = held[i];
                    t.deltaPosition = wasDown ? held[i] - current[i].position : Vector2.zero;
                    t.phase = !wasDown ? TouchPhase.Began : t.deltaPosition == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved;
                }
                else if (wasDown)
                {
                    t.position = current[i].position;
                    t.phase = TouchPhase.Ended;
                }
                else continue;
                next.Add(t);
            }
            current = next.ToArray();
            down.Clear();
            down.UnionWith(pending);
            pending.Clear();
        }

        internal static void Reset()
        {
            current = new Touch[0];
            held = new Vector2[0];
            pending.Clear();
            down.Clear();
        }
    }

    public static class Application
    {
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static string persistentDataPath { get { return EngineHost.PersistentDataPath; } }
        public static void Quit() { EngineHost.QuitRequested = true; }
    }

    public static class Screen
    {
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public static class SystemInfo
    {
        public static bool supportsImageEffects { get { return true; } }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;
        public float progress { get; internal set; }
        public bool isDone { get; private set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;

        internal void Finish()
        {
            progress = 1f;
            isDone = true;
            if (completed != null) completed(this);
        }
    }

    public static class Debug
    {
        static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { EngineHost.Log("Log", Text(message)); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { EngineHost.Log("Warning", Text(message)); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        /// <summary>
        /// The context object is ignored here, while Unity links the console message to it.
        /// </summary>
        public static void LogWarningFormat(Object context, string format, params object[] args) { LogWarningFormat(format, args); }
        public static void LogError(object message) { EngineHost.Log("Error", Text(message)); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception exception) { EngineHost.ReportException(exception, "Debug.LogException"); }
        /// <summary>
        /// Only logs here, while Unity's Debug.Break pauses the editor.
        /// </summary>
        public static void Break() { EngineHost.Log("Break", "Debug.Break"); }
    }

    public static partial class EngineHost
    {
        /// <summary>Fingers held from the next frame on, in screen pixels (none: all released).</summary>
        public static void SetTouches(params Vector2[] screenPositions) { Input.SetHeld(screenPositions); }

        /// <summary>The key is down during the next frame.</summary>
        public static void PressKey(KeyCode key) { Input.Press(key); }
    }
}

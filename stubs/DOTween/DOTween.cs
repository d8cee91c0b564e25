// Working replacement for DOTween: tweens and sequences with delays, loops, callbacks, From,
// relative and speed-based values, driven by the engine's frame (scaled time).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// DOTween's LoopType also has Incremental, which is missing here.
    /// </summary>
    public enum LoopType { Restart, Yoyo }
    /// <summary>
    /// Only LocalAxisAdd exists here; DOTween's RotateMode also has Fast, FastBeyond360 and
    /// WorldAxisAdd.
    /// </summary>
    public enum RotateMode { LocalAxisAdd }

    public static class DOTween
    {
        static readonly List<Tween> running = new List<Tween>();

        static DOTween()
        {
            EngineHost.UpdateHook += Update;
            EngineHost.ResetHook += () =>
            {
                foreach (var t in running.ToArray()) t.Kill();
                running.Clear();
            };
        }

        internal static void Add(Tween t) { running.Add(t); }
        internal static void Remove(Tween t) { running.Remove(t); }

        static void Update()
        {
            float dt = Time.deltaTime;
            foreach (var t in running.ToArray())
            {
                if (t.active && t.playing && t.parent == null) t.Tick(dt);
            }
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new Tweener(null, () => new Vector3(getter(), 0, 0), v => setter(v.x), new Vector3(endValue, 0, 0), duration);
        }

        public static Sequence Sequence() { return new Sequence(); }
    }

    public abstract class Tween
    {
        // Fixed frame steps summed in floats fall just short of round times; this closes the gap.
        internal const float Epsilon = 1e-4f;
        internal float duration, delay, elapsedDelay, time;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve curve;
        internal bool autoKill = true, relative, speedBased;
        internal bool active = true, playing = true, started, startFired, complete;
        internal Sequence parent;
        internal TweenCallback onStart, onUpdate, onComplete;

        internal Tween() { DOTween.Add(this); }

        /// <summary>Length of all loops (infinite for endless loops of a non-empty tween).</summary>
        internal float Full
        {
            get { return loops < 0 ? (duration > 0 ? float.PositiveInfinity : 0) : duration * loops; }
        }

        internal void Tick(float dt)
        {
            if (elapsedDelay < delay)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay - Epsilon) return;
                dt = elapsedDelay - delay;
            }
            Goto(time + dt);
        }

        /// <summary>Moves to the given time since the start (loops included), firing callbacks.</summary>
        internal void Goto(float to)
        {
            if (!started)
            {
                started = true;
                Startup();
                if (!active) return;
            }
            if (!startFired)
            {
                startFired = true;
                if (!Fire(onStart)) return;
            }
            float full = Full;
            to = to > full - Epsilon ? full : Math.Max(0, to);
            float from = time;
            time = to;
            if (to < full) complete = false;
            Render(from, to);
            if (!active || !Fire(onUpdate)) return;
            if (to >= full && !complete)
            {
                complete = true;
                if (parent == null) playing = false;
                if (Fire(onComplete) && autoKill && parent == null) Kill();
            }
        }

        /// <summary>Runs a callback as DOTween's safe mode does (errors logged, tween goes on); false once killed.</summary>
        internal bool Fire(TweenCallback cb)
        {
            if (cb != null)
            {
                try { cb(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return active;
        }

        /// <summary>Splits a time into the loop index and the position (seconds) inside that loop.</summary>
        internal void Split(float t, out int loop, out float pos)
        {
            if (duration <= 0) { loop = Math.Max(loops, 1) - 1; pos = 0; return; }
            if (loops >= 0 && t >= duration * loops) { loop = loops - 1; pos = duration; return; }
            loop = (int)(t / duration);
            pos = t - loop * duration;
        }

        internal virtual void Startup() { }
        internal abstract void Render(float from, float to);

        /// <summary>Back to the start values without callbacks (a restarting sequence loop).</summary>
        internal virtual void Rewind()
        {
            time = 0;
            complete = false;
            if (started) Render(0, 0);
        }

        internal virtual void Deactivate()
        {
            active = false;
            playing = false;
        }

        /// <summary>
        /// Takes no complete argument; DOTween's Kill accepts one that first moves the tween to its
        /// end.
        /// </summary>
        public void Kill()
        {
            if (!active || parent != null) return;
            Deactivate();
            DOTween.Remove(this);
        }

        public bool IsActive() { return active; }
        public bool IsPlaying() { return active && playing; }
    }

    /// <summary>A tween of up to three floats (a float lives in x) between a start and an end value.</summary>
    public class Tweener : Tween
    {
        readonly UnityEngine.Object target;
        readonly Func<Vector3> getter;
        readonly Action<Vector3> setter;
        internal Func<Vector3, Vector3, float, Vector3> lerp = (a, b, t) => a + (b - a) * t;
        Vector3 start, end;
        bool fromSet, dead;

        internal Tweener(UnityEngine.Object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 end, float duration)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
        }

        /// <summary>Safe mode: a destroyed target or a failing getter/setter kills the tween silently.</summary>
        bool Safe(Action a)
        {
            if (!dead && (ReferenceEquals(target, null) || target != null))
            {
                try { a(); return true; }
                catch (Exception) { }
            }
            dead = true;
            if (parent == null) Kill();
            return false;
        }

        internal void MakeFrom()
        {
            if (started || fromSet) return;
            Safe(() =>
            {
                var current = getter();
                start = relative ? current + end : end;
                end = current;
                setter(start);
                fromSet = true;
            });
        }

        internal override void Startup()
        {
            if (!fromSet && !Safe(() => start = getter())) return;
            if (relative && !fromSet) end = start + end;
            // As in DOTween, speed-based settings have no effect on tweens nested in a sequence.
            if (speedBased && parent == null) duration = duration > 0 ? (end - start).magnitude / duration : 0;
        }

        internal override void Render(float from, float to)
        {
            if (dead) return;
            Split(to, out int loop, out float pos);
            float x = duration > 0 ? pos / duration : 1;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) x = 1 - x;
            float e = Easing.Evaluate(this, x);
            Safe(() => setter(lerp(start, end, e)));
        }
    }

    /// <summary>A timeline of nested tweens, callbacks and intervals.</summary>
    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float pos;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        readonly List<Item> items = new List<Item>();

        internal Sequence() { }

        public Sequence Append(Tween t) { return Insert(duration, t); }

        public Sequence Insert(float atPosition, Tween t)
        {
            if (started || t == null || !t.active || t.parent != null || t.started) return this;
            DOTween.Remove(t);
            t.parent = this;
            t.autoKill = false;
            atPosition += t.delay;
            t.delay = t.elapsedDelay = 0;
            if (t.loops < 0) t.loops = 1;
            Add(new Item { pos = atPosition, tween = t });
            duration = Math.Max(duration, atPosition + t.Full);
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback) { return InsertCallback(duration, callback); }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            if (started || callback == null) return this;
            Add(new Item { pos = atPosition, callback = callback });
            duration = Math.Max(duration, atPosition);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            if (!started) duration += interval;
            return this;
        }

        // Kept ordered by position (stable for equal positions), as DOTween sorts its nested objects.
        void Add(Item item)
        {
            int i = items.Count;
            while (i > 0 && items[i - 1].pos > item.pos) i--;
            items.Insert(i, item);
        }

        float Map(int loop, float pos) { return loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - pos : pos; }

        internal override void Render(float from, float to)
        {
            Split(from, out int fl, out float fp);
            Split(to, out int tl, out float tp);
            while (fl < tl)
            {
                Run(Map(fl, fp), Map(fl, duration));
                if (!active) return;
                fl++;
                fp = 0;
                if (loopType != LoopType.Yoyo) RewindItems();
            }
            Run(Map(fl, fp), Map(tl, tp));
        }

        /// <summary>Moves the timeline from a to b: callbacks fire once when passed going forward.</summary>
        void Run(float a, float b)
        {
            bool forward = b >= a;
            for (int n = 0; n < items.Count; n++)
            {
                if (!active) return;
                var it = items[forward ? n : items.Count - 1 - n];
                if (it.callback != null)
                {
                    if (forward && !it.fired && it.pos <= b + Epsilon)
                    {
                        it.fired = true;
                        Fire(it.callback);
                    }
                    else if (!forward && it.pos > b) it.fired = false;
                    continue;
                }
                var t = it.tween;
                float local = b - it.pos;
                if (!t.active) continue;
                if (forward)
                {
                    if (local < -Epsilon || (t.complete && local >= t.Full - Epsilon)) continue;
                }
                else if (!t.started || (t.time <= 0 && local <= 0)) continue;
                t.Goto(local);
            }
        }

        void RewindItems()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                var it = items[i];
                it.fired = false;
                if (it.tween != null && it.tween.active) it.tween.Rewind();
            }
        }

        internal override void Rewind()
        {
            time = 0;
            complete = false;
            RewindItems();
        }

        internal override void Deactivate()
        {
            base.Deactivate();
            foreach (var it in items)
            {
                if (it.tween != null) it.tween.Deactivate();
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; t.curve = null; return t; }
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween { t.curve = animCurve; return t; }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (!t.started && t.parent == null) t.delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (!t.started) t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (!t.started) t.loopType = loopType;
            return t.SetLoops(loops);
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            if (t.parent == null) t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            if (!t.started) t.relative = isRelative;
            return t;
        }

        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween
        {
            if (!t.started) t.speedBased = isSpeedBased;
            return t;
        }

        /// <summary>The target jumps to the given value now and tweens back to its current value.</summary>
        public static T From<T>(this T t) where T : Tweener { t.MakeFrom(); return t; }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (t.active && t.parent == null && !t.complete) t.playing = true;
            return t;
        }

        public static T PlayForward<T>(this T t) where T : Tween { return t.Play(); }
    }
}

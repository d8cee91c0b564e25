// Working replacement for UniRx: Observable factories on the engine's frames and game time
// (coroutines, micro coroutines, EveryUpdate, Timer, TimerFrame, Interval, NextFrame), the
// operators the game calls, MainThreadDispatcher and the uGUI helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UniRx
{
    /// <summary>Steps per-frame work on the engine hooks; cleared by EngineHost.Reset.</summary>
    internal static class RxLoop
    {
        static readonly List<Func<bool>>[] lists = { new List<Func<bool>>(), new List<Func<bool>>() };
        static int generation;

        static RxLoop()
        {
            EngineHost.UpdateHook += () => Run(lists[(int)FrameCountType.Update]);
            EngineHost.FixedUpdateHook += () => Run(lists[(int)FrameCountType.FixedUpdate]);
            EngineHost.ResetHook += () =>
            {
                generation++;
                foreach (var list in lists)
                {
                    list.Clear();
                }
            };
        }

        /// <summary>Runs step at each hook of that kind, from the next one on, while it returns true.</summary>
        internal static void Add(FrameCountType type, Func<bool> step) => lists[(int)type].Add(step);

        static void Run(List<Func<bool>> list)
        {
            // Work added during this pass waits for the next one.
            int count = list.Count, kept = 0, gen = generation;
            for (int i = 0; i < count; i++)
            {
                var step = list[i];
                bool alive;
                try
                {
                    alive = step();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    alive = false;
                }
                if (gen != generation)
                {
                    return;
                }
                if (alive)
                {
                    list[kept++] = step;
                }
            }
            list.RemoveRange(kept, count - kept);
        }
    }

    /// <summary>A Unity-style coroutine: yield null, WaitForSeconds (game time), nested IEnumerator.</summary>
    internal sealed class CoroutineRun
    {
        const float Eps = 1e-4f;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly BooleanDisposable cancel;
        readonly Action<Exception> onError;
        float resumeAt = float.MinValue;
        int frame = -1;

        public CoroutineRun(IEnumerator routine, BooleanDisposable cancel, Action<Exception> onError)
        {
            stack.Push(routine);
            this.cancel = cancel;
            this.onError = onError;
        }

        /// <summary>Per-frame tick: resumes after the frame it yielded in, once any wait is over.</summary>
        public bool Tick()
        {
            if (cancel.IsDisposed)
            {
                return false;
            }
            if (Time.frameCount == frame || Time.time + Eps < resumeAt)
            {
                return true;
            }
            return Step();
        }

        public bool Step()
        {
            frame = Time.frameCount;
            resumeAt = float.MinValue;
            try
            {
                while (!cancel.IsDisposed)
                {
                    var top = stack.Peek();
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        if (stack.Count == 0)
                        {
                            return false;
                        }
                        continue;
                    }
                    if (top.Current is IEnumerator inner)
                    {
                        stack.Push(inner);
                        continue;
                    }
                    // Any other yielded value only waits one frame here, the same as null. This
                    // includes WaitForEndOfFrame, WaitForFixedUpdate and a Coroutine. Unity
                    // instead waits for the end of the frame, the next physics step or the end of
                    // that coroutine.
                    if (top.Current is WaitForSeconds wait)
                    {
                        resumeAt = Time.time + wait.seconds;
                    }
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                cancel.Dispose();
                onError(e);
                return false;
            }
        }
    }

    /// <summary>Observable from a subscribe function; stops and detaches after OnError/OnCompleted.</summary>
    internal sealed class CreatedObservable<T> : IObservable<T>
    {
        readonly Func<IObserver<T>, IDisposable> subscribe;

        public CreatedObservable(Func<IObserver<T>, IDisposable> subscribe)
        {
            this.subscribe = subscribe;
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            var sink = new Sink(observer);
            sink.SetUpstream(subscribe(sink));
            return sink;
        }

        sealed class Sink : IObserver<T>, IDisposable
        {
            readonly IObserver<T> target;
            IDisposable upstream;
            bool stopped;

            public Sink(IObserver<T> target)
            {
                this.target = target;
            }

            public void SetUpstream(IDisposable d)
            {
                if (stopped)
                {
                    d?.Dispose();
                }
                else
                {
                    upstream = d;
                }
            }

            public void OnNext(T value)
            {
                if (!stopped)
                {
                    target.OnNext(value);
                }
            }

            public void OnError(Exception error)
            {
                if (stopped)
                {
                    return;
                }
                Dispose();
                target.OnError(error);
            }

            public void OnCompleted()
            {
                if (stopped)
                {
                    return;
                }
                Dispose();
                target.OnCompleted();
            }

            public void Dispose()
            {
                stopped = true;
                var d = upstream;
                upstream = null;
                d?.Dispose();
            }
        }
    }

    public static class Observable
    {
        internal static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => new CreatedObservable<T>(subscribe);

        static IObserver<T> Observer<T>(Action<T> onNext, Action<Exception> onError, Action onCompleted) =>
            new AnonymousObserver<T>(onNext, onError, onCompleted);

        // ---- coroutines -------------------------------------------------------------------

        /// <summary>Runs the coroutine (first step now, then once per frame); emits Unit and completes at its end.</summary>
        public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine) =>
            FromCoroutine(token => coroutine());

        public static IObservable<Unit> FromCoroutine(Func<CancellationToken, IEnumerator> coroutine) =>
            FromCoroutine<Unit>((observer, token) => EmitAtEnd(coroutine(token), observer));

        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine) =>
            FromCoroutine<T>((observer, token) => coroutine(observer));

        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, CancellationToken, IEnumerator> coroutine) =>
            Create<T>(observer =>
            {
                var cancel = new BooleanDisposable();
                var run = new CoroutineRun(coroutine(observer, new CancellationToken(cancel)), cancel, observer.OnError);
                bool alive;
                try
                {
                    alive = run.Step();
                }
                catch (Exception e)
                {
                    // As with StartCoroutine, a failure is logged, not thrown at the caller.
                    Debug.LogException(e);
                    alive = false;
                }
                if (alive)
                {
                    RxLoop.Add(FrameCountType.Update, run.Tick);
                }
                return cancel;
            });

        static IEnumerator EmitAtEnd(IEnumerator routine, IObserver<Unit> observer)
        {
            yield return routine;
            observer.OnNext(Unit.Default);
            observer.OnCompleted();
        }

        /// <summary>Micro coroutine (yield null only), first stepped at the next hook of that kind.</summary>
        public static IObservable<T> FromMicroCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine,
            FrameCountType frameCountType = FrameCountType.Update) =>
            Create<T>(observer =>
            {
                var cancel = new BooleanDisposable();
                var routine = coroutine(observer);
                RxLoop.Add(frameCountType, () =>
                {
                    if (cancel.IsDisposed)
                    {
                        return false;
                    }
                    try
                    {
                        return routine.MoveNext();
                    }
                    catch (Exception e)
                    {
                        observer.OnError(e);
                        return false;
                    }
                });
                return cancel;
            });

        // ---- frames and time ----------------------------------------------------------------

        /// <summary>Emits 0, 1, 2... once per frame after Update.</summary>
        public static IObservable<long> EveryUpdate() => FromMicroCoroutine<long>(EveryCycle);

        static IEnumerator EveryCycle(IObserver<long> observer)
        {
            for (long n = 0; ; n++)
            {
                yield return null;
                observer.OnNext(n);
            }
        }

        public static IObservable<long> TimerFrame(int dueTimeFrameCount, FrameCountType frameCountType = FrameCountType.Update) =>
            FromMicroCoroutine<long>(observer => AfterFrames(dueTimeFrameCount, observer, 0L), frameCountType);

        public static IObservable<Unit> NextFrame(FrameCountType frameCountType = FrameCountType.Update) =>
            FromMicroCoroutine<Unit>(observer => AfterFrames(1, observer, Unit.Default), frameCountType);

        static IEnumerator AfterFrames<T>(int frames, IObserver<T> observer, T value)
        {
            for (int i = 0; i < frames; i++)
            {
                yield return null;
            }
            observer.OnNext(value);
            observer.OnCompleted();
        }

        /// <summary>Emits 0 once the game time (scaled) has advanced by dueTime, then completes.</summary>
        public static IObservable<long> Timer(TimeSpan dueTime) => TimeBased(dueTime, -1f);

        /// <summary>Emits 0, 1, 2... each period of game time (at most once per frame).</summary>
        public static IObservable<long> Interval(TimeSpan period) => TimeBased(period, (float)period.TotalSeconds);

        static IObservable<long> TimeBased(TimeSpan dueTime, float period) =>
            Create<long>(observer =>
            {
                var cancel = new BooleanDisposable();
                var routine = TimeCore(Time.time + (float)dueTime.TotalSeconds, period, observer);
                RxLoop.Add(FrameCountType.Update, () => !cancel.IsDisposed && routine.MoveNext());
                return cancel;
            });

        static IEnumerator TimeCore(float next, float period, IObserver<long> observer)
        {
            for (long n = 0; ; n++)
            {
                while (Time.time + 1e-4f < next)
                {
                    yield return null;
                }
                observer.OnNext(n);
                if (period < 0f)
                {
                    observer.OnCompleted();
                    yield break;
                }
                next += period;
                yield return null;
            }
        }

        /// <summary>Emits the selected value now, then on each frame it differs; completes when a source UnityEngine.Object is destroyed.</summary>
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source,
            Func<TSource, TProperty> propertySelector, FrameCountType frameCountType = FrameCountType.Update)
            where TSource : class =>
            Create<TProperty>(observer =>
            {
                // A source that is not a UnityEngine.Object is held by a strong reference, and its
                // stream never completes here. UniRx holds such a source weakly and completes the
                // stream once the source has been garbage collected.
                var unityObject = source as UnityEngine.Object;
                bool isUnity = (object)unityObject != null;
                if (source == null || (isUnity && unityObject == null))
                {
                    observer.OnCompleted();
                    return Disposable.Empty;
                }
                var cancel = new BooleanDisposable();
                var comparer = EqualityComparer<TProperty>.Default;
                var last = propertySelector(source);
                observer.OnNext(last);
                RxLoop.Add(frameCountType, () =>
                {
                    if (cancel.IsDisposed)
                    {
                        return false;
                    }
                    if (isUnity && unityObject == null)
                    {
                        observer.OnCompleted();
                        return false;
                    }
                    var current = propertySelector(source);
                    if (!comparer.Equals(current, last))
                    {
                        last = current;
                        observer.OnNext(current);
                    }
                    return true;
                });
                return cancel;
            });

        // ---- operators -----------------------------------------------------------------------

        static IObservable<TResult> Pipe<T, TResult>(IObservable<T> source, Func<IObserver<TResult>, IObserver<T>> wrap) =>
            Create<TResult>(observer => source.Subscribe(wrap(observer)));

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) =>
            Pipe<T, T>(source, o => Observer<T>(x =>
            {
                if (predicate(x))
                {
                    o.OnNext(x);
                }
            }, o.OnError, o.OnCompleted));

        public static IObservable<T> Take<T>(this IObservable<T> source, int count)
        {
            if (count <= 0)
            {
                return Create<T>(o =>
                {
                    o.OnCompleted();
                    return Disposable.Empty;
                });
            }
            return Pipe<T, T>(source, o =>
            {
                int seen = 0;
                return Observer<T>(x =>
                {
                    o.OnNext(x);
                    if (++seen == count)
                    {
                        o.OnCompleted();
                    }
                }, o.OnError, o.OnCompleted);
            });
        }

        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate) =>
            Pipe<T, T>(source, o => Observer<T>(x =>
            {
                if (predicate(x))
                {
                    o.OnNext(x);
                }
                else
                {
                    o.OnCompleted();
                }
            }, o.OnError, o.OnCompleted));

        public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted) =>
            Pipe<T, T>(source, o => Observer<T>(o.OnNext, o.OnError, () =>
            {
                onCompleted();
                o.OnCompleted();
            }));

        /// <summary>Runs onCancel when the subscription is disposed before OnError/OnCompleted.</summary>
        public static IObservable<T> DoOnCancel<T>(this IObservable<T> source, Action onCancel) =>
            Create<T>(o =>
            {
                bool finished = false;
                var d = source.Subscribe(Observer<T>(o.OnNext, e =>
                {
                    finished = true;
                    o.OnError(e);
                }, () =>
                {
                    finished = true;
                    o.OnCompleted();
                }));
                return Disposable.Create(() =>
                {
                    if (!finished)
                    {
                        finished = true;
                        onCancel();
                    }
                    d.Dispose();
                });
            });

        /// <summary>Completes when the component's GameObject is destroyed (at once if it already is).</summary>
        public static IObservable<T> TakeUntilDestroy<T>(this IObservable<T> source, Component target) =>
            TakeUntilDestroyed(source, target == null ? null : target.gameObject);

        public static IObservable<T> TakeUntilDestroy<T>(this IObservable<T> source, GameObject target) =>
            TakeUntilDestroyed(source, target);

        static IObservable<T> TakeUntilDestroyed<T>(IObservable<T> source, GameObject target) =>
            Create<T>(o =>
            {
                if (target == null)
                {
                    o.OnCompleted();
                    return Disposable.Empty;
                }
                var destroyed = OnDestroyed(target, o.OnCompleted);
                var d = source.Subscribe(o);
                return Disposable.Create(() =>
                {
                    target.Destroyed -= destroyed;
                    d.Dispose();
                });
            });

        // ---- subscribing --------------------------------------------------------------------

        public static IDisposable Subscribe<T>(this IObservable<T> source) =>
            source.Subscribe(Observer<T>(null, null, null));

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) =>
            source.Subscribe(Observer(onNext, null, null));

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted) =>
            source.Subscribe(Observer(onNext, onError, onCompleted));

        /// <summary>Hooks the object's destruction; a failing action is logged like a message would be.</summary>
        static Action OnDestroyed(GameObject go, Action action)
        {
            Action guarded = () =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            };
            go.Destroyed += guarded;
            return guarded;
        }

        // ---- uGUI ---------------------------------------------------------------------------

        public static IDisposable SubscribeToText<T>(this IObservable<T> source, Text text, Func<T, string> selector) =>
            source.Subscribe(x => text.text = selector(x));

        /// <summary>Emits the slider's value now, then on every onValueChanged.</summary>
        public static IObservable<float> OnValueChangedAsObservable(this Slider slider) =>
            FromEvent(() => slider.value, slider.onValueChanged);

        /// <summary>Emits the field's text now, then on every onValueChanged.</summary>
        public static IObservable<string> OnValueChangedAsObservable(this InputField inputField) =>
            FromEvent(() => inputField.text, inputField.onValueChanged);

        static IObservable<T> FromEvent<T>(Func<T> current, UnityEvent<T> unityEvent) =>
            Create<T>(o =>
            {
                o.OnNext(current());
                UnityAction<T> handler = o.OnNext;
                unityEvent.AddListener(handler);
                return Disposable.Create(() => unityEvent.RemoveListener(handler));
            });
    }

    /// <summary>Micro coroutines: plain IEnumerators (yield null) stepped once per update or fixed step.</summary>
    public static class MainThreadDispatcher
    {
        public static void StartUpdateMicroCoroutine(IEnumerator routine) =>
            RxLoop.Add(FrameCountType.Update, routine.MoveNext);

        public static void StartFixedUpdateMicroCoroutine(IEnumerator routine) =>
            RxLoop.Add(FrameCountType.FixedUpdate, routine.MoveNext);
    }
}

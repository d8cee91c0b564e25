// Working replacement for UniRx: Unit, CancellationToken, FrameCountType, disposables, Subject and
// the ReactiveProperty family, on System.IObservable<T>/IObserver<T>.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace UniRx
{
    [Serializable]
    public struct Unit : IEquatable<Unit>
    {
        public static readonly Unit Default = new Unit();

        public bool Equals(Unit other) => true;
        public override bool Equals(object obj) => obj is Unit;
        public override int GetHashCode() => 0;
        public override string ToString() => "()";
    }

    /// <summary>
    /// Holds only Update and FixedUpdate. UniRx's FrameCountType also has EndOfFrame, so code that
    /// passes that member does not compile against this stub.
    /// </summary>
    public enum FrameCountType
    {
        Update,
        FixedUpdate
    }

    /// <summary>Set when the subscription that runs a coroutine is disposed.</summary>
    public struct CancellationToken
    {
        readonly BooleanDisposable source;

        internal CancellationToken(BooleanDisposable source)
        {
            this.source = source;
        }

        public bool IsCancellationRequested => source != null && source.IsDisposed;
    }

    public sealed class BooleanDisposable : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = new BooleanDisposable();

        public static IDisposable Create(Action dispose) => new ActionDisposable(dispose);

        sealed class ActionDisposable : IDisposable
        {
            Action action;

            public ActionDisposable(Action action)
            {
                this.action = action;
            }

            public void Dispose()
            {
                var a = action;
                action = null;
                a?.Invoke();
            }
        }
    }

    /// <summary>Observer from delegates; a missing onError rethrows, like UniRx.</summary>
    internal sealed class AnonymousObserver<T> : IObserver<T>
    {
        readonly Action<T> onNext;
        readonly Action<Exception> onError;
        readonly Action onCompleted;

        public AnonymousObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            this.onNext = onNext;
            this.onError = onError;
            this.onCompleted = onCompleted;
        }

        public void OnNext(T value) => onNext?.Invoke(value);

        public void OnError(Exception error)
        {
            if (onError == null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            onError(error);
        }

        public void OnCompleted() => onCompleted?.Invoke();
    }

    public sealed class Subject<T> : IObservable<T>, IObserver<T>, IDisposable
    {
        readonly List<IObserver<T>> observers = new List<IObserver<T>>();
        bool stopped;
        Exception error;

        public void OnNext(T value)
        {
            if (stopped)
            {
                return;
            }
            foreach (var o in observers.ToArray())
            {
                o.OnNext(value);
            }
        }

        public void OnError(Exception e)
        {
            if (stopped)
            {
                return;
            }
            stopped = true;
            error = e;
            var copy = observers.ToArray();
            observers.Clear();
            foreach (var o in copy)
            {
                o.OnError(e);
            }
        }

        public void OnCompleted()
        {
            if (stopped)
            {
                return;
            }
            stopped = true;
            var copy = observers.ToArray();
            observers.Clear();
            foreach (var o in copy)
            {
                o.OnCompleted();
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (stopped)
            {
                if (error != null)
                {
                    observer.OnError(error);
                }
                else
                {
                    observer.OnCompleted();
                }
                return Disposable.Empty;
            }
            observers.Add(observer);
            return Disposable.Create(() => observers.Remove(observer));
        }

        /// <summary>
        /// After Dispose, this stub ignores OnNext, OnError and OnCompleted, and it answers a later
        /// Subscribe with OnCompleted, or with OnError if the subject had already failed. UniRx's
        /// Subject instead throws ObjectDisposedException from all of these calls once it is
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            stopped = true;
            observers.Clear();
        }
    }

    /// <summary>
    /// A value that notifies on change. Subscribe pushes the current value at once, then every
    /// distinct new value. The value is a serialized field so it clones and loads with its owner.
    /// </summary>
    [Serializable]
    public class ReactiveProperty<T> : IObservable<T>
    {
        [SerializeField]
        T value;

        [NonSerialized]
        List<IObserver<T>> observers;

        public ReactiveProperty()
        {
        }

        public ReactiveProperty(T initialValue)
        {
            value = initialValue;
        }

        public bool HasValue => true;

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                {
                    return;
                }
                this.value = value;
                if (observers == null)
                {
                    return;
                }
                foreach (var o in observers.ToArray())
                {
                    o.OnNext(value);
                }
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            observers ??= new List<IObserver<T>>();
            observers.Add(observer);
            observer.OnNext(value);
            return Disposable.Create(() => observers?.Remove(observer));
        }

        public override string ToString() => value == null ? "(null)" : value.ToString();
    }

    [Serializable]
    public class IntReactiveProperty : ReactiveProperty<int>
    {
        public IntReactiveProperty()
        {
        }

        public IntReactiveProperty(int initialValue) : base(initialValue)
        {
        }
    }

    [Serializable]
    public class FloatReactiveProperty : ReactiveProperty<float>
    {
        public FloatReactiveProperty()
        {
        }
    }

    [Serializable]
    public class StringReactiveProperty : ReactiveProperty<string>
    {
        public StringReactiveProperty()
        {
        }

        public StringReactiveProperty(string initialValue) : base(initialValue)
        {
        }
    }

    [Serializable]
    public class BoolReactiveProperty : ReactiveProperty<bool>
    {
        public BoolReactiveProperty()
        {
        }

        public BoolReactiveProperty(bool initialValue) : base(initialValue)
        {
        }
    }
}

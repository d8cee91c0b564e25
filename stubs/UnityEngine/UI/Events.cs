// Plain stand-in for Unity's UnityEngine.Events: UnityEvent and UnityEvent<T> with runtime listeners
// and serialized persistent calls (target object + public method name + fixed argument), invoked by
// reflection. Persistent calls clone with Instantiate, so they follow the cloned targets.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    [Serializable]
    public class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_MethodName;
        [SerializeField] internal PersistentListenerMode m_Mode;
        [SerializeField] internal Object m_ObjectArgument;
        [SerializeField] internal int m_IntArgument;
        [SerializeField] internal float m_FloatArgument;
        [SerializeField] internal string m_StringArgument;
        [SerializeField] internal bool m_BoolArgument;

        // The public instance method this call names, with parameters matching its mode.
        internal MethodInfo Find(Type[] eventArgs)
        {
            if (m_Target is null || string.IsNullOrEmpty(m_MethodName))
            {
                return null;
            }
            foreach (var m in m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                if (m.Name != m_MethodName)
                {
                    continue;
                }
                var ps = m.GetParameters();
                bool ok = m_Mode switch
                {
                    PersistentListenerMode.Void => ps.Length == 0,
                    PersistentListenerMode.EventDefined => ps.Length == eventArgs.Length
                        && Array.TrueForAll(ps, p => p.ParameterType == eventArgs[p.Position]),
                    _ => ps.Length == 1 && ArgType() is Type t && (ps[0].ParameterType == t
                        || (m_Mode == PersistentListenerMode.Object && ps[0].ParameterType.IsAssignableFrom(
                            m_ObjectArgument is null ? typeof(Object) : m_ObjectArgument.GetType()))),
                };
                if (ok)
                {
                    return m;
                }
            }
            return null;
        }

        Type ArgType() => m_Mode switch
        {
            PersistentListenerMode.Int => typeof(int),
            PersistentListenerMode.Float => typeof(float),
            PersistentListenerMode.String => typeof(string),
            PersistentListenerMode.Bool => typeof(bool),
            PersistentListenerMode.Object => typeof(Object),
            _ => null,
        };

        internal void Invoke(Type[] eventArgs, object[] args)
        {
            // A destroyed target is skipped, as Unity does.
            if (m_Target == null)
            {
                return;
            }
            var m = Find(eventArgs);
            if (m == null)
            {
                Debug.LogWarning("UnityEvent: no method " + m_MethodName + " on " + m_Target.GetType().Name);
                return;
            }
            object[] call = m_Mode switch
            {
                PersistentListenerMode.Void => Array.Empty<object>(),
                PersistentListenerMode.EventDefined => args,
                PersistentListenerMode.Int => new object[] { m_IntArgument },
                PersistentListenerMode.Float => new object[] { m_FloatArgument },
                PersistentListenerMode.String => new object[] { m_StringArgument },
                PersistentListenerMode.Bool => new object[] { m_BoolArgument },
                _ => new object[] { m_ObjectArgument == null ? null : m_ObjectArgument },
            };
            try
            {
                m.Invoke(m_Target, call);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] List<Delegate> runtime;

        internal abstract Type[] ArgTypes { get; }

        protected void AddCall(Delegate d)
        {
            (runtime ??= new List<Delegate>()).Add(d);
        }

        protected void RemoveCall(Delegate d)
        {
            runtime?.Remove(d);
        }

        // Persistent calls first, then runtime listeners; a snapshot, so listeners may change meanwhile.
        protected void InvokeAll(object[] args, Action<Delegate> callRuntime)
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                call.Invoke(ArgTypes, args);
            }
            if (runtime != null)
            {
                foreach (var d in runtime.ToArray())
                {
                    callRuntime(d);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        internal override Type[] ArgTypes => Type.EmptyTypes;

        public void AddListener(UnityAction call) => AddCall(call);

        public void Invoke() => InvokeAll(Array.Empty<object>(), d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        internal override Type[] ArgTypes => new[] { typeof(T0) };

        public void AddListener(UnityAction<T0> call) => AddCall(call);

        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

        public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0));
    }
}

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

    /// <summary>
    /// Unity also has EventDefined, Object, Float and String modes; only these three exist here.
    /// </summary>
    public enum PersistentListenerMode { Void, Int, Bool }

    [Serializable]
    public class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_MethodName;
        [SerializeField] internal PersistentListenerMode m_Mode;
        [SerializeField] internal int m_IntArgument;
        /// <summary>
        /// Unity's persistent calls also hold a call state that can switch a call off. Here every
        /// persistent call with a live target fires.
        /// </summary>
        [SerializeField] internal bool m_BoolArgument;

        // The public instance method this call names, with parameters matching its mode.
        internal MethodInfo Find()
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
                    _ => ps.Length == 1 && ps[0].ParameterType == ArgType(),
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
            PersistentListenerMode.Bool => typeof(bool),
            _ => null,
        };

        internal void Invoke()
        {
            // A destroyed target is skipped, as Unity does.
            if (m_Target == null)
            {
                return;
            }
            var m = Find();
            if (m == null)
            {
                Debug.LogWarning("UnityEvent: no method " + m_MethodName + " on " + m_Target.GetType().Name);
                return;
            }
            object[] call = m_Mode switch
            {
                PersistentListenerMode.Void => Array.Empty<object>(),
                PersistentListenerMode.Int => new object[] { m_IntArgument },
                _ => new object[] { m_BoolArgument },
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

        protected void AddCall(Delegate d)
        {
            (runtime ??= new List<Delegate>()).Add(d);
        }

        protected void RemoveCall(Delegate d)
        {
            runtime?.Remove(d);
        }

        // Persistent calls first, then runtime listeners; a snapshot, so listeners may change meanwhile.
        protected void InvokeAll(Action<Delegate> callRuntime)
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                call.Invoke();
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

    /// <summary>
    /// Unity also has RemoveListener on this class and RemoveAllListeners on the base; this stub
    /// has only AddListener.
    /// </summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);

        public void Invoke() => InvokeAll(d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);

        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

        /// <summary>
        /// Persistent calls always get their stored argument and never arg0. Unity passes arg0 to
        /// dynamic EventDefined calls.
        /// </summary>
        public void Invoke(T0 arg0) => InvokeAll(d => ((UnityAction<T0>)d)(arg0));
    }
}

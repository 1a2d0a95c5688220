// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>): runtime listeners plus
// stand-in-only persistent listeners (target + method name + arguments) that Instantiate copies like inspector wiring.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        [Serializable]
        public sealed class PersistentCall
        {
            public Object target;
            public string methodName;
            public object[] arguments;
        }

        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized]
        private List<Delegate> m_Calls;

        // Stand-in only: what the inspector would store for a listener wired in a scene or prefab.
        public void AddPersistentListener(Object target, string methodName, params object[] args)
        {
            if (m_PersistentCalls == null)
            {
                m_PersistentCalls = new List<PersistentCall>();
            }
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, arguments = args ?? new object[0] });
        }

        public void RemoveAllListeners()
        {
            m_Calls?.Clear();
        }

        protected void AddCall(Delegate call)
        {
            if (m_Calls == null)
            {
                m_Calls = new List<Delegate>();
            }
            m_Calls.Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            m_Calls?.Remove(call);
        }

        protected void InvokeAll(object[] dynamicArgs)
        {
            if (m_PersistentCalls != null)
            {
                foreach (PersistentCall call in m_PersistentCalls.ToArray())
                {
                    if (call == null || call.target == null || string.IsNullOrEmpty(call.methodName))
                    {
                        continue;
                    }
                    InvokePersistent(call, dynamicArgs);
                }
            }
            if (m_Calls != null)
            {
                foreach (Delegate d in m_Calls.ToArray())
                {
                    try
                    {
                        d.DynamicInvoke(dynamicArgs);
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
        }

        static void InvokePersistent(PersistentCall call, object[] dynamicArgs)
        {
            object[] given = call.arguments ?? new object[0];
            MethodInfo best = null;
            object[] bestArgs = null;
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            for (Type t = call.target.GetType(); t != null && best == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != call.methodName)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    object[] args = null;
                    // Unity stores a persistent call with one listener mode and at most one
                    // argument. Here any number of stored arguments may be given, and only when
                    // none are stored do the event's own arguments fill a method with the same
                    // parameter count. For a float event with no stored arguments,
                    // SetVolume(float) wins over SetVolume() whatever their order, because a later
                    // match with parameters replaces a parameterless one. The search stops at the
                    // first class up the hierarchy that has a match.
                    if (given.Length > 0 || ps.Length == 0)
                    {
                        args = ps.Length == given.Length ? Convert(given, ps) : null;
                    }
                    else if (ps.Length == dynamicArgs.Length)
                    {
                        args = Convert(dynamicArgs, ps);
                    }
                    if (args != null && (best == null || ps.Length > 0))
                    {
                        best = m;
                        bestArgs = args;
                    }
                }
            }
            if (best == null)
            {
                throw new MissingMethodException(call.target.GetType().Name, call.methodName);
            }
            try
            {
                best.Invoke(best.IsStatic ? null : call.target, bestArgs);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        static object[] Convert(object[] values, ParameterInfo[] ps)
        {
            object[] result = new object[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                Type pt = ps[i].ParameterType;
                object v = values[i];
                if (v == null || pt.IsInstanceOfType(v))
                {
                    result[i] = v;
                }
                else if (pt.IsEnum && v is IConvertible)
                {
                    result[i] = Enum.ToObject(pt, v);
                }
                else if (pt.IsPrimitive && v is IConvertible)
                {
                    result[i] = System.Convert.ChangeType(v, pt);
                }
                else
                {
                    return null;
                }
            }
            return result;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveCall(call);
        }

        public void Invoke()
        {
            InvokeAll(new object[0]);
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokeAll(new object[] { arg0 });
        }
    }
}

// Stand-in for UnityEngine (engine not on this machine): UnityEngine.Events (persistent calls by target and method name).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public Object objectArgument;
        public string stringArgument;
        public float floatArgument;
        public int intArgument;
        public bool boolArgument;

        internal void Invoke(object[] args)
        {
            if (target == null || string.IsNullOrEmpty(methodName))
            {
                return;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (MethodInfo m in target.GetType().GetMethods(flags).OrderBy(x => x.GetParameters().Length != args.Length))
            {
                if (m.Name != methodName)
                {
                    continue;
                }
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == args.Length || ps.Length == 0)
                {
                    m.Invoke(target, ps.Length == 0 ? null : args);
                    return;
                }
                // The inspector binds one string, float, int, bool or object argument, never an enum.
                if (ps.Length == 1 && !ps[0].ParameterType.IsEnum)
                {
                    Type t = ps[0].ParameterType;
                    object a = t == typeof(string) ? stringArgument : t == typeof(float) ? floatArgument : t == typeof(int) ? intArgument
                        : t == typeof(bool) ? (object)boolArgument : objectArgument;
                    m.Invoke(target, new[] { a });
                    return;
                }
            }
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        public List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        public int GetPersistentEventCount()
        {
            return m_PersistentCalls.Count;
        }

        /// <summary>
        /// This stub runs only the persistent calls, and it runs each one whatever its call state.
        /// Unity's UnityEvent also runs listeners added at run time, and it skips a persistent call
        /// whose state is Off.
        /// </summary>
        protected void InvokePersistent(object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                call.Invoke(args);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void Invoke()
        {
            InvokePersistent(new object[0]);
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
        }
    }
}

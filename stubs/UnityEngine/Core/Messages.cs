// Stand-in for UnityEngine (engine not on this machine): script messages found by name through reflection, any access.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, Type), MethodInfo> s_Cache = new Dictionary<(Type, string, Type), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, object value)
        {
            var key = (type, name, value?.GetType());
            if (s_Cache.TryGetValue(key, out MethodInfo found)) return found;
            MethodInfo zero = null, one = null;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Declared))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0) zero ??= m;
                    else if (ps.Length == 1 && one == null && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) one = m;
                }
            found = value == null ? zero ?? one : one ?? zero;
            s_Cache[key] = found;
            return found;
        }

        internal static bool HasFrameMessage(Type t) => Find(t, "Update", null) != null || Find(t, "LateUpdate", null) != null || Find(t, "FixedUpdate", null) != null || Find(t, "OnGUI", null) != null;

        internal static object Invoke(MethodInfo m, object target, object value)
        {
            try
            {
                object r = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 1 ? new[] { value } : null, null);
                // Any message that returns an IEnumerator starts a coroutine here. Unity starts
                // coroutines only for messages such as Start, and reports an error for an Update
                // that is a coroutine.
                if (r is IEnumerator e && target is MonoBehaviour mb) Coroutines.Start(mb, e, null);
                return r;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        internal static void Call(object target, string name)
        {
            MethodInfo m = Find(target.GetType(), name, null);
            if (m != null && m.GetParameters().Length == 0) Invoke(m, target, null);
        }

        internal static void Send(IEnumerable<GameObject> targets, string name, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (GameObject go in targets)
            {
                if (go.m_Destroyed) continue;
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c is not MonoBehaviour || c.m_Destroyed) continue;
                    MethodInfo m = Find(c.GetType(), name, value);
                    if (m == null) continue;
                    received = true;
                    Invoke(m, c, value);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
        }
    }
}

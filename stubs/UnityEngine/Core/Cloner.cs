// Stand-in for UnityEngine (engine not on this machine): Instantiate, a deep clone of a GameObject tree with references remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Instantiate builds a matching tree of new GameObjects and components for the source's whole
    /// hierarchy, recording each original against its copy in one map, then copies fields by
    /// reflection through that map so references inside the tree point at the copies and references
    /// outside it stay shared; the new objects are then listed with the host and reconciled through
    /// EngineHost.Refresh.
    /// </summary>
    internal static class Cloner
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_Plain = new Dictionary<Type, bool>();

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion rotation)
        {
            if (original is null || original.m_Destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject src = original as GameObject ?? (original as Component)?.m_GameObject;
            if (src is null)
            {
                var copy = (Object)New(original.GetType());
                copy.m_Id = Object.NextId();
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.m_Name = original.m_Name + "(Clone)";
                return copy;
            }
            var nodes = new List<GameObject>();
            GameObject root = Tree(src, map, nodes);
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            root.m_Name = src.m_Name + "(Clone)";
            Transform rt = root.m_Transform, st = src.m_Transform;
            if (parent is null && !position.HasValue)
            {
                rt.m_LocalPosition = st.position;
                rt.m_LocalRotation = st.rotation;
            }
            if (parent is not null)
            {
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
                if (!position.HasValue && worldSpace)
                {
                    rt.position = st.position;
                    rt.rotation = st.rotation;
                }
            }
            if (position.HasValue)
            {
                rt.position = position.Value;
                rt.rotation = rotation;
            }
            foreach (GameObject g in nodes)
            {
                g.m_Asset = false;
                EngineHost.s_Objects.Add(g);
            }
            EngineHost.Refresh(root);
            return (Object)map[original];
        }

        static GameObject Tree(GameObject s, Dictionary<object, object> map, List<GameObject> nodes)
        {
            var g = new GameObject(s.m_Name, false, s.m_Transform.GetType()) { m_Asset = true, m_Active = s.m_Active, layer = s.layer, tag = s.tag };
            nodes.Add(g);
            map[s] = g;
            Transform t = g.m_Transform, o = s.m_Transform;
            map[o] = t;
            t.m_LocalPosition = o.m_LocalPosition;
            t.m_LocalRotation = o.m_LocalRotation;
            t.m_LocalScale = o.m_LocalScale;
            foreach (Component c in s.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component n = g.Create(c.GetType());
                g.m_Components.Add(n);
                map[c] = n;
            }
            foreach (Transform ch in o.m_Children)
            {
                Transform n = Tree(ch.m_GameObject, map, nodes).m_Transform;
                n.m_Parent = t;
                t.m_Children.Add(n);
            }
            return g;
        }

        static object New(Type t)
        {
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        static bool Core(Type t) => t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(ScriptableObject);

        static bool AllFields(Type t) => t.Assembly == typeof(Cloner).Assembly || t.Assembly == typeof(object).Assembly;

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.Assembly == typeof(object).Assembly || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.Assembly == typeof(Cloner).Assembly || t.IsSerializable;
        }

        static FieldInfo[] Fields(Type type)
        {
            if (s_Fields.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && !Core(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Declared))
                    if (AllFields(t) || !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType))
                        list.Add(f);
            return s_Fields[type] = list.ToArray();
        }

        static bool Plain(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t.IsPointer) return true;
            if (!t.IsValueType) return false;
            if (s_Plain.TryGetValue(t, out bool plain)) return plain;
            s_Plain[t] = true;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!Plain(f.FieldType)) return s_Plain[t] = false;
            return true;
        }

        static void CopyFields(object s, object d, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Fields(s.GetType())) f.SetValue(d, Copy(f.GetValue(s), map));
            if (s is Behaviour b) ((Behaviour)d).m_Enabled = b.m_Enabled;
        }

        static object Copy(object v, Dictionary<object, object> map)
        {
            // A null plain-class field stays null here, whereas Unity's serializer fills such a
            // field with a new instance.
            if (v is null) return null;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            Type t = v.GetType();
            if (v is string || Plain(t) || v is Delegate || v is MemberInfo || v is Assembly) return v;
            if (t.IsValueType)
            {
                foreach (FieldInfo f in Fields(t)) f.SetValue(v, Copy(f.GetValue(v), map));
                return v;
            }
            // A plain object or list reached through several fields becomes one shared copy here;
            // Unity's serializer stores such objects inline, so each field gets its own copy.
            if (map.TryGetValue(v, out object done)) return done;
            if (v is Array a)
            {
                var n = (Array)a.Clone();
                map[v] = n;
                if (a.Rank == 1 && !Plain(t.GetElementType()))
                    for (int i = 0; i < n.Length; i++) n.SetValue(Copy(a.GetValue(i), map), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)v;
                var n = (IList)Activator.CreateInstance(t, src.Count);
                map[v] = n;
                foreach (object item in src) n.Add(Copy(item, map));
                return n;
            }
            object c = AllFields(t) ? RuntimeHelpers.GetUninitializedObject(t) : New(t);
            map[v] = c;
            foreach (FieldInfo f in Fields(t)) f.SetValue(c, Copy(f.GetValue(v), map));
            return c;
        }
    }
}

// Stand-in for UnityEngine (engine not on this machine): GameObject with components, activation, tags and messages.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_Active = true;
        internal bool m_Asset;
        internal bool m_DontDestroy;
        int m_Layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool register, Type transformType = null)
        {
            m_Name = name ?? "";
            m_Transform = (Transform)Create(transformType ?? typeof(Transform));
            m_Components.Add(m_Transform);
            if (register) EngineHost.s_Objects.Add(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted here, and CompareTag only compares text, whereas Unity throws
        /// when a tag that is not defined in the project is assigned, and logs an error when
        /// CompareTag gets one.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string tag) => this.tag == tag;

        public int layer
        {
            get { return m_Layer; }
            // Values outside 0 to 31 are masked here, so 33 becomes 1 and -1 becomes 31, whereas
            // Unity logs an error for a layer outside that range.
            set { m_Layer = value & 31; }
        }

        public bool activeSelf => m_Active;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t is not null; t = t.m_Parent)
                    if (!t.m_GameObject.m_Active || t.m_GameObject.m_Asset) return false;
                return true;
            }
        }

        internal bool ActiveChain()
        {
            for (Transform t = m_Transform; t is not null; t = t.m_Parent)
                if (!t.m_GameObject.m_Active) return false;
            return true;
        }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            m_Active = value;
            EngineHost.Refresh(this);
        }

        public void SetActiveRecursively(bool state)
        {
            foreach (Transform t in GetComponentsInChildren<Transform>(true)) t.m_GameObject.m_Active = state;
            EngineHost.Refresh(this);
        }

        internal Component Create(Type type)
        {
            var c = (Component)RuntimeHelpers.GetUninitializedObject(type);
            c.m_GameObject = this;
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            ctor.Invoke(c, null);
            return c;
        }

        internal Component AddQuiet(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(m_Transform)) return m_Transform;
                Transform old = m_Transform, t = (Transform)Create(type);
                t.m_LocalPosition = old.m_LocalPosition;
                t.m_LocalRotation = old.m_LocalRotation;
                t.m_LocalScale = old.m_LocalScale;
                t.m_Parent = old.m_Parent;
                if (old.m_Parent is not null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = t;
                t.m_Children.AddRange(old.m_Children);
                foreach (Transform ch in t.m_Children) ch.m_Parent = t;
                m_Components[0] = m_Transform = t;
                old.m_Destroyed = true;
                return t;
            }
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (req != null && GetComponent(req) is null) AddQuiet(req);
            if (type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent: cannot add " + type);
                return null;
            }
            Component c = Create(type);
            m_Components.Add(c);
            return c;
        }

        public Component AddComponent(Type componentType)
        {
            int before = m_Components.Count;
            Component c = AddQuiet(componentType);
            for (int i = before; i < m_Components.Count; i++) EngineHost.Reconcile(m_Components[i]);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
                if (c.GetType().Name == type || c.GetType().FullName == type) return c;
            return null;
        }

        public Component[] GetComponents(Type type) => m_Components.FindAll(type.IsInstanceOfType).ToArray();
        public T[] GetComponents<T>() => m_Components.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray();

        internal void Collect(Type type, bool includeInactive, List<Component> into, bool first)
        {
            if (!includeInactive && !m_Active) return;
            foreach (Component c in m_Components)
            {
                if (!type.IsInstanceOfType(c)) continue;
                into.Add(c);
                if (first) return;
            }
            foreach (Transform ch in m_Transform.m_Children.ToArray())
            {
                ch.m_GameObject.Collect(type, includeInactive, into, first);
                if (first && into.Count > 0) return;
            }
        }

        List<Component> InChildren(Type type, bool includeInactive, bool first)
        {
            var list = new List<Component>();
            if (includeInactive || ActiveChain()) Collect(type, includeInactive, list, first);
            return list;
        }

        List<Component> InParent(Type type, bool includeInactive, bool first)
        {
            var list = new List<Component>();
            for (Transform t = m_Transform; t is not null && !(first && list.Count > 0); t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.ActiveChain()) continue;
                foreach (Component c in t.m_GameObject.m_Components)
                    if (type.IsInstanceOfType(c)) list.Add(c);
            }
            return list;
        }

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) => InChildren(type, includeInactive, true).Find(c => true);
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => InChildren(type, includeInactive, false).ToArray();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren(typeof(T), includeInactive, false).ConvertAll(c => (T)(object)c).ToArray();
        public Component GetComponentInParent(Type type) => InParent(type, false, true).Find(c => true);
        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => InParent(typeof(T), includeInactive, false).ConvertAll(c => (T)(object)c).ToArray();

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => Messages.Send(new[] { this }, methodName, value, options);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            var list = new List<GameObject>();
            for (Transform t = m_Transform; t is not null; t = t.m_Parent) list.Add(t.m_GameObject);
            Messages.Send(list, methodName, value, options);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);

        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            Messages.Send(Array.ConvertAll(GetComponentsInChildren<Transform>(true), t => t.m_GameObject), methodName, value, options);
        }

        public static GameObject Find(string name)
        {
            bool path = name.Contains('/');
            foreach (GameObject go in EngineHost.s_Objects)
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                if (!path ? go.m_Name == name : name.StartsWith("/") ? PathOf(go) == name : PathOf(go).EndsWith("/" + name)) return go;
            }
            return null;
        }

        static string PathOf(GameObject go)
        {
            string p = "";
            for (Transform t = go.m_Transform; t is not null; t = t.m_Parent) p = "/" + t.m_GameObject.m_Name + p;
            return p;
        }

        /// <summary>
        /// A tag that is not defined simply matches nothing here and gives an empty array, unlike
        /// Unity, which throws a UnityException for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EngineHost.s_Objects.FindAll(g => !g.m_Destroyed && g.tag == tag && g.activeInHierarchy).ToArray();

        public static GameObject FindWithTag(string tag)
        {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var mesh = Primitives.Build(type);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                default: go.AddComponent<MeshCollider>().sharedMesh = mesh; break;
            }
            return go;
        }
    }
}

// Stand-in for UnityEngine (engine not on this machine): Resources reads Resources/<path>.<ext> beside the binaries; prefabs are plain JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] m_Bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes, string name) { m_Bytes = bytes; this.name = name; }

        public byte[] bytes => (byte[])m_Bytes.Clone();
        public string text => new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true).ReadToEnd();
        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly string[] s_TextExt = { ".txt", ".xml", ".bytes", ".json", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        internal static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance;
            string[] parts = path.Replace('\\', '/').Trim('/').Split('/');
            string dir = Root;
            for (int i = 0; i < parts.Length - 1 && dir != null; i++) dir = Entry(dir, parts[i]);
            string file = null;
            if (dir != null)
            {
                string[] files = Directory.GetFiles(dir).Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), parts[^1], StringComparison.OrdinalIgnoreCase)).OrderBy(f => Path.GetFileNameWithoutExtension(f) == parts[^1] ? 0 : 1).ToArray();
                file = files.FirstOrDefault(f => Fits(f, type));
            }
            // A missing file gives null in Unity, but here it often does not. For a concrete type
            // that is not Object, GameObject or TextAsset, Placeholder builds a blank instance
            // named after the last path part and caches it per path and type, so later loads
            // return that same object. For a Component type defined in this assembly, it builds a
            // hidden asset GameObject that carries the component.
            return file != null ? FromFile(file, type) : Placeholder(path, type);
        }

        static string Entry(string dir, string name)
        {
            string exact = Path.Combine(dir, name);
            if (Directory.Exists(exact)) return exact;
            if (!Directory.Exists(dir)) return null;
            return Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), name, StringComparison.OrdinalIgnoreCase));
        }

        static bool Prefab(Type t) => t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) || t.IsInterface;

        static bool Fits(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (ext == ".prefab") return Prefab(type) || type == typeof(Object);
            return s_TextExt.Contains(ext) && type.IsAssignableFrom(typeof(TextAsset));
        }

        static Object FromFile(string file, Type type)
        {
            if (!s_Cache.TryGetValue(file, out Object asset))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                asset = file.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase) ? Prefabs.Build(file) : new TextAsset(File.ReadAllBytes(file), name);
                s_Cache[file] = asset;
            }
            if (asset is GameObject go && type != typeof(GameObject) && type != typeof(Object)) return go.GetComponent(type);
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        static Object Placeholder(string path, Type type)
        {
            string key = path + "|" + type.FullName, name = Path.GetFileName(path);
            if (s_Cache.TryGetValue(key, out Object asset)) return asset;
            if (type.IsAbstract || type == typeof(Object) || type == typeof(GameObject) || type == typeof(TextAsset)) return null;
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.Assembly != typeof(Resources).Assembly) return null;
                var go = new GameObject(name, false) { m_Asset = true };
                asset = go.AddQuiet(type);
            }
            else
            {
                asset = Blank(type);
                asset.name = name;
            }
            return s_Cache[key] = asset;
        }

        static Object Blank(Type type)
        {
            foreach (ConstructorInfo c in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(c => c.GetParameters().Length))
            {
                try
                {
                    return (Object)c.Invoke(c.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
                }
                catch (TargetInvocationException)
                {
                }
            }
            var o = (Object)RuntimeHelpers.GetUninitializedObject(type);
            o.m_Id = Object.NextId();
            return o;
        }

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string dir = Root;
            foreach (string part in path.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries))
                if ((dir = dir == null ? null : Entry(dir, part)) == null) return new Object[0];
            var found = new List<Object>();
            foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                if (Fits(f, systemTypeInstance) && FromFile(f, systemTypeInstance) is Object o) found.Add(o);
            return found.ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded here and the returned operation is already finished, unlike
            // Unity, which frees unreferenced assets over time. Everything in the Resources cache
            // stays loaded.
            var op = new AsyncOperation();
            op.Finish();
            return op;
        }
    }

    internal static class Prefabs
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        internal static GameObject Build(string file)
        {
            var opts = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), opts);
            var fields = new List<(object target, JsonElement values)>();
            GameObject root = Node(doc.RootElement, null, fields);
            foreach (var (target, values) in fields)
                foreach (JsonProperty p in values.EnumerateObject()) Set(target, p.Name, p.Value, root);
            return root;
        }

        static GameObject Node(JsonElement e, Transform parent, List<(object, JsonElement)> fields)
        {
            var go = new GameObject(e.TryGetProperty("name", out JsonElement n) ? n.GetString() : "GameObject", false) { m_Asset = true };
            if (e.TryGetProperty("layer", out JsonElement l)) go.layer = l.ValueKind == JsonValueKind.String ? LayerMask.NameToLayer(l.GetString()) : l.GetInt32();
            if (e.TryGetProperty("tag", out JsonElement t)) go.tag = t.GetString();
            if (e.TryGetProperty("active", out JsonElement a)) go.m_Active = a.GetBoolean();
            if (parent is not null)
            {
                go.m_Transform.m_Parent = parent;
                parent.m_Children.Add(go.m_Transform);
            }
            if (e.TryGetProperty("components", out JsonElement comps))
                foreach (JsonElement c in comps.EnumerateArray())
                {
                    Type type = TypeOf(c.GetProperty("type").GetString());
                    Component comp = type == null ? null : go.AddQuiet(type);
                    if (comp is null) Debug.LogError("Prefab: no component type " + c.GetProperty("type").GetString());
                    else if (c.TryGetProperty("fields", out JsonElement f)) fields.Add((comp, f));
                }
            if (e.TryGetProperty("children", out JsonElement kids))
                foreach (JsonElement k in kids.EnumerateArray()) Node(k, go.m_Transform, fields);
            return go;
        }

        internal static Type TypeOf(string name)
        {
            if (s_Types.TryGetValue(name, out Type t)) return t;
            t = Type.GetType(name);
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                t ??= asm.GetType(name);
            if (t != null) s_Types[name] = t;
            return t;
        }

        static void Set(object target, string name, JsonElement value, GameObject root)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Any | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, Value(value, f.FieldType, root));
                    return;
                }
                PropertyInfo p = t.GetProperty(name, Any | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite)
                {
                    p.SetValue(target, Value(value, p.PropertyType, root));
                    return;
                }
            }
            Debug.LogWarning("Prefab: " + target.GetType() + " has no member " + name);
        }

        static object Value(JsonElement v, Type t, GameObject root)
        {
            if (v.ValueKind == JsonValueKind.Null) return null;
            if (Nullable.GetUnderlyingType(t) is Type inner) t = inner;
            if (typeof(Object).IsAssignableFrom(t))
            {
                string s = v.GetString();
                return s.StartsWith("@") ? Ref(root, s.Substring(1), t) : Resources.Load(s, t);
            }
            if (t == typeof(string)) return v.GetString();
            if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
            if (t == typeof(bool)) return v.GetBoolean();
            if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
            if (t.IsArray)
            {
                Array a = Array.CreateInstance(t.GetElementType(), v.GetArrayLength());
                int i = 0;
                foreach (JsonElement item in v.EnumerateArray()) a.SetValue(Value(item, t.GetElementType(), root), i++);
                return a;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (JsonElement item in v.EnumerateArray()) list.Add(Value(item, t.GetGenericArguments()[0], root));
                return list;
            }
            object o = Activator.CreateInstance(t, true);
            if (v.ValueKind == JsonValueKind.Array)
            {
                FieldInfo[] fs = t.GetFields(BindingFlags.Instance | BindingFlags.Public);
                int i = 0;
                foreach (JsonElement item in v.EnumerateArray()) fs[i].SetValue(o, Value(item, fs[i++].FieldType, root));
            }
            else
                foreach (JsonProperty p in v.EnumerateObject()) Set(o, p.Name, p.Value, root);
            return o;
        }

        static Object Ref(GameObject root, string path, Type t)
        {
            string typeName = null;
            int colon = path.IndexOf(':');
            if (colon >= 0)
            {
                typeName = path.Substring(colon + 1);
                path = path.Substring(0, colon);
            }
            Transform node = path.Trim('/').Length == 0 ? root.m_Transform : root.m_Transform.Find(path.Trim('/'));
            if (node is null)
            {
                Debug.LogError("Prefab: no child " + path + " under " + root.name);
                return null;
            }
            GameObject go = node.m_GameObject;
            if (typeName != null)
                return go.m_Components.Find(c => c.GetType().Name == typeName || c.GetType().FullName == typeName);
            if (t.IsInstanceOfType(go)) return go;
            return go.GetComponent(t);
        }
    }
}

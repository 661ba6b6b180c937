// Stand-in for Unity Serializer (asset not on this machine): UnitySerializer, objects to bytes and back by their serializable members (JSON through System.Text.Json).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using UnityEngine;

namespace Serialization
{
    public static class UnitySerializer
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private static readonly Dictionary<Type, MemberInfo[]> members = new Dictionary<Type, MemberInfo[]>();
        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        public static byte[] Serialize(object value)
        {
            return JsonSerializer.SerializeToUtf8Bytes(new Writer(null).Write(value, typeof(object)), Options);
        }

        public static T Deserialize<T>(byte[] data)
        {
            return (T)new Reader(null).Read(JsonNode.Parse(data), typeof(T), null);
        }

        internal static string Text(JsonNode node)
        {
            return node == null ? "null" : node.ToJsonString(Options);
        }

        internal static Type FindType(string name)
        {
            if (!types.TryGetValue(name, out Type t))
            {
                t = types[name] = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(x => x != null);
            }
            return t;
        }

        private static bool IsEngine(Type t)
        {
            return t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
        }

        private static bool Simple(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || (t.IsValueType && IsEngine(t));
        }

        // Own types: public or [SerializeField] fields and public read-write properties, less
        // [DoNotSerialize] and [NonSerialized]. Engine structs and classes: all their fields.
        // Engine parts of components: read-write properties of simple types (enabled, sizes, ...).
        internal static MemberInfo[] Members(Type type)
        {
            if (members.TryGetValue(type, out MemberInfo[] found))
            {
                return found;
            }
            List<MemberInfo> list = new List<MemberInfo>();
            const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                bool engine = IsEngine(t);
                bool engineObject = engine && typeof(UnityEngine.Object).IsAssignableFrom(t);
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    bool wanted = engine ? !engineObject : f.IsPublic || f.IsDefined(typeof(SerializeField), true);
                    if (wanted && !f.IsInitOnly && !f.IsDefined(typeof(DoNotSerializeAttribute), true) && !f.IsNotSerialized)
                    {
                        list.Add(f);
                    }
                }
                if ((engine && !engineObject) || t == typeof(UnityEngine.Object) || t == typeof(Component))
                {
                    continue;
                }
                foreach (PropertyInfo p in t.GetProperties(Flags))
                {
                    if (p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0
                        && !p.IsDefined(typeof(DoNotSerializeAttribute), true) && (!engine || Simple(p.PropertyType)))
                    {
                        list.Add(p);
                    }
                }
            }
            return members[type] = list.ToArray();
        }

        internal static Type TypeOf(MemberInfo m)
        {
            return m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;
        }

        internal static object Get(MemberInfo m, object target)
        {
            return m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target);
        }

        private static Type[] Args(Type t, Type generic)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == generic ? t.GetGenericArguments() : null;
        }

        // Thrown for a value that cannot be saved (a delegate, an object outside the stored
        // ones); the member holding it is then left out and keeps its value on load.
        internal class Skip : Exception
        {
        }

        internal class Writer
        {
            private readonly Func<UnityEngine.Object, JsonNode> reference;
            private readonly Dictionary<object, int> seen = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
            private readonly List<object> order = new List<object>();

            public Writer(Func<UnityEngine.Object, JsonNode> reference)
            {
                this.reference = reference;
            }

            public JsonObject WriteMembers(object value)
            {
                JsonObject o = new JsonObject();
                foreach (MemberInfo m in Members(value.GetType()))
                {
                    int before = order.Count;
                    try
                    {
                        o[m.Name] = Write(Get(m, value), TypeOf(m));
                    }
                    catch (Exception)
                    {
                        // Objects first met inside a member left out must not be referred to later.
                        for (; order.Count > before; order.RemoveAt(order.Count - 1))
                        {
                            seen.Remove(order[order.Count - 1]);
                        }
                    }
                }
                return o;
            }

            public JsonNode Write(object value, Type declared)
            {
                if (value == null || (value is UnityEngine.Object u && u == null))
                {
                    return null;
                }
                if (value is UnityEngine.Object uo)
                {
                    return reference != null ? reference(uo) : throw new Skip();
                }
                Type t = value.GetType();
                if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
                {
                    return JsonSerializer.SerializeToNode(t.IsEnum ? value.ToString() : value, Options);
                }
                if (typeof(Delegate).IsAssignableFrom(t) || typeof(Type).IsAssignableFrom(t) || t.IsPointer || t == typeof(IntPtr))
                {
                    throw new Skip();
                }
                if (value is Array a)
                {
                    JsonArray items = new JsonArray();
                    foreach (object e in a)
                    {
                        items.Add(Write(e, t.GetElementType()));
                    }
                    if (a.Rank == 1)
                    {
                        return items;
                    }
                    return new JsonObject { ["$dims"] = new JsonArray(Enumerable.Range(0, a.Rank).Select(i => (JsonNode)a.GetLength(i)).ToArray()), ["$v"] = items };
                }
                Type[] dict = Args(t, typeof(Dictionary<,>));
                if (dict != null)
                {
                    JsonArray pairs = new JsonArray();
                    foreach (DictionaryEntry e in (IDictionary)value)
                    {
                        pairs.Add(new JsonArray(Write(e.Key, dict[0]), Write(e.Value, dict[1])));
                    }
                    return pairs;
                }
                Type[] list = Args(t, typeof(List<>));
                if (list != null)
                {
                    return new JsonArray(((IList)value).Cast<object>().Select(e => Write(e, list[0])).ToArray());
                }
                if (!t.IsValueType)
                {
                    if (seen.TryGetValue(value, out int id))
                    {
                        return new JsonObject { ["$ref"] = id };
                    }
                    order.Add(value);
                    seen[value] = order.Count;
                }
                JsonObject o = WriteMembers(value);
                if (!t.IsValueType)
                {
                    o["$id"] = seen[value];
                }
                if (t != declared)
                {
                    o["$type"] = t.FullName;
                }
                return o;
            }
        }

        internal class Reader
        {
            private readonly Func<JsonObject, UnityEngine.Object> resolve;
            private readonly Dictionary<int, object> seen = new Dictionary<int, object>();

            public Reader(Func<JsonObject, UnityEngine.Object> resolve)
            {
                this.resolve = resolve;
            }

            // Members missing from the data keep their values.
            public void ReadMembers(object target, JsonObject o)
            {
                foreach (MemberInfo m in Members(target.GetType()))
                {
                    if (!o.TryGetPropertyValue(m.Name, out JsonNode node))
                    {
                        continue;
                    }
                    try
                    {
                        Type t = TypeOf(m);
                        object value = Read(node, t, t.IsValueType ? null : Get(m, target));
                        if (m is FieldInfo f)
                        {
                            f.SetValue(target, value);
                        }
                        else
                        {
                            ((PropertyInfo)m).SetValue(target, value);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            public object Read(JsonNode node, Type type, object existing)
            {
                if (node == null)
                {
                    return null;
                }
                type = Nullable.GetUnderlyingType(type) ?? type;
                if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                {
                    UnityEngine.Object u = resolve != null ? resolve((JsonObject)node) : null;
                    return type.IsInstanceOfType(u) ? u : null;
                }
                if (type.IsEnum)
                {
                    return Enum.Parse(type, node.GetValue<string>());
                }
                if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal))
                {
                    return node.Deserialize(type, Options);
                }
                if (type.IsArray)
                {
                    Type e = type.GetElementType();
                    JsonArray items = node as JsonArray ?? (JsonArray)node["$v"];
                    int[] dims = node is JsonArray ? new[] { items.Count } : node["$dims"].AsArray().Select(d => d.GetValue<int>()).ToArray();
                    Array a = Array.CreateInstance(e, dims);
                    int[] index = new int[dims.Length];
                    foreach (JsonNode item in items)
                    {
                        a.SetValue(Read(item, e, null), index);
                        for (int k = dims.Length - 1; k >= 0 && ++index[k] == dims[k]; k--)
                        {
                            index[k] = 0;
                        }
                    }
                    return a;
                }
                Type[] dict = Args(type, typeof(Dictionary<,>));
                if (dict != null)
                {
                    IDictionary d = (IDictionary)Activator.CreateInstance(type);
                    foreach (JsonNode pair in node.AsArray())
                    {
                        d[Read(pair[0], dict[0], null)] = Read(pair[1], dict[1], null);
                    }
                    return d;
                }
                Type[] list = Args(type, typeof(List<>));
                if (list != null)
                {
                    IList l = (IList)Activator.CreateInstance(type);
                    foreach (JsonNode item in node.AsArray())
                    {
                        l.Add(Read(item, list[0], null));
                    }
                    return l;
                }
                JsonObject o = node.AsObject();
                if (o.TryGetPropertyValue("$ref", out JsonNode r))
                {
                    return seen[r.GetValue<int>()];
                }
                if (o.TryGetPropertyValue("$type", out JsonNode tn))
                {
                    type = FindType(tn.GetValue<string>()) ?? type;
                }
                object target = existing != null && existing.GetType() == type ? existing : Create(type);
                if (o.TryGetPropertyValue("$id", out JsonNode id))
                {
                    seen[id.GetValue<int>()] = target;
                }
                ReadMembers(target, o);
                return target;
            }

            private static object Create(Type type)
            {
                ConstructorInfo c = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                return c != null ? c.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
            }
        }
    }
}

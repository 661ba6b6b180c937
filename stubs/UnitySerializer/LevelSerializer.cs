// Stand-in for Unity Serializer (asset not on this machine): LevelSerializer saves the stored objects to bytes, LevelLoader rebuilds them and sends OnDeserialized.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Serialization;
using UnityEngine;

public static class LevelSerializer
{
    public static bool IsDeserializing { get; internal set; }
    public static bool IsSuspended { get; set; }

    public class LevelData
    {
        public string Root;
        public List<StoredObject> Objects = new List<StoredObject>();
    }

    // Parent is the Id of the nearest stored ancestor and Path leads from it (from the scene
    // root when Parent is null) to the object's parent.
    public class StoredObject
    {
        public string Id;
        public string Parent;
        public string Path;
        public string Name;
        public string Tag;
        public int Layer;
        public bool Active;
        public bool Store;
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Scale;
        public List<StoredComponent> Components = new List<StoredComponent>();
    }

    public class StoredComponent
    {
        public string Type;
        public string Data;
    }

    // id names a stored object: only it and the stored objects under it are saved. With no such
    // object the whole level is.
    public static byte[] SerializeLevel(bool urgent, string id)
    {
        Dictionary<string, UniqueIdentifier> live = UniqueIdentifier.Live();
        live.TryGetValue(id ?? "", out UniqueIdentifier root);
        LevelData data = new LevelData { Root = root != null ? id : null };
        UnitySerializer.Writer writer = new UnitySerializer.Writer(Reference);
        IEnumerable<UniqueIdentifier> stored = live.Values.Where(u => root == null || Under(u.transform, root.transform)).GroupBy(u => u.gameObject).Select(g => g.First());
        foreach (UniqueIdentifier u in stored.OrderBy(u => Depth(u.transform)).ThenBy(u => u.Id, StringComparer.Ordinal))
        {
            Transform t = u.transform;
            StoredObject o = new StoredObject { Id = u.Id, Name = u.name, Tag = u.tag, Layer = u.gameObject.layer, Active = u.gameObject.activeSelf, Store = u is StoreInformation };
            o.Position = t.localPosition;
            o.Rotation = t.localRotation;
            o.Scale = t.localScale;
            if (t.parent != null)
            {
                o.Parent = Owner(t.parent, out o.Path)?.Id;
            }
            foreach (Component c in o.Store ? u.GetComponents<Component>() : new Component[0])
            {
                if (!(c is Transform))
                {
                    o.Components.Add(new StoredComponent { Type = c.GetType().FullName, Data = UnitySerializer.Text(writer.WriteMembers(c)) });
                }
            }
            data.Objects.Add(o);
        }
        return UnitySerializer.Serialize(data);
    }

    internal static bool Under(Transform t, Transform root)
    {
        for (; t != null; t = t.parent)
        {
            if (t == root)
            {
                return true;
            }
        }
        return false;
    }

    private static int Depth(Transform t)
    {
        int depth = 0;
        for (; t.parent != null; t = t.parent)
        {
            depth++;
        }
        return depth;
    }

    private static UniqueIdentifier Owner(Transform t, out string path)
    {
        path = "";
        for (; t != null; t = t.parent)
        {
            UniqueIdentifier u = t.GetComponent<UniqueIdentifier>();
            if (u != null)
            {
                return u;
            }
            path = path.Length == 0 ? t.name : t.name + "/" + path;
        }
        return null;
    }

    internal static Transform Find(Transform t, string path)
    {
        return string.IsNullOrEmpty(path) ? t : t.Find(path);
    }

    // Objects under a stored one are saved by where they are; others cannot be, and a member
    // holding one is left out.
    private static JsonNode Reference(UnityEngine.Object target)
    {
        GameObject go = target as GameObject ?? (target as Component)?.gameObject;
        string path = null;
        UniqueIdentifier owner = go != null ? Owner(go.transform, out path) : null;
        if (owner == null)
        {
            throw new UnitySerializer.Skip();
        }
        JsonObject r = new JsonObject { ["o"] = owner.Id, ["p"] = path };
        if (target is Component c)
        {
            r["c"] = c.GetType().FullName;
            r["i"] = Array.IndexOf(go.GetComponents(c.GetType()), c);
        }
        return r;
    }
}

public class LevelLoader : MonoBehaviour
{
    public bool showGUI = true;
    public bool DontDelete;
    public LevelSerializer.LevelData Data;
    private Dictionary<string, UniqueIdentifier> live;

    // Stored objects missing from the scene are created; unless DontDelete, stored objects the
    // level lacks are destroyed. Starts run (and see IsDeserializing) before OnDeserialized.
    public IEnumerator Load()
    {
        LevelSerializer.IsDeserializing = true;
        try
        {
            live = UniqueIdentifier.Live();
            live.TryGetValue(Data.Root ?? "", out UniqueIdentifier root);
            HashSet<string> ids = new HashSet<string>(Data.Objects.Select(o => o.Id));
            foreach (UniqueIdentifier u in live.Values.ToList())
            {
                if (!DontDelete && !ids.Contains(u.Id) && (Data.Root == null || (root != null && LevelSerializer.Under(u.transform, root.transform))))
                {
                    live.Remove(u.Id);
                    Destroy(u.gameObject);
                }
            }
            foreach (LevelSerializer.StoredObject o in Data.Objects.Where(o => !live.ContainsKey(o.Id)))
            {
                UniqueIdentifier u = (UniqueIdentifier)new GameObject(o.Name).AddComponent(o.Store ? typeof(StoreInformation) : typeof(UniqueIdentifier));
                u.Id = o.Id;
                live[o.Id] = u;
            }
            List<(Component, string)> fill = new List<(Component, string)>();
            foreach (LevelSerializer.StoredObject o in Data.Objects)
            {
                GameObject go = live[o.Id].gameObject;
                Place(go.transform, o);
                go.name = o.Name;
                go.tag = o.Tag;
                go.layer = o.Layer;
                HashSet<Component> taken = new HashSet<Component>();
                foreach (LevelSerializer.StoredComponent c in o.Components)
                {
                    Type type = UnitySerializer.FindType(c.Type);
                    if (type != null)
                    {
                        Component comp = go.GetComponents<Component>().FirstOrDefault(x => x.GetType() == type && !taken.Contains(x)) ?? go.AddComponent(type);
                        taken.Add(comp);
                        fill.Add((comp, c.Data));
                    }
                }
            }
            UnitySerializer.Reader reader = new UnitySerializer.Reader(Resolve);
            foreach ((Component c, string data) in fill)
            {
                reader.ReadMembers(c, JsonNode.Parse(data).AsObject());
            }
            foreach (LevelSerializer.StoredObject o in Data.Objects)
            {
                live[o.Id].gameObject.SetActive(o.Active);
            }
            yield return null;
            foreach (LevelSerializer.StoredObject o in Data.Objects)
            {
                if (live[o.Id] != null)
                {
                    live[o.Id].gameObject.SendMessage("OnDeserialized", SendMessageOptions.DontRequireReceiver);
                }
            }
            yield return null;
        }
        finally
        {
            LevelSerializer.IsDeserializing = false;
        }
        Destroy(gameObject);
    }

    private void Place(Transform t, LevelSerializer.StoredObject o)
    {
        Transform parent = null;
        if (o.Parent != null)
        {
            parent = live.TryGetValue(o.Parent, out UniqueIdentifier p) ? LevelSerializer.Find(p.transform, o.Path) : t.parent;
        }
        else if (!string.IsNullOrEmpty(o.Path))
        {
            GameObject found = GameObject.Find("/" + o.Path);
            parent = found != null ? found.transform : t.parent;
        }
        t.SetParent(parent, false);
        t.localPosition = o.Position;
        t.localRotation = o.Rotation;
        t.localScale = o.Scale;
    }

    private UnityEngine.Object Resolve(JsonObject r)
    {
        if (!live.TryGetValue((string)r["o"], out UniqueIdentifier u) || u == null)
        {
            return null;
        }
        Transform t = LevelSerializer.Find(u.transform, (string)r["p"]);
        if (t == null || r["c"] == null)
        {
            return t != null ? t.gameObject : null;
        }
        Type type = UnitySerializer.FindType((string)r["c"]);
        Component[] all = type != null ? t.GetComponents(type) : new Component[0];
        int i = (int)r["i"];
        return i >= 0 && i < all.Length ? all[i] : null;
    }
}

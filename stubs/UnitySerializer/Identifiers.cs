// Stand-in for Unity Serializer (asset not on this machine): identifiers of stored objects, DoNotSerialize, extended coroutines.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.AttributeUsage(System.AttributeTargets.All)]
public class DoNotSerializeAttribute : System.Attribute
{
}

// An object saved with its place in the scene. Without an Id set, it takes its scene path (with
// #2, #3 ... for namesakes), so objects the host builds keep their Id from run to run.
public class UniqueIdentifier : MonoBehaviour
{
    private static readonly Dictionary<string, UniqueIdentifier> all = new Dictionary<string, UniqueIdentifier>();
    private string id;

    [DoNotSerialize]
    public string Id
    {
        get
        {
            if (string.IsNullOrEmpty(id))
            {
                Id = PathId();
            }
            return id;
        }
        set
        {
            if (!string.IsNullOrEmpty(id) && all.TryGetValue(id, out UniqueIdentifier o) && o == this)
            {
                all.Remove(id);
            }
            id = value;
            all[id] = this;
        }
    }

    internal static Dictionary<string, UniqueIdentifier> Live()
    {
        foreach (UniqueIdentifier u in FindObjectsOfType<UniqueIdentifier>())
        {
            _ = u.Id;
        }
        return all.Where(p => p.Value != null && p.Value.id == p.Key).ToDictionary(p => p.Key, p => p.Value);
    }

    private string PathId()
    {
        string path = "";
        for (Transform t = transform; t != null; t = t.parent)
        {
            path = "/" + t.name + path;
        }
        string candidate = path;
        for (int n = 2; all.TryGetValue(candidate, out UniqueIdentifier o) && o != null && o != this; n++)
        {
            candidate = path + "#" + n;
        }
        return candidate;
    }

    // A copy made by Instantiate carries its original's Id and takes a new one.
    private void Awake()
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }
        if (all.TryGetValue(id, out UniqueIdentifier o) && o != null && o != this)
        {
            id = null;
        }
        else
        {
            all[id] = this;
        }
    }

    private void Start()
    {
        _ = Id;
    }

    private void OnDestroy()
    {
        if (!string.IsNullOrEmpty(id) && all.TryGetValue(id, out UniqueIdentifier o) && o == this)
        {
            all.Remove(id);
        }
    }
}

// A stored object whose components' serializable members are saved as well.
public class StoreInformation : UniqueIdentifier
{
}

public class RadicalRoutineHelper : MonoBehaviour
{
}

public static class RadicalRoutineExtensions
{
    public static Coroutine StartExtendedCoroutine(this GameObject gameObject, IEnumerator routine)
    {
        RadicalRoutineHelper helper = gameObject.GetComponent<RadicalRoutineHelper>();
        if (helper == null)
        {
            helper = gameObject.AddComponent<RadicalRoutineHelper>();
        }
        return helper.StartCoroutine(routine);
    }
}

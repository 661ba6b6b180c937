/*
 * Keeps a static registry per container name, so that an object enabled within
 * MinDistanceFromOtherObject of an object already registered in the same container is not
 * registered and switches off its linked audio source, behaviour and GameObject. OnEnable tries to
 * register and applies the result to those links. OnDisable unregisters, and a container left
 * empty is dropped from the dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisableTooCloseObjects : MonoBehaviour
{
    /// <summary>
    /// Because the registry is static, one dictionary is shared by every instance, and entries
    /// leave it only through RemoveObject.
    /// </summary>
    public static Dictionary<string, List<DisableTooCloseObjects>> Objects = new Dictionary<string, List<DisableTooCloseObjects>>();

    public string ContainerName = string.Empty;
    public float MinDistanceFromOtherObject = 5f;

    public Transform CTransform;

    public AudioSource AudioToChange;
    public MonoBehaviour MonoToChange;
    public GameObject ObjToChange;

    private bool Added;

    public static bool AddObject(DisableTooCloseObjects Object)
    {
        List<DisableTooCloseObjects> list = null;
        if (!Objects.TryGetValue(Object.ContainerName, out list))
        {
            list = new List<DisableTooCloseObjects>();
            Objects.Add(Object.ContainerName, list);
        }

        for (int i = 0; i < list.Count; i++)
        {
            // Only the incoming object's own minimum distance is checked. For example, with 5 an
            // object 4 units from a registered one is refused and left out of the list.
            if (Vector3.Distance(list[i].CTransform.position, Object.CTransform.position) < Object.MinDistanceFromOtherObject)
                return false;
        }

        list.Add(Object);
        return true;
    }

    public static bool RemoveObject(DisableTooCloseObjects Object)
    {
        List<DisableTooCloseObjects> list = null;
        if (Objects.TryGetValue(Object.ContainerName, out list))
        {
            if (list.Remove(Object))
            {
                if (list.Count == 0)
                    Objects.Remove(Object.ContainerName);
                return true;
            }
        }

        return false;
    }

    private void Awake()
    {
        Added = false;
        // Awake runs before OnEnable, so CTransform is set before AddObject reads its position.
        if (CTransform == null)
            CTransform = transform;
    }

    private void OnEnable()
    {
        if (!Added)
            Added = AddObject(this);

        if (AudioToChange != null)
            AudioToChange.enabled = Added;
        if (MonoToChange != null)
            MonoToChange.enabled = Added;
        if (ObjToChange != null)
            ObjToChange.SetActive(Added);
    }

    private void OnDisable()
    {
        if (Added)
            RemoveObject(this);
        // A refused object was never added, so it skips removal but is still tried again on its
        // next enable.
        Added = false;
    }
}

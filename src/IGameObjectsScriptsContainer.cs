using TerrainEngine;
using UnityEngine;

/// <summary>
/// The spawn scripts of a spawned game object, by ScriptIndex, and where it was spawned.
/// </summary>
public class IGameObjectsScriptsContainer : MonoBehaviour
{
    public IGameObjectSpawnScript[] Scripts = new IGameObjectSpawnScript[0];
    public int ScriptsCount = -1;
    [HideInInspector]
    public GS_LODSwitcher Switcher;
    [HideInInspector]
    public GameObjectClientDatas.ClientGameObjectSpawn Spawn;
    [HideInInspector]
    public GameObjectDatas Data;
    [HideInInspector]
    public GameObjectClientDatas ClientData;
    [HideInInspector]
    public TerrainBlock Terrain;
    [HideInInspector]
    public string OriginalName = string.Empty;

    public GameObjectClientDatas GetClientData()
    {
        return ClientData;
    }

    /// <summary>
    /// Refills the slots of the scripts that sit on child objects, by their ScriptIndex, and
    /// points every script at this container.
    /// </summary>
    public void ResolveScripts()
    {
        foreach (IGameObjectSpawnScript S in GetComponentsInChildren<IGameObjectSpawnScript>(true))
        {
            if (S.ScriptIndex >= 0 && S.ScriptIndex < Scripts.Length)
                Scripts[S.ScriptIndex] = S;
        }
        for (int i = 0; i < Scripts.Length; i++)
            if (Scripts[i] != null)
                Scripts[i].Container = this;
        ScriptsCount = Scripts.Length - 1;
    }

    /// <summary>
    /// Takes the spawned object at At out of its block: its LOD switcher leaves its cell, the client
    /// slot and, with ClearData, the stored id are cleared. With Release the object goes back to its
    /// pool on the Unity thread's next pass (its scripts hearing OnRemove when CallScripts), so what
    /// the caller does with it this frame still finds it.
    /// </summary>
    public void Despawn(bool CallScripts, bool RemoveSwitcher, GameObjectClientDatas.ClientGameObjectSpawn At, bool ClearData, bool Release)
    {
        if (ClientData != null)
        {
            if (RemoveSwitcher)
                ClientData.RemoveSwitcher(At);
            ClientData.SetObject(At.x, At.y, At.z, null, null);
        }
        if (ClearData && Data != null)
            Data.SetByte(At.x, At.y, At.z, 0);
        if (Release)
        {
            GameObjectPoolRemoveAction Action = PoolManager.Pool.GetData<GameObjectPoolRemoveAction>("GameObjectPoolRemoveAction", false);
            Action.Init(-1, gameObject);
            Action.Spawned = CallScripts;
            ActionProcessor.AddToUnity(Action);
        }
    }

    /// <summary>
    /// True when the change of the voxel the object stands on removes it: the voxel is emptied.
    /// </summary>
    public virtual bool OnVoxelChange(VoxelFlush Flush)
    {
        if (Flush.ModType == VoxelModificationType.SEND_EVENTS)
            return false;
        bool Removed = Flush.NewType == 0 || Flush.NewVolume < 0.5f;
        if (Removed)
        {
            for (int i = 0; i <= ScriptsCount; i++)
                if (Scripts[i] != null)
                    Scripts[i].OnRemove(Spawn);
        }
        return Removed;
    }
}

/// <summary>
/// Objects a GameObjectProcessor places, looked up by name.
/// </summary>
public class GameObjectsContainer : MonoBehaviour
{
    public System.Collections.Generic.List<GameObjectInfo> Objects = new System.Collections.Generic.List<GameObjectInfo>();

    public GameObjectInfo GetInfo(string Name)
    {
        for (int i = 0; i < Objects.Count; i++)
            if (Objects[i].Name == Name)
                return Objects[i];
        return null;
    }
}

/// <summary>
/// Shows Prefab (a child of the spawned object) while the viewer is in range, hides it
/// otherwise.
/// </summary>
public class GS_ActiveDisable : GS_LOD
{
    public GameObject Prefab;

    public override void OnInit(TerrainBlock Terrain, Vector3 Position, float Scale, Quaternion Rotation, int SpawnIndex, int Index)
    {
        base.OnInit(Terrain, Position, Scale, Rotation, SpawnIndex, Index);
        if (Prefab != null)
            Prefab.SetActive(false);
    }

    public override void Active(GS_LODSwitcher Switcher, float Range)
    {
        base.Active(Switcher, Range);
        if (Prefab != null)
            Prefab.SetActive(true);
    }

    public override void Disable(GS_LODSwitcher Switcher)
    {
        base.Disable(Switcher);
        if (Prefab != null)
            Prefab.SetActive(false);
    }
}

/// <summary>
/// Gives the spawned object a capsule collider (Center, Radius, Height) while the viewer is in
/// range.
/// </summary>
public class GS_AddCollider : GS_LOD
{
    public Vector3 Center;
    public float Radius = 0.5f;
    public float Height = 2f;
    private CapsuleCollider Collider;

    public override void Active(GS_LODSwitcher Switcher, float Range)
    {
        base.Active(Switcher, Range);
        if (Collider == null)
        {
            Collider = gameObject.AddComponent<CapsuleCollider>();
            Collider.center = Center;
            Collider.radius = Radius;
            Collider.height = Height;
        }
        Collider.enabled = true;
    }

    public override void Disable(GS_LODSwitcher Switcher)
    {
        base.Disable(Switcher);
        if (Collider != null)
            Collider.enabled = false;
    }
}

using UnityEngine;
using TerrainEngine;

/// <summary>
/// Base of the scripts on a spawned terrain object (LOD levels, fades, batching, colliders...).
/// The defaults do nothing: OnLODUpdate and UnityUpdate return float.MaxValue (no need to be
/// called again soon). ScriptIndex is the script's slot in Container.Scripts; ParentScriptId names
/// the script it depends on.
/// </summary>
public class IGameObjectSpawnScript : MonoBehaviour
{
    public int ScriptId;
    public int ParentScriptId;
    public int ScriptIndex;
    public IGameObjectsScriptsContainer Container;

    public virtual float UnityUpdate()
    {
        return float.MaxValue;
    }

    public virtual void OnInit(TerrainBlock Terrain, Vector3 Position, float Scale, Quaternion Rotation, int SpawnIndex, int Index)
    {
    }

    public virtual void OnRemove(GameObjectClientDatas.ClientGameObjectSpawn Spawn)
    {
    }

    public virtual float OnLODUpdate(GS_LODSwitcher Switcher, float Range)
    {
        return float.MaxValue;
    }

    public virtual void Active(GS_LODSwitcher Switcher, float Range)
    {
    }

    public virtual void Disable(GS_LODSwitcher Switcher)
    {
    }
}

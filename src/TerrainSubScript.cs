/*
 * Base component for a mesh-carrying child object of a terrain script. Init registers it with its
 * parent ITerrainScript, parents it under the parent's container for ScriptHashCode, and makes
 * sure a MeshFilter and a MeshRenderer exist. Apply then writes IMeshData into the filter's shared
 * mesh and sets up the renderer. Close empties and hides it, returns the object to GameObjectPool
 * and unregisters it from the parent. Init must run before Apply or Close, because both use
 * CRenderer and Close also uses Parent.
 */
using UnityEngine;
using TerrainEngine;

public class TerrainSubScript : MonoBehaviour
{
    public static MaterialPropertyBlock Property;

    public ITerrainScript Parent;
    public MeshFilter CFilter;
    public MeshRenderer CRenderer;
    public int ScriptHashCode = 0;
    public int SubScriptHashCode = 0;
    public int Tag = 0;

    /// <summary>
    /// With Create false, a missing mesh is returned as null instead of being allocated, so the
    /// clearing paths never create an empty mesh.
    /// </summary>
    public Mesh GetMesh(bool Create = true)
    {
        Mesh Mesh = CFilter.sharedMesh;
        if (Create && Mesh == null)
        {
            CFilter.sharedMesh = Mesh = new Mesh();
        }
        return Mesh;
    }

    public virtual void Init(int ScriptHashCode, int SubScriptHashCode, IBlockProcessor Processor, ITerrainScript Parent)
    {
        this.Parent = Parent;
        this.ScriptHashCode = ScriptHashCode;
        this.SubScriptHashCode = SubScriptHashCode;
        transform.parent = Parent.GetContainer(ScriptHashCode, true).TR;
        Parent.AddSubScript(this);

        // Components already on the object are looked up first; new ones are added only when none
        // exist.
        if (CFilter == null)
        {
            CFilter = gameObject.GetComponent<MeshFilter>();
        }
        if (CRenderer == null)
        {
            CRenderer = gameObject.GetComponent<MeshRenderer>();
        }
        if (CRenderer == null)
        {
            CRenderer = gameObject.AddComponent<MeshRenderer>();
        }
        if (CFilter == null)
        {
            CFilter = gameObject.AddComponent<MeshFilter>();
        }
    }

    public virtual void Apply(IMeshData Data)
    {
        Mesh MeshRef = null;
        // Null or invalid data leaves the object in place but empties its mesh and hides its
        // renderer.
        if (Data == null || !Data.IsValid())
        {
            MeshRef = GetMesh(false);
            if (MeshRef != null)
            {
                MeshRef.Clear(false);
            }
            // The enabled flag is written only when its value changes.
            if (CRenderer.enabled)
            {
                CRenderer.enabled = false;
            }
            return;
        }

        Data.Apply(GetMesh());
        CRenderer.sharedMaterials = Data.Materials;

        if (!CRenderer.enabled)
        {
            CRenderer.enabled = true;
        }

        CRenderer.shadowCastingMode = Data.CastingMode;
        // Shadows are received only when the RECEIVE_SHADOW bit is set in States; other flags on
        // their own give false.
        CRenderer.receiveShadows = (Data.States & MeshDataStates.RECEIVE_SHADOW) == MeshDataStates.RECEIVE_SHADOW;
    }

    public virtual bool CanCloseChunk()
    {
        return true;
    }

    public virtual void Close(bool Remove)
    {
        Mesh Mesh = GetMesh(false);
        if (Mesh != null)
            Mesh.Clear(false);
        CRenderer.enabled = false;
        transform.parent = null;
        GameObjectPool.CloseGameObject(gameObject);
        // Remove is passed on to the parent unchanged, after the object has already gone back to
        // the pool.
        Parent.RemoveSubScript(ScriptHashCode, SubScriptHashCode, Remove);
    }
}

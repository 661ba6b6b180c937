/*
 * Once the TerrainManager is ready, LateUpdate registers the object with that manager, then calls
 * UpdatePosition each frame. UpdatePosition maps the transform's position to a block, local voxel
 * and shown chunk, and raises or clears the state flags. SetState acts only on real transitions
 * and forwards them to each processor id listed in RegisteredProcessors. OnDisable unregisters and
 * clears HAS_BLOCK and HAS_CHUNK, so processors see the object leave.
 */
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

/// <summary>
/// Tracks the block, chunk and voxel an object stands in. It registers itself with the
/// TerrainManager (and so with every processor valid for it), sends "OnCurrentVoxelChange" to its
/// GameObject when the voxel under it changes (with UPDATE_CURRENT_VOXEL), and tells its
/// processors when HAS_BLOCK / HAS_CHUNK change.
/// </summary>
[AddComponentMenu("TerrainEngine/TerrainObject/Terrain Object")]
public class TerrainObject : MonoBehaviour
{
    /// <summary>
    /// Filled from transform on the first UpdatePosition if left unset.
    /// </summary>
    public Transform CTransform;
    /// <summary>
    /// Processor addon names this object is tracked by; empty means every processor.
    /// </summary>
    public string[] Addons = new string[0];
    /// <summary>
    /// Flags read by HasOption; UPDATE_CURRENT_VOXEL and UPDATE_CURRENT_NORMAL enable the per-frame
    /// voxel and normal reads.
    /// </summary>
    public TerrainObjectOptions Options;

    // What the object finds at run time (not stored with a saved object: a restored one finds it
    // again and tells its processors).
    [HideInInspector, DoNotSerialize]
    public TerrainObjectStates States;
    [HideInInspector, DoNotSerialize]
    public Vector3 Position;
    [HideInInspector, DoNotSerialize]
    public TerrainBlock CurrentBlock;
    /// <summary>
    /// (0,-1,0) marks that no block was found, and is restored whenever the object leaves every
    /// block.
    /// </summary>
    [HideInInspector, DoNotSerialize]
    public VectorI3 LocalVoxel = new VectorI3(0, -1, 0);
    [HideInInspector, DoNotSerialize]
    public VectorI3 LocalChunk;
    [HideInInspector, DoNotSerialize]
    public VectorI3 WorldChunk;
    [HideInInspector, DoNotSerialize]
    public byte CurrentVoxelType;
    [HideInInspector, DoNotSerialize]
    public float CurrentVoxelVolume;
    [HideInInspector, DoNotSerialize]
    public Vector3 CurrentNormal = Vector3.up;

    /// <summary>
    /// Ids into the manager's ProcessorsById; SetState skips ids beyond its count or with no
    /// processor.
    /// </summary>
    [DoNotSerialize]
    public List<byte> RegisteredProcessors = new List<byte>();
    /// <summary>
    /// The manager this object is registered with; a different TerrainManager.Instance triggers
    /// registration again.
    /// </summary>
    private TerrainManager Registered;

    public bool HasState(TerrainObjectStates State)
    {
        // Every bit of State must be set, so a combined mask is true only when all its flags are.
        return (States & State) == State;
    }

    public bool HasOption(TerrainObjectOptions Option)
    {
        return (Options & Option) == Option;
    }

    public void SetOption(TerrainObjectOptions Option, bool Value)
    {
        if (Value)
            Options |= Option;
        else
            Options &= ~Option;
    }

    public void SetState(TerrainObjectStates State, bool Value)
    {
        // Unchanged values return early, so processors are told only of transitions.
        if (HasState(State) == Value)
            return;
        if (Value)
            States |= State;
        else
            States &= ~State;
        TerrainManager Manager = TerrainManager.Instance;
        if (Manager == null || Manager.ProcessorsById == null)
            return;
        for (int i = 0; i < RegisteredProcessors.Count; i++)
        {
            byte Id = RegisteredProcessors[i];
            if (Id < Manager.ProcessorsById.Count && Manager.ProcessorsById.array[Id] != null)
                Manager.ProcessorsById.array[Id].OnTerrainObjectState(this, State, Value);
        }
    }

    public bool IsValidForThisAddon(IBlockProcessor Processor)
    {
        // An empty or null list accepts every processor; otherwise one matching addon name is
        // enough.
        if (Addons == null || Addons.Length == 0)
            return true;
        for (int i = 0; i < Addons.Length; i++)
        {
            if (Processor.IsValidAddon(Addons[i]))
                return true;
        }
        return false;
    }

    void OnDisable()
    {
        if (Registered != null)
            Registered.SetTerrainObject(this, false);
        Registered = null;
        // Processors are still notified here through RegisteredProcessors even though the manager
        // reference is already cleared.
        SetState(TerrainObjectStates.HAS_BLOCK, false);
        SetState(TerrainObjectStates.HAS_CHUNK, false);
        CurrentBlock = null;
    }

    public void LateUpdate()
    {
        TerrainManager Manager = TerrainManager.Instance;
        if (Manager == null || !Manager.isInited || Manager.TerrainObjects == null)
            return;
        if (Registered != Manager)
        {
            Registered = Manager;
            Manager.SetTerrainObject(this, true);
        }
        UpdatePosition();
    }

    /// <summary>
    /// Finds the block, chunk and voxel at the object's position.
    /// </summary>
    public void UpdatePosition()
    {
        TerrainManager Manager = TerrainManager.Instance;
        if (CTransform == null)
            CTransform = transform;
        Position = CTransform.position;
        // Position is refreshed even when there is no container to look it up in.
        if (Manager == null || Manager.Container == null)
            return;

        TerrainInformation Info = Manager.Informations;
        // The previous chunk is kept to detect a move into another chunk.
        VectorI3 Chunk = WorldChunk;
        WorldChunk = Info.GetChunkGlobalPosition(Position);
        TerrainBlock Block = Manager.GetBlockFromWorldPosition(Position);
        // A closed block or one without voxels counts as no block.
        if (Block != null && (Block.HasState(TerrainBlockStates.CLOSED) || Block.Voxels == null))
            Block = null;

        CurrentBlock = Block;
        SetState(TerrainObjectStates.IS_IN_WORLD, Block != null);
        SetState(TerrainObjectStates.HAS_BLOCK, Block != null);
        if (Block == null)
        {
            LocalVoxel = new VectorI3(0, -1, 0);
            SetState(TerrainObjectStates.HAS_CHUNK, false);
            return;
        }

        LocalVoxel = Block.GetVoxelFromWorldPosition(Position, false);
        // Integer division; with 16 voxels per chunk, voxel (37,5,0) lies in chunk (2,0,0).
        LocalChunk = new VectorI3(LocalVoxel.x / Info.VoxelPerChunk, LocalVoxel.y / Info.VoxelPerChunk, LocalVoxel.z / Info.VoxelPerChunk);
        // For a TransvoxelBlock this is the corner chunk of the node currently shown.
        int ChunkId = Block.GetChunkParent(Info.GetChunkId(LocalChunk.x, LocalChunk.y, LocalChunk.z));
        // An object moved into another chunk (walked, teleported or restored) is in a chunk anew.
        if (Chunk != WorldChunk)
            SetState(TerrainObjectStates.HAS_CHUNK, false);
        // Together with the clear above, a move between chunks yields a false-then-true transition
        // for processors. The flag holds only for a loaded block and an in-range id.
        SetState(TerrainObjectStates.HAS_CHUNK, Block.HasState(TerrainBlockStates.LOADED) && ChunkId >= 0 && ChunkId < Info.TotalChunksPerBlock);

        if (HasOption(TerrainObjectOptions.UPDATE_CURRENT_VOXEL))
        {
            byte Type = 0;
            float Volume = 0;
            Block.GetByteAndFloat(LocalVoxel.x, LocalVoxel.y, LocalVoxel.z, ref Type, ref Volume, false);
            // Exact comparison: any change of type or volume sends the message once, and a steady
            // voxel sends none.
            if (Type != CurrentVoxelType || Volume != CurrentVoxelVolume)
            {
                CurrentVoxelType = Type;
                CurrentVoxelVolume = Volume;
                gameObject.SendMessage("OnCurrentVoxelChange", this, SendMessageOptions.DontRequireReceiver);
            }
        }
        if (HasOption(TerrainObjectOptions.UPDATE_CURRENT_NORMAL))
            CurrentNormal = Block.GetNormal(LocalVoxel.x, LocalVoxel.y, LocalVoxel.z);
    }
}

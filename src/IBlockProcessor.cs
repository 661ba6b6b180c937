/*
 * Base component for terrain processors, giving virtual hooks for init, generation, loading, flush
 * and update stages with neutral defaults that subclasses override. Voxel edits are not applied
 * when requested: ModifyPoint, ModifyCube and ModifySphere only enqueue ProcessorVoxelPoint
 * records into CustomPoints under a lock. Flush later drains that queue, resolves each point to
 * the block and chunk that really hold it, passes it to ApplyPoint, and ends with
 * OnVoxelFlushDone. The class also keeps TerrainObjects and each object's RegisteredProcessors in
 * step through UniqueId, and forwards flush events to the IProcessorScript children registered
 * with AddScript.
 */
using System;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

[Serializable]
[ExecuteInEditMode]
public abstract class IBlockProcessor : MonoBehaviour
{
    public String DataName = String.Empty;

    [HideInInspector]
    public String InternalDataName = String.Empty;

    /// <summary>
    /// Key this processor adds to and removes from TerrainObject.RegisteredProcessors in SetObject
    /// and OnStop.
    /// </summary>
    [HideInInspector]
    public Byte UniqueId = 255;

    [HideInInspector]
    public Boolean EnableGenerationFunction = true;

    public Int32 Priority;

    [NonSerialized]
    public String InternalName;

    [HideInInspector]
    public Boolean EnableUnityUpdateFunction;

    [HideInInspector]
    public Boolean EnableThreadUpdateFunction;

    [HideInInspector]
    public Boolean InterlacedUpdate;

    [HideInInspector]
    internal Boolean HasGenerator;

    [HideInInspector]
    public Int32 NextThreadId;

    /// <summary>
    /// Filled by ModifyPoint and drained by Flush; every access in this class locks on the queue
    /// itself, so producers and Flush can run on different threads.
    /// </summary>
    [NonSerialized]
    public Queue<ProcessorVoxelPoint> CustomPoints = new Queue<ProcessorVoxelPoint>();

    /// <summary>
    /// Created in OnInitManager with capacity 10; OnStop and GetNearObject treat null as an empty
    /// list.
    /// </summary>
    [NonSerialized]
    public FList<TerrainObject> TerrainObjects;

    /// <summary>
    /// Scripts added through AddScript and RemoveScript; OnFlushEvent calls each of them.
    /// </summary>
    private List<IProcessorScript> ProcessorScripts = new List<IProcessorScript>();

    protected IBlockProcessor()
        : base()
    {
    }

    private void OnDisable()
    {
        // The manager may be gone when components are disabled during teardown, so removal is
        // skipped then.
        if (TerrainManager.Instance != null)
        {
            TerrainManager.Instance.RemoveProcessor(this);
        }
    }

    /// <summary>
    /// Does nothing unless at least one of the three update flags is set, so processors without
    /// per-frame work never touch the block's update action.
    /// </summary>
    public void ActiveUpdaters(TerrainBlock Block)
    {
        if (this.InterlacedUpdate || this.EnableThreadUpdateFunction || this.EnableUnityUpdateFunction)
        {
            // A missing or stopped action is (re)initialised for this block and submitted to every
            // worker thread and to the Unity queue; a running one only gains this processor, so it
            // is never queued twice.
            if (Block.ProcessorUpdate == null || Block.ProcessorUpdate.IsStopped)
            {
                if (Block.ProcessorUpdate == null)
                {
                    Block.ProcessorUpdate = new TerrainBlockProcessorUpdateAction();
                }
                Block.ProcessorUpdate.Init(Block);
                Block.ProcessorUpdate.AddProcessor(this);
                for (Int32 i = 0; i < ThreadManager.Instance.Threads.Length; i++)
                {
                    ThreadManager.Instance.Threads[i].AddAction(Block.ProcessorUpdate);
                }
                ActionProcessor.AddToUnity(Block.ProcessorUpdate);
            }
            else
            {
                Block.ProcessorUpdate.AddProcessor(this);
            }
        }
    }

    /// <summary>
    /// Initialize processor in Terrain Manager thread
    /// Called only one time
    /// </summary>
    public virtual void OnInitManager(TerrainManager Manager)
    {
        // Overrides must call this base version first, or TerrainObjects stays null;
        // DecoratorProcessor does so.
        this.TerrainObjects = new FList<TerrainObject>(10);
    }

    public virtual void OnInitSeed(Int32 Seed)
    {
    }

    /// <summary>
    /// Called when the terrain is initializing 
    /// </summary>
    public virtual Boolean CanStart()
    {
        return true;
    }

    /// <summary>
    /// Called when the terrain has been correctly initialized (prewarm is done, thread running...)
    /// </summary>
    public virtual void OnStart()
    {
    }

    public virtual void OnUpdate()
    {
    }

    /// <summary>
    /// Called when the terrain will be stopped (updatters killed, thread will be stopped)
    /// </summary>
    public virtual void OnStop()
    {
        // Detaches this processor's UniqueId from every tracked object before clearing the list,
        // so objects keep no reference to a stopped processor.
        if (this.TerrainObjects != null)
        {
            for (Int32 i = 0; i < this.TerrainObjects.Count; i++)
            {
                this.TerrainObjects.array[i].RegisteredProcessors.Remove(this.UniqueId);
            }
            this.TerrainObjects.Clear();
        }
    }

    public virtual void OnBlockDataCreate(TerrainDatas Data)
    {
    }

    public virtual void OnBlockDataClose(TerrainDatas Data)
    {
    }

    public virtual IWorldGenerator GetGenerator()
    {
        return null;
    }

    public virtual IServerPlugin GetServerPlugin()
    {
        return null;
    }

    /// <summary>
    /// Called once per terrain, only call from thread
    /// </summary>
    /// <param name="Thread"></param>
    /// <param name="Block">Block object</param>
    /// <param name="Data">the biome data (use Biome.Helper)</param>
    /// <param name="ChunkX">the chunk X index</param>
    /// <param name="ChunkZ">the chunk z index</param>
    /// <returns>true to apply</returns>
    public virtual Boolean Generate(ActionThread Thread, IWorldGenerator Parent, TerrainBlockServer BlockServer, TerrainDatas Block, BiomeData Data, Int32 ChunkId, Int32 ChunkX, Int32 ChunkZ)
    {
        // Default reports success while changing nothing.
        return true;
    }

    public virtual IWorldGenerator.GeneratorTypes GetGeneratorType()
    {
        return IWorldGenerator.GeneratorTypes.TERRAIN;
    }

    public virtual void OnCreatingFlush(TerrainFlushAction Action)
    {
    }

    public virtual void OnClosingFlush(TerrainFlushAction Action)
    {
    }

    public virtual void OnCreateTerrain(TerrainBlock Terrain)
    {
    }

    public virtual void OnTerrainLoadingStart(TerrainBlock Terrain)
    {
    }

    public virtual Boolean OnTerrainIsReadyToDraw(TerrainBlock Terrain)
    {
        return true;
    }

    /// <summary>
    /// called when the terrain is completely loaded, not yet drawn
    /// </summary>
    /// <param name="Terrain"></param>
    public virtual void OnTerrainLoadingDone(TerrainBlock Terrain)
    {
    }

    public virtual void OnTerrainThreadClose(TerrainBlock Terrain)
    {
    }

    public virtual void OnTerrainUnityClose(TerrainBlock Terrain)
    {
    }

    /// <summary>
    /// called when the terrain is drawn
    /// </summary>
    public virtual void OnAllTerrainLoaded()
    {
    }

    public virtual void OnFlushVoxels(ActionThread Thread, TerrainObject Obj, ref VoxelFlush Voxel)
    {
    }

    public virtual Boolean CanModifyVoxel(TerrainObject Obj, ref VoxelFlush Flush)
    {
        return true;
    }

    public virtual Boolean OnTerrainUnityUpdate(ActionThread Thread, TerrainBlockProcessorUpdateAction Action, ProcessorUpdater Updater)
    {
        return true;
    }

    public virtual Boolean OnTerrainThreadUpdate(ActionThread Thread, TerrainBlockProcessorUpdateAction Action, ProcessorUpdater Updater)
    {
        return true;
    }

    public virtual void OnChunksGenerationDone(TerrainBlock Terrain)
    {
    }

    /// <summary>
    /// Called when all chunks has finished generating, you can build
    /// Called every time a group finish its generation
    /// </summary>
    /// <param name="Terrain">terrain object</param>
    public virtual void OnChunksStartBuilding(TerrainBlock Terrain)
    {
    }

    public virtual void OnChunkBuild(TerrainBlock Block, Int32 ChunkId, IMeshData Data)
    {
    }

    public virtual void OnFirstChunkBuild(TerrainBlock Block, Int32 ChunkId, IMeshData Data)
    {
    }

    public virtual void OnFirstChunkGenerate(ActionThread Thread, TerrainBlock RebuildingBlock, TerrainBlock Block, Int32 ChunkId, IMeshData Data)
    {
    }

    public virtual void OnTerrainLODUpdate(TerrainChunkGenerateAndBuildGroup Group, Int32 Level)
    {
    }

    public virtual GameObject GetCursor(Int32 Id)
    {
        return null;
    }

    public PoolManager Pool
    {
        get { return PoolManager.Pool; }
    }

    /// <summary>
    /// Only records the edit; nothing changes until Flush runs, and ChunkId is left 0 until Flush
    /// fills it in.
    /// </summary>
    public virtual void ModifyPoint(TerrainBlock Block, Int32 x, Int32 y, Int32 z, Int32 Id, Single Rotation, Single Scale, Boolean UseRandom, ProcessorVoxelChangeType ModifyType, Boolean IsNetwork, CanModifyPoint Callback = null)
    {
        lock (this.CustomPoints)
        {
            this.CustomPoints.Enqueue(new ProcessorVoxelPoint(Block, x, y, z, Id, Rotation, Scale, UseRandom, ModifyType, IsNetwork, Callback));
        }
    }

    /// <summary>
    /// Offsets run from -Size to +Size inclusive, so each axis covers 2*Size+1 voxels: SizeX=1
    /// gives x-1, x and x+1, and sizes 1,1,1 queue 27 points. Size 0 queues just the centre, a
    /// negative size queues nothing, and these points are always marked non-network.
    /// </summary>
    public virtual void ModifyCube(TerrainBlock Block, Int32 x, Int32 y, Int32 z, Int32 SizeX, Int32 SizeY, Int32 SizeZ, Int32 Id, Single Rotation, Single Scale, Boolean UseRandom, ProcessorVoxelChangeType ModifyType, CanModifyPoint Callback = null)
    {
        for (Int32 i = -SizeX; i < SizeX + 1; i++)
        {
            for (Int32 j = -SizeY; j < SizeY + 1; j++)
            {
                for (Int32 k = -SizeZ; k < SizeZ + 1; k++)
                {
                    this.ModifyPoint(Block, x + i, y + j, z + k, Id, Rotation, Scale, UseRandom, ModifyType, false, Callback);
                }
            }
        }
    }

    /// <summary>
    /// Scans the box [centre-Radius, centre+Radius) and queues a voxel only when its distance from
    /// the centre is strictly below Radius. With Radius 2, offset (-1,0,0) at distance 1 and
    /// (1,1,0) at about 1.41 are queued, while (-2,0,0) at exactly 2 is not. Offsets of +Radius
    /// would fail the distance test anyway, so the exclusive upper bound keeps the shape symmetric;
    /// Radius 0 or less queues nothing.
    /// </summary>
    public virtual void ModifySphere(TerrainBlock Block, Int32 x, Int32 y, Int32 z, Int32 Radius, Int32 Id, Single Rotation, Single Scale, Boolean UseRandom, ProcessorVoxelChangeType ModifyType, CanModifyPoint Callback = null)
    {
        VectorI3 Point = new VectorI3(x, y, z);
        Int32 sx = Point.x - Radius;
        Int32 sy = Point.y - Radius;
        Int32 sz = Point.z - Radius;
        Int32 ex = Point.x + Radius;
        Int32 ey = Point.y + Radius;
        Int32 ez = Point.z + Radius;
        for (Int32 i = sx; i < ex; i++)
        {
            for (Int32 j = sy; j < ey; j++)
            {
                for (Int32 k = sz; k < ez; k++)
                {
                    Vector3 Distance = new Vector3(i - Point.x, j - Point.y, k - Point.z);
                    Single Delta = Radius - Distance.magnitude;
                    if (Delta > 0f)
                    {
                        this.ModifyPoint(Block, i, j, k, Id, Rotation, Scale, UseRandom, ModifyType, false, Callback);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns null at once, without calling OnVoxelFlushDone, when nothing is queued; otherwise
    /// the whole queue is drained inside one lock.
    /// </summary>
    public virtual IAction Flush(ActionThread Thread)
    {
        lock (this.CustomPoints)
        {
            if (this.CustomPoints.Count == 0)
            {
                return null;
            }
            while (this.CustomPoints.Count > 0)
            {
                ProcessorVoxelPoint Point = this.CustomPoints.Dequeue();
                // Coordinates are passed by ref so a point outside its block can be moved to the
                // neighbouring block with local coordinates; results that are not a TerrainBlock
                // are dropped.
                ITerrainBlock NewBlock = Point.Block.GetAroundBlock(ref Point.x, ref Point.y, ref Point.z);
                TerrainBlock NewTerrainBlock = NewBlock as TerrainBlock;
                if (NewTerrainBlock == null)
                {
                    continue;
                }
                // ChunkId is taken after the callback runs. A callback that returns false drops
                // the point.
                if (Point.Callback != null && !Point.Callback.Invoke(ref NewTerrainBlock, ref Point.x, ref Point.y, ref Point.z))
                {
                    continue;
                }
                Int32 ChunkId = NewTerrainBlock.GetSafeChunkIdFromVoxel(Point.x, Point.y, Point.z);
                // Point is a dequeued struct copy, so setting the block and chunk here affects
                // only the value handed to ApplyPoint.
                Point.Block = NewTerrainBlock;
                Point.ChunkId = ChunkId;
                this.ApplyPoint(Point);
            }
        }
        // Runs after the lock is released, so its returned action is built without holding
        // CustomPoints.
        return this.OnVoxelFlushDone();
    }

    public virtual void ApplyPoint(ProcessorVoxelPoint Point)
    {
    }

    public virtual IAction OnVoxelFlushDone()
    {
        return null;
    }

    public virtual Int32 GetDataIdByName(String Name)
    {
        return 0;
    }

    public virtual KeyValuePair<String, Int32>[] GetDatas()
    {
        return null;
    }

    public virtual void OnFlushEvent(ITerrainBlock Block, ICustomTerrainData Datas, IObjectBaseInformations CurrentInfo, Int32 Current, Int32 New, Int32 x, Int32 y, Int32 z)
    {
        // Calls every registered script, last added first.
        for (Int32 i = this.ProcessorScripts.Count - 1; i >= 0; i--)
        {
            this.ProcessorScripts[i].OnFlushEvent(Block, Datas, CurrentInfo, Current, New, x, y, z);
        }
    }

    public virtual Boolean IsValidAddon(String AddonName)
    {
        // Matches only the exact runtime type name, so a subclass answers to its own name and not
        // to a base class name.
        return AddonName == this.GetType().Name;
    }

    public void SetObject(TerrainObject TObject, Boolean Add)
    {
        // Objects that do not accept this processor are left out of both lists.
        if (!TObject.IsValidForThisAddon(this))
        {
            return;
        }
        if (Add)
        {
            this.TerrainObjects.Add(TObject);
            TObject.RegisteredProcessors.Add(this.UniqueId);
        }
        else
        {
            this.TerrainObjects.Remove(TObject);
            TObject.RegisteredProcessors.Remove(this.UniqueId);
        }
    }

    public virtual void OnTerrainObjectState(TerrainObject TObject, TerrainObjectStates State, Boolean Value)
    {
    }

    /// <summary>
    /// Compares squared distances to avoid a square root; on equal distances the first one found in
    /// this backward scan is kept. With a null or empty list TObject stays null and the result is
    /// false.
    /// </summary>
    public virtual Boolean GetNearObject(ref TerrainObject TObject, Vector3 Position)
    {
        Single Min = Single.MaxValue;
        Single Distance = 0f;
        TObject = null;
        if (this.TerrainObjects != null)
        {
            for (Int32 i = this.TerrainObjects.Count - 1; i >= 0; i--)
            {
                Distance = (this.TerrainObjects.array[i].Position - Position).sqrMagnitude;
                if (Distance < Min)
                {
                    Min = Distance;
                    TObject = this.TerrainObjects.array[i];
                }
            }
        }
        return Distance != 0f;
    }

    public void AddScript(IProcessorScript Script)
    {
        this.ProcessorScripts.Add(Script);
    }

    public void RemoveScript(IProcessorScript Script)
    {
        this.ProcessorScripts.Remove(Script);
    }

    /// <summary>
    /// One queued edit; Block and coordinates may be replaced in Flush, and ChunkId is only
    /// meaningful after Flush.
    /// </summary>
    public struct ProcessorVoxelPoint
    {
        public TerrainBlock Block;

        public Boolean UseRandom;

        public Int32 ChunkId;

        public Int32 x;

        public Int32 y;

        public Int32 z;

        public Int32 Id;

        public Single Rotation;

        public Single Scale;

        public ProcessorVoxelChangeType ModifyType;

        public Boolean IsNetwork;

        public CanModifyPoint Callback;

        public ProcessorVoxelPoint(TerrainBlock Block, Int32 x, Int32 y, Int32 z, Int32 Id, Single Rotation, Single Scale, Boolean UseRandom, ProcessorVoxelChangeType ModifyType, Boolean IsNetwork, CanModifyPoint Callback = null)
        {
            this.Block = Block;
            this.ChunkId = 0;
            this.x = x;
            this.y = y;
            this.z = z;
            this.Id = Id;
            this.Rotation = Rotation;
            this.Scale = Scale;
            this.UseRandom = UseRandom;
            this.ModifyType = ModifyType;
            this.Callback = Callback;
            this.IsNetwork = IsNetwork;
        }
    }

    public enum ProcessorVoxelChangeType : Byte
    {
        SET,

        ROTATE,

        SCALE
    }

    /// <summary>
    /// Invoked by Flush with ref arguments, so it may redirect the edit to another block or
    /// coordinates; returning false discards the point.
    /// </summary>
    public delegate Boolean CanModifyPoint(ref TerrainBlock Block, ref Int32 x, ref Int32 y, ref Int32 z);
}

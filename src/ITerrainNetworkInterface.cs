using TerrainEngine;
using UnityEngine;

/// <summary>
/// How the manager reaches its terrain server and applies voxel edits. This local version runs
/// the server in the same process: GetServer builds it from the manager's generators, and a flush
/// applies the queued operators to the client blocks through a TerrainFlushAction, then
/// regenerates and rebuilds the touched chunks.
/// </summary>
[AddComponentMenu("TerrainEngine/Network/Local Interface")]
public class ITerrainNetworkInterface : MonoBehaviour
{
    [HideInInspector]
    public TerrainManager Manager;
    private TerrainOperatorContainer Operators = new TerrainOperatorContainer();

    public virtual void Init(TerrainManager Manager)
    {
        this.Manager = Manager;
    }

    public virtual TerrainWorldServer GetServer()
    {
        TerrainWorldServer Server = new TerrainWorldServer();
        Server.Init(ActionProcessor.TManager, Manager.InitGenerators(), new ITerrainSave());
        return Server;
    }

    public virtual void OnManagerInited(TerrainManager Manager)
    {
    }

    public virtual void AddOperator(ITerrainOperator Operator)
    {
        Operators.AddOperator(Operator);
    }

    /// <summary>
    /// Starts a flush of the operators queued so far. The operators run on FlushThread, the
    /// meshes are generated on GenerationThread and built on BuildThread (INSTANT: inline). The
    /// returned action is done once the meshes are applied.
    /// </summary>
    public virtual IAction Flush(ActionThread Thread, TerrainThreads FlushThread, TerrainThreads GenerationThread, TerrainThreads BuildThread)
    {
        if (Operators.Count == 0 || Manager == null || Manager.Container == null)
            return null;
        TerrainOperatorContainer Queued = Operators;
        Operators = new TerrainOperatorContainer();

        TerrainFlushAction Action = PoolManager.Pool.GetData<TerrainFlushAction>("TerrainFlushAction", false);
        Action.Init(Manager.Container, Queued);
        Action.Handlers.Add(new ProcessorsFlushHandler());
        Action.FlushThread = FlushThread;
        Action.GenerationThread = GenerationThread;
        Action.BuildThread = BuildThread;
        if (Thread == null || !Action.Execute(Thread))
            ActionProcessor.AddToUnity(Action);
        return Action;
    }

    /// <summary>
    /// Lets the processors veto and follow every voxel of a flush, and tells them when it is done
    /// and which chunks were rebuilt.
    /// </summary>
    public class ProcessorsFlushHandler : TerrainFlushHandler
    {
        public override bool CanModifyVoxel(ITerrainOperator Operator, ref VoxelFlush Flush)
        {
            TerrainManager Manager = TerrainManager.Instance;
            for (int i = 0; i < Manager.Processors.Count; i++)
            {
                if (!Manager.Processors[i].CanModifyVoxel(null, ref Flush))
                    return false;
            }
            return true;
        }

        public override bool OnModifyVoxel(ITerrainOperator Operator, ref VoxelFlush Flush)
        {
            TerrainManager Manager = TerrainManager.Instance;
            for (int i = 0; i < Manager.Processors.Count; i++)
                Manager.Processors[i].OnFlushVoxels(ActionProcessor.Unity, null, ref Flush);
            return true;
        }

        public override void OnChunkBuild(TerrainBlock Block, int ChunkId)
        {
            TerrainManager Manager = TerrainManager.Instance;
            for (int i = 0; i < Manager.Processors.Count; i++)
                Manager.Processors[i].OnChunkBuild(Block, ChunkId, null);
        }

        public override void OnFlushDone(TerrainFlushAction Action)
        {
            TerrainManager Manager = TerrainManager.Instance;
            for (int i = 0; i < Manager.Processors.Count; i++)
                Manager.Processors[i].OnVoxelFlushDone();
        }
    }
}

using System;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

/// <summary>
/// Marching cube provider
/// </summary>
public class TransvoxelManager : MarchingManager 
{
    /// <summary>
    /// The transvoxel information of this object
    /// </summary>
    public TransvoxelInformation TransvoxelInfo;

    /// <summary>
    /// The execute action for lods
    /// </summary>
    public ExecuteAction UpdateLODThread;
    public ExecuteAction UpdateLODUnity;

    /// <summary>
    /// The mesh state by lod
    /// </summary>
    [BitMask(typeof(MeshDataStates))]
    public MeshDataStates[] LODMeshState;

    /// <summary>
    /// The progress of lod generation
    /// </summary>
    public TerrainEngine.ProgressSystem LODProgress = new TerrainEngine.ProgressSystem();

    /// <summary>
    /// The actions of terrain generations
    /// </summary>
    public ActionProgressCounter LODActions = new ActionProgressCounter();

    /// <summary>
    /// The order block list
    /// </summary>
    List<ITerrainBlock> OrderedBlocks = new List<ITerrainBlock>();

    /// <summary>
    /// The nodes we already updated
    /// </summary>
    List<KeyValuePair<int, bool>> UpdatedNodes = new List<KeyValuePair<int, bool>>(); 

    /// <summary>
    /// The infos
    /// </summary>
    FList<ToGenerateNodeInfo> Infos = new FList<ToGenerateNodeInfo>(10);

    /// <summary>
    /// The generation infos ( to generate a chunk and build it )
    /// </summary>
    FList<ChunkGenerateInfo> GenerateInfos = new FList<ChunkGenerateInfo>(10);

    /// <summary>
    /// The terrain chunk generate pool ref
    /// </summary>
    public PoolInfoRef TerrainChunkGeneratePool;

    public TransvoxelManager()
    {

    }

    /// <summary>
    /// Create a terrain
    /// </summary>
    /// <returns>see remarks</returns>
    public override TerrainEngine.TerrainBlock CreateTerrain()
    {
        return new TerrainEngine.TransvoxelBlock(this);
    }


    /// <summary>
    /// Create a voxel array
    /// </summary>
    /// <returns>see remarks</returns>
    public override TerrainEngine.IVoxelArray  GetVoxelArray(int VoxelPerChunk,int ChunkPerBlock )
    {
        TerrainEngine.TransvoxelArray array 
            = PoolManager.Pool.GetData<TerrainEngine.TransvoxelArray>("TransvoxelArray"+VoxelPerChunk +","+ChunkPerBlock,false);

        TerrainEngine.TransvoxelInformation info
            = PoolManager.Pool.GetData<TransvoxelInformation>("TransvoxelInformation" + VoxelPerChunk + "," + ChunkPerBlock, false); 

        // The info is pooled per size key, so only the sizes are refreshed here and the octree is
        // not built.
        info.Init(VoxelPerChunk, ChunkPerBlock,false);
        info.Close();

        array.TransvoxelInfo = info;

        return array;
    }

    public override void OnState(TerrainManager.LoadingStates State)
    {
        if (State == TerrainManager.LoadingStates.STARTING)
        {
            // The same UpdateLOD runs on a worker thread and on the Unity thread, and branches on
            // IsUnityThread.
            UpdateLODThread = new ExecuteAction("Client:UpdateLOD", UpdateLOD);
            UpdateLODUnity = new ExecuteAction("Client:UpdateLOD", UpdateLOD);
            // we need to update lod infos
            ActionProcessor.Add(UpdateLODThread, 0, true, Int32.MaxValue);
            ActionProcessor.AddToUnity(UpdateLODUnity);
        }
    }

    /// <summary>
    /// When we init version of something OR if we want to add custom stuff
    /// </summary>
    public override bool InitCustomData()
    {
        // BE CAREFULL , THIS FLAG IS NOT PORTABLE !!!!
        SetTerrainOption( TerrainManager.TerrainOptions.COMBINE_CHUNKS,false );

        SetTerrainOption(TerrainManager.TerrainOptions.REGENERATE_CORNERS, true);

        if (TransvoxelInfo == null)
        {
            TransvoxelInfo = new TransvoxelInformation();
        }

        // The manager's own info is the one built with an octree.
        TransvoxelInfo.Init(Informations.VoxelPerChunk, Informations.ChunkPerBlock, true);

        return base.InitCustomData();
    }

    ///<inheritdoc/>
    public override MeshDataStates GetMeshState(int LOD)
    {
        // Levels without an entry fall back to the base state.
        if (LODMeshState == null || LOD >= LODMeshState.Length)
            return base.GetMeshState(LOD);
        else
            return LODMeshState[LOD];
    }



    /// <summary>
    /// Is generating lod                               
    /// </summary>
    /// <returns></returns>
    public bool IsGeneratingLOD()
    {
        // Stays true while a forced update is pending or any action is listed, including finished
        // ones not yet cleared.
        return ForceLODUpdate || LODActions.Count() != 0;
    }

    /// <summary>
    /// True when the LOD should be updated
    /// </summary>
    bool ForceLODUpdate = false;
   

    /// <summary>
    /// Force update lod
    /// </summary>
    public void ForceUpdateLOD()
    {
        ForceLODUpdate = true;
    }

    public bool UpdateLOD(ActionThread Thread)
    {
        if (Thread.IsUnityThread() == false)
        {
            // A new pass starts only when nothing is queued or every queued action is done.
            if (LODActions.Count() == 0 || LODActions.IsDone())
            {
                ThreadManager.WorkingState.SetWorking("TerrainLOD", false);
                // no more lod to generate
                // we must obtain new infos                          

                // if we must update lod now
                if (ThreadManager.WorkingState.CanStartWorking("TerrainLOD") == false)
                    return false;


                if (ForceLODUpdate || ITerrainCameraHandler.Instance.Container.HasPositionChanged(4) )
                {
                    // The flag is reset before the pass, so a ForceUpdateLOD call made during the
                    // pass triggers another one.
                    ForceLODUpdate = false;

                    // clear actions
                    LODActions.Clear();

                    // update lod
                    Container.GetBlocks(OrderedBlocks);

                    // we'll order to get the most closest lod first
                    OrderedBlocks.Sort((A, B) =>
                        {
                            // Blocks are ordered by the distance from each center to its closest
                            // camera point, nearest first.
                            Vector3 P = ITerrainCameraHandler.Instance.Container.GetClosest(A.CenterPosition, false);
                            Vector3 P1 = ITerrainCameraHandler.Instance.Container.GetClosest(B.CenterPosition, false);


                            return Vector3.Distance(A.CenterPosition, P).CompareTo(Vector3.Distance(B.CenterPosition, P1));
                        });

                    // clear the list
                    Infos.Clear();

                    // update blocks first, and collect nodes requiring an update
                    for (int i = 0; i < OrderedBlocks.Count; i++)
                        UpdateBlock(Thread, OrderedBlocks[i]);

                    // clear blocks
                    OrderedBlocks.Clear();

                    // now we have all the infos, so we'll generate the actions
                    GenerateLODActions();

                    // clear the list
                    Infos.Clear();
                }
                else
                    ThreadManager.WorkingState.SetWorking("TerrainLOD", false);
                // wait for more infos        
            }
        }
        else  // unity thread
        {
            if (LODActions.Count() != 0 && LODActions.IsDone() == false)
            {
                // build any remaining mesh
                for (int i = LODActions.Count() - 1; i >= 0; --i)
                {
                    var action = LODActions.Actions[i] as TerrainChunkGenerateAndBuildGroup;

                    // If any unfinished action with CanBuild false lacks a build group or has not
                    // reached step 1, this frame does nothing. The temporary meshes are then built
                    // together once all of them are ready.
                    if (action != null && action.CanBuild == false)
                    {
                        if (action.IsDone())
                            continue;

                        if (action.BuildGroup == null)
                            return false;

                        if (action.BuildGroup.Step < 1)
                            return false;
                       
                    }
                }

                float progress = LODActions.TotalProgress;

                // update progress
                LODProgress.SetProgress("LOD", progress, 0);

                // Actions were added from level 10 downward, so this walks from the least detailed
                // level up.
                for (int i = LODActions.Count() - 1; i >= 0; --i)
                {
                    var action = LODActions.Actions[i] as TerrainChunkGenerateAndBuildGroup;

                    if (action == null || action.CanBuild)
                        continue;

                    if (action.IsDone())
                        continue;

                    if (action.BuildGroup == null)
                        continue;

                    if (action.BuildGroup.Step != 1)
                        continue;

                    // Only groups at exactly step 1 are built here. Actions with CanBuild set are
                    // skipped.
                    action.BuildGroup.Build(Thread); // create temporary mesh to display
                }

                   
            }
            else
            {
                // Nothing is pending, so progress reports complete.
                LODProgress.SetProgress("LOD", 100, 0);
                ThreadManager.WorkingState.SetWorking("TerrainLOD", false);            


            }
        }

        return false;
    }




    /// <summary>
    /// Update  block lod
    /// </summary>
    /// <param name="Thread"></param>
    /// <param name="Block"></param>
    public void UpdateBlock(ActionThread Thread, ITerrainBlock Block)
    {
        // Closed blocks and blocks not yet loaded are skipped.
        if (Block == null || Block.HasState(TerrainBlockStates.CLOSED) 
            || Block.HasState(TerrainBlockStates.LOADED) == false) 
            return;

        // UpdatedNodes is shared scratch, cleared around each block so its entries never carry
        // over to the next block.
        UpdatedNodes.Clear();

        // update all nodes
        (Block as TransvoxelBlock).UpdateOctree(Thread,true,UpdatedNodes);

        AddNodesToGenerate(Block as TransvoxelBlock);

        UpdatedNodes.Clear();
    }

    /// <summary>
    /// Contains this generate
    /// </summary>
    public bool ContainsGenerate(ushort BlockId, int ChunkId)
    {
        // Linear scan, so building Infos costs quadratic time in the number of queued nodes.
        for (int i = Infos.Count - 1; i >= 0; --i)
        {
            if (Infos.array[i].ChunkId == ChunkId && Infos.array[i].BlockId == BlockId)
                return true;
        }

        return false;
    }

    public void AddNodesToGenerate(TransvoxelBlock Block)
    {
        if (UpdatedNodes.Count != 0)
        {
          // now we need to tell this block to regenerate what we need to regenerate
            ToGenerateNodeInfo info;
            info = new ToGenerateNodeInfo();
            info.BlockId = Block.BlockId;

            for (int i = 0; i < UpdatedNodes.Count; i++)
            {
                int Index = UpdatedNodes[i].Key;

                // if should iterate the childs
                if (UpdatedNodes[i].Value)
                {
                    // StartIndex is the first of eight contiguous child entries.
                    int AIndex = Block.NodesArray.Array[Index].StartIndex;

                    for (int j = 0; j < 8; j++)
                    {
                        if (Block.NodesArray.Array[AIndex+j].HasChilds(Block.NodesArray, AIndex + j))
                            continue;


                        // Data holds the chunk id stored by OnNodeSubDivise.
                        info.ChunkId = Block.NodesArray.Array[AIndex+j].Data;
                        info.Level = Block.NodesArray.Array[AIndex+j].m_level;

                        // we add it only if it doesnt already exists
                        if (ContainsGenerate(info.BlockId, info.ChunkId) == false)
                            Infos.Add(info);
                    }
                }
                else
                {
                    info.ChunkId = Block.NodesArray.Array[Index].Data;
                    info.Level = Block.NodesArray.Array[Index].m_level;

                    if (ContainsGenerate(info.BlockId, info.ChunkId) == false)
                        Infos.Add(info);
                }
                
            }

        }
    }

    /// <summary>
    /// Generate lod actions
    /// </summary>
    public void GenerateLODActions()
    {
        if (Infos.Count == 0)
            return;

        // Index 0 means the pool reference has not been fetched yet, so it is looked up once.
        if (TerrainChunkGeneratePool.Index == 0)
        {
            var pool = PoolManager.Pool.GetPool("TerrainChunkGenerateAction");

            TerrainChunkGeneratePool = pool;
        }

        GenerateInfos.Clear();

        TerrainChunkGenerateAndBuildGroup action = null;

        ChunkGenerateInfo cinfo = new ChunkGenerateInfo();

        // One action per level that has entries, so the most detailed levels start first.
        for (int i = 10; i >= 0; --i)
        {
            for (int j = Infos.Count - 1; j >= 0; --j)
            {
                if (Infos.array[j].Level == i)
                {

                    cinfo.ChunkRef.BlockId = Infos.array[j].BlockId;
                    cinfo.ChunkRef.ChunkId = Infos.array[j].ChunkId;
                    // Each chunk's data is left null here because it is obtained later.
                    cinfo.Data = null; // not set as we get it later

                    GenerateInfos.Add(cinfo);
                }
            }

            if (GenerateInfos.Count == 0)
                continue;

            // add new action ( this action is shared between the normal thread and unity when the node must be built )
            action = PoolManager.Pool.GetData<TerrainChunkGenerateAndBuildGroup>("TerrainChunkGenerateAndBuildGroup", false);
            action.Init(GenerateInfos.ToArray());
            // Only the top three levels build directly. Example: with MaxLodLevel 5, levels 3 to 5
            // build, and lower levels get temporary meshes from the Unity branch of UpdateLOD.
            action.CanBuild = i >= TransvoxelInfo.MaxLodLevel - 2;

            // Processors see the action before it starts.
            for (int j = 0; j < Processors.Count; j++)
            Processors[j].OnTerrainLODUpdate(action, i);

            action.Start();

            LODActions.Add(action);

            // add action to unity
            ActionProcessor.AddToUnity(action);

            // clear generate infos
            GenerateInfos.Clear();
        }
    }


     /// <summary>
     /// Describe a info to generate
     /// </summary>
     public struct ToGenerateNodeInfo
     {
         public ushort BlockId;
         public int ChunkId;
         public byte Level;
         public bool Priority;
     }


    
}

/*
 * Generates and applies fluid meshes inside a chunk generate-and-build group. During generation,
 * only the chunk holding its open parent node's data is meshed, at that node's level of detail,
 * through a pooled FluidTransvoxelArray. It gets world-planar UVs and is kept in Infos. On build,
 * a chunk's stored mesh, or null, goes to AdvancedFluidData.Build. OnTerrainBuilded applies each
 * stored mesh whose chunk reference still resolves, without closing children, then empties Infos.
 * Processor and InternalIndex must be set before use.
 */
using System;

using System.Threading;

using UnityEngine;

namespace TerrainEngine
{
    public class FluidGenerateAndBuildEvent : GenerateAndBuildGroupEvent
    {
        public AdvancedFluidProcessor Processor;
        public int InternalIndex;
        /// <summary>
        /// Meshes produced during generation, identified by block and chunk id; searched by
        /// GetInfoIndex and emptied by Clear.
        /// </summary>
        public SList<ChunkGenerateInfo> Infos = new SList<ChunkGenerateInfo>(10);

        public FluidGenerateAndBuildEvent()
        {
        }

        /// <summary>
        /// Searches from the newest entry; -1 when nothing matches.
        /// </summary>
        public int GetInfoIndex(ushort BlockId, int ChunkId)
        {
            for (int i = Infos.Count - 1; i >= 0; i--)
            {
                if (Infos.array[i].ChunkRef.ChunkId == ChunkId && Infos.array[i].ChunkRef.BlockId == BlockId)
                    return i;
            }
            return -1;
        }

        public override void OnCreateGenerateAction(TerrainChunkGenerateAndBuildGroup Current, TerrainChunkGenerateAction Action)
        {
            Action.Event = this;
        }

        public override void OnCreateBuildGroupAction(TerrainChunkGenerateAndBuildGroup Current, TerrainChunkBuildGroupAction Action)
        {
            Action.Event = this;
        }

        public override void OnCloseActions(TerrainChunkGenerateAndBuildGroup Current, TerrainChunkGenerateAndBuildGroup Action)
        {
        }

        public override void OnGenerateChunk(ActionThread Thread, TerrainBlock Block, int ChunkId)
        {
            TransvoxelBlock T = Block as TransvoxelBlock;
            // The mesh covers the whole node, so chunks that do not hold the node's data store
            // nothing. Their later build passes null, which hides them.
            int node = T.NodesArray.Array[T.ChunkNodes[ChunkId]].GetOpenParent(T.NodesArray);
            if (T.NodesArray.Array[node].Data == ChunkId)
            {
                TempMeshData Info = null;
                IMeshData MData = null;
                GenerateNode(Thread, T,ref Info,ref MData, node);
                // The temporary mesh data is released here in every case; only MData is kept.
                if (Info != null)
                    Info.Close();
                if (MData != null)
                {
                    // Empty meshes are closed and dropped, so Infos receives only valid ones.
                    if (!MData.IsValid())
                    {
                        MData.Close();
                        MData = null;
                    }
                }
                if (MData != null)
                {
                    ChunkGenerateInfo i = new ChunkGenerateInfo();
                    i.ChunkRef = new TerrainChunkRef(Block, ChunkId);
                    i.Data = MData;
                    Infos.Add(i);
                    if (MData.IsValid())
                    {
                        // UVs are a planar projection of world coordinates times UVScale. A local
                        // vertex (1, 2, 3) in a chunk at (10, 0, 0) becomes (11, 2, 3), giving UV
                        // (13, 5) times UVScale.
                        Vector3 Position = TerrainChunk.GetWorldPosition(T, ChunkId);
                        Vector2[] UVs = new Vector2[MData.Vertices.Length];

                        Vector2 V = new Vector2();
                        Vector3 V3 = new Vector3();
                        for (int j = MData.Vertices.Length - 1; j >= 0; j--)
                        {
                            V3 = MData.Vertices[j];
                            V3.x += Position.x;
                            V3.y += Position.y;
                            V3.z += Position.z;
                            V.x = V3.x + V3.y;
                            V.y = V3.y + V3.z;
                            UVs[j] = V * Processor.UVScale;
                        }
                        MData.States = Processor.State;
                        MData.SetUVs(UVs);
                    }
                }
            }
        }

        /// <summary>
        /// Meshes one node. The level of detail is the node's distance from the deepest level, and
        /// the chunk's grid position times VoxelPerChunk gives the voxel origin. A pooled
        /// FluidTransvoxelArray is configured with this event's data slot, the manager's transvoxel
        /// tables, the palette and the processor's states. It then loads the voxels and writes the
        /// mesh into Info and MData before being closed.
        /// </summary>
        public void GenerateNode(ActionThread Thread, TransvoxelBlock Block, ref TempMeshData Info, ref IMeshData MData, int NodeIndex)
        {
            int Chunkid = Block.NodesArray.Array[NodeIndex].Data;
            int lod = Block.NodesArray.MaxLevel - Block.NodesArray.Array[NodeIndex].m_level;
            int x = 0, y = 0, z = 0;
            TerrainChunk.GetChunkLocal(Block.Information.ChunkPerBlock, ref x, ref y, ref z, Chunkid);
            if (ThreadManager.EnableStats)
                Thread.RecordTime();
            FluidTransvoxelArray Array = Thread.Pool.GetData<FluidTransvoxelArray>("FluidTransvoxelArray",false);
            TransvoxelManager Manager = TerrainManager.Instance as TransvoxelManager;
            Array.InternalIndex = InternalIndex;
            Array.TransvoxelInfo = Manager.TransvoxelInfo;
            Array.GenerateUVs = true;
            Array.ChunkWorldPosition = Block.GetChunkWorldPosition(Chunkid);
            Array.State = Processor.State;
            Array.Palette = TerrainManager.Instance.Palette;
            Array.Init(Manager.Informations.VoxelPerChunk,
                       Manager.Informations.VoxelPerChunk,
                       Manager.Informations.VoxelPerChunk, 3,Array.Palette.DataCount);
            Array.LoadVoxels(Block, lod, x * Manager.Informations.VoxelPerChunk,
                                         y * Manager.Informations.VoxelPerChunk,
                                         z * Manager.Informations.VoxelPerChunk);
            if (ThreadManager.EnableStats)
                Thread.AddStats("FluidNodeInit", Thread.Time(), false);
            Array.Generate(Thread,Array,TerrainManager.Instance.Informations,Block.WorldPosition,ref Info,ref MData);
            Array.Close();
        }

        public override void OnBuildCheckGameObject(ActionThread Thread, TerrainBlock Block, int ChunkId)
        {
        }

        /// <summary>
        /// Applies stored meshes with CanDisableChilds false, skipping entries whose chunk
        /// reference no longer resolves, then clears Infos. With nothing stored it returns at once.
        /// </summary>
        public override bool OnTerrainBuilded(ActionThread Thread, TerrainBlock Block)
        {
            if (Infos.Count == 0)
                return true;
            TerrainBlock BL = null;
            for (int i = Infos.Count - 1; i >= 0; i--)
            {
                if(Infos.array[i].ChunkRef.IsValid(ref BL))
                {

                    AdvancedFluidData Cust = BL.Voxels.Customs.array[InternalIndex] as AdvancedFluidData;
                    Cust.Build(Processor, BL as TransvoxelBlock, Infos.array[i].ChunkRef.ChunkId,
                        Infos.array[i].Data, false);
                }
            }
            Clear();
            return true;
        }

        /// <summary>
        /// With no stored mesh, null is passed and BuildData closes the chunk's existing
        /// sub-script.
        /// </summary>
        public override void OnBuildChunk(ActionThread Thread, TerrainBlock Block, int ChunkId)
        {
            AdvancedFluidData Cust = Block.Voxels.Customs.array[InternalIndex] as AdvancedFluidData;
            int i = GetInfoIndex(Block.BlockId, ChunkId);
            Cust.Build(Processor, Block as TransvoxelBlock, ChunkId,i == -1 ? null: Infos.array[i].Data, true);
        }

        public override bool CanStartToBuild()
        {
            return base.CanStartToBuild();
        }

        public override bool CanFinish()
        {
            return base.CanFinish();
        }

        public override void Clear()
        {
            Infos.Clear();
        }
    }
}

/*
 * Keeps an octree over the block's chunks and routes all meshing through it. BuildOctree labels
 * every node with the id of its corner chunk and maps each chunk id to its size-1 leaf in
 * ChunkNodes. UpdateOctree then opens or collapses nodes by viewer distance. GetChunkParent,
 * GetChunkLODLevel, Generate and Build all find a chunk's shown node by climbing from its leaf to
 * the open parent. So the octree must be built in Init before any of them runs; until then the
 * guarded getters treat each chunk as its own node.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// A marching block whose chunks follow a level-of-detail octree: a node close enough to a
    /// viewer is split, a far one is shown as one mesh of its whole area, made by its first chunk
    /// at a coarser sampling. The octree starts fully split (every chunk at full detail).
    /// </summary>
    public class TransvoxelBlock : MarchingBlock
    {
        /// <summary>
        /// Source of NodeLevels, whose Distances give the split radius for each octree level in
        /// IsNear.
        /// </summary>
        public TransvoxelInformation TransvoxelInfo;
        /// <summary>
        /// The octree itself; Subdivided marks which nodes are currently open.
        /// </summary>
        public OctreeChildsArray<int> NodesArray;
        /// <summary>
        /// Chunk id to the node index of that chunk's size-1 leaf, filled by OnNode.
        /// </summary>
        public int[] ChunkNodes;

        public TransvoxelBlock(TransvoxelManager Manager)
            : base(Manager.Informations)
        {
            TransvoxelInfo = Manager.TransvoxelInfo;
        }

        public TransvoxelBlock(TerrainInformation Information, TransvoxelInformation TransvoxelInfo)
            : base(Information)
        {
            this.TransvoxelInfo = TransvoxelInfo;
        }

        public override void Init(TerrainInformation Information, VectorI3 Position, ushort UID)
        {
            base.Init(Information, Position, UID);
            BuildOctree();
        }

        public void BuildOctree()
        {
            // Levels becomes the smallest count with 2^(Levels-1) >= C, one per node size from C
            // down to 1; C = 8 steps 1,2,3,4 and stops at 4 (sizes 8, 4, 2, 1).
            int C = Information.ChunkPerBlock;
            int Levels = 1;
            while ((1 << (Levels - 1)) < C)
                Levels++;
            ChunkNodes = new int[Information.TotalChunksPerBlock];
            NodesArray = new OctreeChildsArray<int>(new OctreeNode<int>(0, 0, 0, -1), Levels);
            // Splits from the root at chunk (0,0,0) with size C, handing OnNode each created node
            // so it can be labelled.
            NodesArray.Array[0].SubDivise(0, NodesArray, 0, 0, 0, 0, C, OnNode);
        }

        private void OnNode(int Index, int x, int y, int z, int Size)
        {
            int C = Information.ChunkPerBlock;
            // Same x-major id layout as Build's loop; with C = 4, chunk (1,2,3) is 1*16 + 2*4 + 3
            // = 27.
            int ChunkId = x * C * C + y * C + z;
            NodesArray.Array[Index].Data = ChunkId;
            // Only size-1 nodes stand for a single chunk, so only they are recorded as a chunk's
            // leaf.
            if (Size == 1)
                ChunkNodes[ChunkId] = Index;
        }

        private int GetOpenNode(int ChunkId)
        {
            // The open parent is the node currently shown for this chunk, whose Data is the chunk
            // that meshes it.
            return NodesArray.Array[ChunkNodes[ChunkId]].GetOpenParent(NodesArray);
        }

        public override int GetChunkParent(int ChunkId)
        {
            // Before BuildOctree or for an out-of-range id, a chunk is its own parent.
            if (NodesArray == null || ChunkId < 0 || ChunkId >= ChunkNodes.Length)
                return ChunkId;
            return NodesArray.Array[GetOpenNode(ChunkId)].Data;
        }

        public override int GetChunkLODLevel(int ChunkId)
        {
            if (NodesArray == null || ChunkId < 0 || ChunkId >= ChunkNodes.Length)
                return 0;
            // A node at MaxLevel gives 0; each level nearer the root adds one step of coarser
            // sampling.
            return NodesArray.MaxLevel - NodesArray.Array[GetOpenNode(ChunkId)].m_level;
        }

        /// <summary>
        /// Splits the nodes a viewer came close to and merges those it went away from. Each change
        /// is added to Updated: (node, true) when its children must be generated, (node, false)
        /// when the node itself must be.
        /// </summary>
        public void UpdateOctree(ActionThread Thread, bool Recursive, List<KeyValuePair<int, bool>> Updated)
        {
            if (NodesArray == null)
                return;
            UpdateNode(0, Recursive, Updated);
        }

        private void UpdateNode(int Index, bool Recursive, List<KeyValuePair<int, bool>> Updated)
        {
            OctreeNode<int> Node = NodesArray.Array[Index];
            // StartIndex -1 means the node has no child slots, so such a node is never opened.
            bool Split = Node.StartIndex != -1 && IsNear(Node);
            bool Has = NodesArray.Subdivided[Index];
            if (Split && !Has)
            {
                NodesArray.Open(Index);
                Updated.Add(new KeyValuePair<int, bool>(Index, true));
            }
            else if (!Split && Has)
            {
                NodesArray.Collapse(Index);
                Updated.Add(new KeyValuePair<int, bool>(Index, false));
                // A collapsed node's children are not visited.
                return;
            }
            // Non-recursive updates test only the root. Recursive ones descend into all eight
            // children of any node that should be split, whether just opened or already open.
            if (Split && Recursive)
            {
                for (int c = 0; c < 8; c++)
                    UpdateNode(Node.StartIndex + c, Recursive, Updated);
            }
        }

        private bool IsNear(OctreeNode<int> Node)
        {
            ITerrainCameraHandler Handler = ITerrainCameraHandler.Instance;
            NodeLevelInformation Levels = TransvoxelInfo != null ? TransvoxelInfo.NodeLevels : null;
            if (Handler == null || Handler.Container == null || Levels == null || Levels.Distances == null || Node.m_level >= Levels.Distances.Length)
                return true;
            Vector3 Size = Information.WorldChunkSize * Node.Size;
            // Node corner in world units; with a chunk size of 16, node (2,0,0) of size 2 spans
            // from WorldPosition + (32,0,0) over 32 units.
            Vector3 Min = WorldPosition + Vector3.Scale(new Vector3(Node.x, Node.y, Node.z), Information.WorldChunkSize);
            Bounds B = new Bounds(Min + Size * 0.5f, Size);
            Vector3 Viewer = Handler.Container.GetClosest(B.center, false);
            // Distance to the box's closest point is 0 when the viewer is inside, so a node
            // holding the viewer splits whenever its radius is positive.
            return Vector3.Distance(B.ClosestPoint(Viewer), Viewer) < Levels.Distances[Node.m_level] * Information.Scale;
        }

        /// <summary>
        /// Only the first chunk of a shown node is meshed, at the node's level of detail; the
        /// other chunks of the node get no mesh.
        /// </summary>
        public override void Generate(ActionThread Thread, ref TempMeshData Info, ref IMeshData Data, int ChunkId)
        {
            int Node = GetOpenNode(ChunkId);
            // The node's other chunks return without touching Data.
            if (NodesArray.Array[Node].Data != ChunkId)
                return;
            int Lod = NodesArray.MaxLevel - NodesArray.Array[Node].m_level;
            int V = Information.VoxelPerChunk;
            int x = 0, y = 0, z = 0;
            TerrainChunk.GetChunkStart(Information.ChunkPerBlock, V, ref x, ref y, ref z, ChunkId);

            ITransvoxelArray Array = TerrainManager.Instance.GetVoxelArray(V, Information.ChunkPerBlock) as ITransvoxelArray;
            if (Array == null)
            {
                // Without a transvoxel array the base generator is used and the computed Lod plays
                // no part.
                base.Generate(Thread, ref Info, ref Data, ChunkId);
                return;
            }
            IVoxelPalette Palette = TerrainManager.Instance.Palette;
            Array.Palette = Palette;
            Array.ChunkWorldPosition = GetChunkWorldPosition(ChunkId);
            // The mesh state, and with it whether UVs are built, depends on the node's level of
            // detail.
            Array.State = TerrainManager.Instance.GetMeshState(Lod);
            Array.GenerateUVs = (Array.State & MeshDataStates.UV) == MeshDataStates.UV;
            Array.Init(V, V, V, 3, Palette.DataCount);
            Array.LoadVoxels(this, Lod, x, y, z);
            // Close runs whether or not a mesh was generated.
            if (Array.IsValidChunk)
                Array.Generate(Thread, Array, TerrainManager.Instance.Informations, WorldPosition, ref Info, ref Data);
            Array.Close();
        }

        /// <summary>
        /// Building a node's mesh also removes the meshes of the node's other chunks.
        /// </summary>
        public override void Build(IMeshData Data, int ChunkId, bool Original = true, bool Combined = false, bool CanDisableChilds = true)
        {
            base.Build(Data, ChunkId, Original, Combined, CanDisableChilds);
            // Nothing is removed when the caller forbids it, before the octree exists, or once the
            // block is closed.
            if (!CanDisableChilds || NodesArray == null || HasState(TerrainBlockStates.CLOSED))
                return;
            int Node = GetOpenNode(ChunkId);
            // Only the node's own chunk clears the others, and a single-chunk node has none to
            // clear.
            if (NodesArray.Array[Node].Data != ChunkId || NodesArray.Array[Node].Size <= 1)
                return;
            OctreeNode<int> N = NodesArray.Array[Node];
            int C = Information.ChunkPerBlock;
            for (int x = N.x; x < N.x + N.Size; x++)
                for (int y = N.y; y < N.y + N.Size; y++)
                    for (int z = N.z; z < N.z + N.Size; z++)
                    {
                        // With C = 4, node (0,0,0) of size 2 covers ids 0,1,4,5,16,17,20,21; all
                        // but ChunkId are disabled where a chunk object exists.
                        int Id = x * C * C + y * C + z;
                        if (Id != ChunkId && HasScript[Id])
                            DisableMesh(Id);
                    }
        }

        /// <summary>
        /// Moves every chunk object of the block to its chunk's position.
        /// </summary>
        public override void RelocateChunks()
        {
            if (HasScript == null)
                return;
            for (int c = 0; c < Information.TotalChunksPerBlock; c++)
            {
                // Chunks without an object have nothing to move.
                if (!HasScript[c])
                    continue;
                TerrainChunkScript Script = GetChunkScript(c);
                if (Script != null)
                    Script.Relocate(this, TerrainChunk.GetWorldPosition(this, c), c);
            }
        }
    }
}

/*
 * Hands out pooled mesh-building objects for one PoolManager. The constructor looks up each named
 * pool once from the owner, and the getters draw from those pools. Submesh index arrays are
 * recycled separately, in stacks keyed by array length, so an array closed with CloseIndicesArray
 * comes back from GetIndicesArray for the same count. Material lists are copied to arrays in their
 * given order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Mesh-side pools of one PoolManager: temporary mesh builders, marching arrays, mesh data,
    /// index arrays and the game-object actions. MarchingPool holds one voxel array cached for the
    /// owning thread.
    /// </summary>
    public class UnityPool
    {
        public IVoxelArray MarchingPool;
        public PoolInfoRef TempChunkPool;
        public PoolInfoRef MarchingFluidPool;
        public PoolInfoRef GameObjectCreateActionPool;
        public PoolInfoRef GameObjectPoolRemoveActionListPool;
        private PoolInfoRef SimpleMeshPool, ColorUVMeshPool, CompleteMeshPool;
        /// <summary>
        /// Free index arrays grouped by their length; a stack can be left empty once all its arrays
        /// are taken again.
        /// </summary>
        private readonly Dictionary<int, Stack<int[][]>> IndicesArrays = new Dictionary<int, Stack<int[][]>>();

        public UnityPool(PoolManager Owner)
        {
            TempChunkPool = Owner.GetPool("TempMeshData");
            MarchingFluidPool = Owner.GetPool("MarchingFluidVoxelArray");
            GameObjectCreateActionPool = Owner.GetPool("CreateGameObjectAction");
            GameObjectPoolRemoveActionListPool = Owner.GetPool("GameObjectPoolRemoveListAction");
            SimpleMeshPool = Owner.GetPool("SimpleMeshData");
            ColorUVMeshPool = Owner.GetPool("ColorUVMeshData");
            CompleteMeshPool = Owner.GetPool("CompleteMeshData");
        }

        public IMeshData GetSimpleMeshData()
        {
            // All three getters build CompleteMeshData; they differ only in which named pool they
            // draw from.
            return SimpleMeshPool.GetData<CompleteMeshData>();
        }

        public IMeshData GetColorUVMeshData()
        {
            return ColorUVMeshPool.GetData<CompleteMeshData>();
        }

        public IMeshData GetCompleteMeshData()
        {
            return CompleteMeshPool.GetData<CompleteMeshData>();
        }

        /// <summary>
        /// An array of Count empty submesh index lists, reused from CloseIndicesArray when one of
        /// that size is waiting.
        /// </summary>
        public int[][] GetIndicesArray(int Count)
        {
            lock (IndicesArrays)
            {
                Stack<int[][]> Free;
                // When the key is missing or its stack is empty, control falls through and the new
                // array is made outside the lock.
                if (IndicesArrays.TryGetValue(Count, out Free) && Free.Count != 0)
                    return Free.Pop();
            }
            return new int[Count][];
        }

        public void CloseIndicesArray(int[][] Indices)
        {
            if (Indices == null)
                return;
            // Nulling every submesh slot makes a reused array look freshly allocated; e.g. a
            // closed int[3][] holding three index lists comes back from GetIndicesArray(3) with
            // three nulls.
            System.Array.Clear(Indices, 0, Indices.Length);
            lock (IndicesArrays)
            {
                Stack<int[][]> Free;
                if (!IndicesArrays.TryGetValue(Indices.Length, out Free))
                    IndicesArrays.Add(Indices.Length, Free = new Stack<int[][]>());
                Free.Push(Indices);
            }
        }

        public Material[] GetMaterials(List<MaterialIdInformation> Materials)
        {
            // One material per entry, in list order; an empty list gives an empty array.
            Material[] Result = new Material[Materials.Count];
            for (int i = 0; i < Result.Length; i++)
                Result[i] = Materials[i].Mat;
            return Result;
        }
    }
}

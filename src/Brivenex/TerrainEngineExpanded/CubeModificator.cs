using TerrainEngine;
using UnityEngine;

namespace Brivenex.TerrainEngineExpanded
{
    /// <summary>
    /// Box edit driven by flags: setting IsStarted queues one edit of Width x Height x Depth voxels,
    /// centred on the transform in x and z and rising Height voxels from three below the
    /// transform's voxel, and IsDone turns true once its flush has been applied (or at once when
    /// there is no terrain). The Terraformer's callers set it two above a road piece, walk or
    /// trailer, so its box starts at the layer under that footprint: a 4-high box empties that
    /// layer and three above, and a 1-high one lays that layer alone, under the footprint.
    /// </summary>
    public class CubeModificator : MonoBehaviour
    {
        [SerializeField]
        public int Width = 1;
        [SerializeField]
        public int Height = 1;
        [SerializeField]
        public int Depth = 1;
        [SerializeField]
        public VoxelModificationType ModType = VoxelModificationType.SET_VOLUME;
        [SerializeField]
        public int Type;
        [SerializeField]
        public float Volume;
        [SerializeField]
        public bool IsStarted;
        [SerializeField]
        public bool IsDone;

        private IAction FlushAction;
        private bool Flushing;

        void Update ()
        {
            if (IsStarted)
            {
                IsStarted = false;
                IsDone = false;
                Flushing = Modify ();
                IsDone = !Flushing;
            }
            else if (Flushing && (FlushAction == null || FlushAction.IsDone ()))
            {
                Flushing = false;
                IsDone = true;
            }
        }

        bool Modify ()
        {
            if (Manager.Instance == null || Manager.Instance.TerrainManager == null || Manager.Instance.TerrainManager.ModificationInterface == null)
            {
                return false;
            }

            TerrainBlock block = Manager.Instance.TerrainManager.GetBlockFromWorldPosition (transform.position);
            if (block == null)
            {
                return false;
            }

            VectorI3 origin = block.GetWorldVoxel (block.GetVoxelFromWorldPosition (transform.position, false));

            BoxRange box = new BoxRange ();
            box.Min = new VectorI3 (origin.x - Width / 2, origin.y - 3, origin.z - Depth / 2);
            box.Size = new VectorI3 (Mathf.Max (Width, 1), Mathf.Max (Height, 1), Mathf.Max (Depth, 1));
            box.Type = (byte)Type;
            box.Volume = Volume;
            box.ModType = ModType;

            ITerrainNetworkInterface modification = Manager.Instance.TerrainManager.ModificationInterface;
            modification.AddOperator (box);
            FlushAction = modification.Flush (ActionProcessor.Instance.UnityThread, TerrainThreads.INSTANT, TerrainThreads.ALL_THREADS, TerrainThreads.INSTANT);

            return FlushAction != null;
        }

        /// <summary>
        /// Exact box of Size voxels from Min, in world voxel coordinates.
        /// </summary>
        class BoxRange : ITerrainOperator
        {
            public VectorI3 Min;
            public VectorI3 Size;
            public byte Type;
            public float Volume;
            public VoxelModificationType ModType;

            public override void Flush (TerrainFlushAction Action, ITerrainContainer Container, CanModifyVoxel CanModify, CanModifyVoxel OnModify)
            {
                for (int x = 0; x < Size.x; x++)
                    for (int y = 0; y < Size.y; y++)
                        for (int z = 0; z < Size.z; z++)
                            ModifyVoxel (Action, Container, CanModify, OnModify, Min.x + x, Min.y + y, Min.z + z, Type, Volume, ModType);
            }
        }
    }
}

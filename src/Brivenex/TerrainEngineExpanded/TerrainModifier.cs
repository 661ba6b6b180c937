/*
 * Base component for voxel-editing shapes. It holds the shape size, voxel type, volume,
 * modification type and the threads used for flushing. ModifyVoxel finds the terrain block under
 * this object and hands it, with the position and Width, Height and Depth, to the virtual Modify.
 * Subclasses queue their operator there and store the flush in FlushAction, which IsFlushing
 * polls. In this base class Modify does nothing and Scan returns null.
 */
using UnityEngine;

namespace Brivenex.TerrainEngineExpanded
{
    public class TerrainModifier : MonoBehaviour
    {
        [SerializeField]
        public TerrainObject                    TObject;
        [SerializeField]
        public VoxelModificationType            ModType;
        [SerializeField]
        public int                              VoxelType;
        [SerializeField]
        public TerrainEngine.IAction            FlushAction;
        [SerializeField]
        public int                              Size = 1;
        [SerializeField]
        public int                              Width = 1;
        [SerializeField]
        public int                              Height = 1;
        [SerializeField]
        public int                              Depth = 1;
        [SerializeField]
        public float                            Volume = 1f;

        /// <summary>
        /// These thread choices are passed to the terrain flush by SphereModifier.
        /// </summary>
        public TerrainThreads FlushThread       = TerrainThreads.INSTANT;
        public TerrainThreads GenerateThread    = TerrainThreads.ALL_THREADS;
        public TerrainThreads BuildThread       = TerrainThreads.INSTANT;

        void Start ()
        {
            Initialize ();
        }

        /// <summary>
        /// The TerrainObject falls back to one on the same GameObject. FlushAction is cleared so
        /// IsFlushing is false until the first Modify.
        /// </summary>
        void Initialize ()
        {
            if (TObject == null)
            {
                TObject = GetComponent<TerrainObject> ();
            }

            FlushAction = null;
        }

        /// <summary>
        /// The result is false when no flush has been started yet.
        /// </summary>
        public virtual bool IsFlushing ()
        {
            return FlushAction != null && FlushAction.IsDone () == false;
        }

        public void ModifyVoxel ()
        {
            TerrainEngine.TerrainBlock  block;

            block = null;

            // The TerrainObject's position is updated first if it has no current block. If there
            // is still no block, or no TerrainObject, the terrain manager looks up the block at
            // this transform's world position.
            if (TObject != null)
            {
                if (TObject.CurrentBlock == null)
                {
                    TObject.UpdatePosition ();
                }

                block = TObject.CurrentBlock;
            }

            if (block == null)
            {
                block = Manager.Instance.TerrainManager.GetBlockFromWorldPosition (transform.position);
            }

            Modify (block, transform.position, Width, Height, Depth);
        }

        public virtual void Modify (TerrainEngine.TerrainBlock Block, Vector3 Position, int width, int height, int depth)
        {

        }

        public virtual TerrainChunkScript Scan ()
        {
            return null;
        }
    }
}

/*
 * Shapes a voxel edit as a sphere. The world position is converted to a voxel position in the
 * given block. A SphereOperator of radius Size is queued with this modifier's voxel type, volume
 * and modification type. A flush is then started and kept as FlushAction, so IsFlushing reports it
 * until it is done. Width, height and depth are not used here.
 */
using UnityEngine;

namespace Brivenex.TerrainEngineExpanded
{
    public class SphereModifier : TerrainModifier
    {
        public override void Modify (TerrainEngine.TerrainBlock Block, Vector3 Position, int width, int height, int depth)
        {
            if (Block == null)
            {
                Debug.LogError ("Modify Block == null " + Position);
                return;
            }

            VectorI3    voxelPosition;

            voxelPosition = Block.GetVoxelFromWorldPosition (Position, false);

            TerrainEngine.SphereOperator sphereAction = new TerrainEngine.SphereOperator ();

            sphereAction.InitPosition (Block, voxelPosition);
            sphereAction.Init ((byte)this.VoxelType, Volume, this.ModType, false);
            sphereAction.Radius = Size;

            Manager.Instance.TerrainManager.ModificationInterface.AddOperator (sphereAction);
        
            FlushAction = Manager.Instance.TerrainManager.ModificationInterface.Flush (ActionProcessor.Instance.UnityThread, FlushThread, GenerateThread, BuildThread);
        }

        /// <summary>
        /// The sphere starts half of Size above the modifier and sweeps down by Size on layer 8.
        /// For example, Size 4 gives radius 2, starting 2 above and sweeping 4. The result is the
        /// terrain chunk owning the hit collider, or null.
        /// </summary>
        public override TerrainChunkScript Scan ()
        {
            float radius = Size / 2f;
            Vector3 pos = transform.position;

            pos.y += radius;

            RaycastHit hit;

            if (Physics.SphereCast (pos, radius, Vector3.down, out hit, Size, 1 << 8) == true)
            {
                TerrainChunkScript chunk = TerrainManager.GetGameObjectChunk (hit.collider.gameObject);

                if (chunk == null)
                {
                    return null;
                }
                else
                {
                    return chunk;
                }
            }
        
            return null;
        }
    }
}

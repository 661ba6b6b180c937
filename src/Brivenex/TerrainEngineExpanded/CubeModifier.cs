/*
 * Applies a box-shaped voxel edit to the terrain and finds the terrain chunk under its volume.
 * Modify converts a world position to a voxel origin in the given block and queues a BoxOperator
 * of the given size. It then flushes the modification interface and stores the returned flush
 * action. Scan box-casts downward to find the chunk.
 */
using UnityEngine;

namespace Brivenex.TerrainEngineExpanded
{
    public class CubeModifier : TerrainModifier
    {
        public override void Modify(TerrainEngine.TerrainBlock Block, Vector3 Position, int width, int height, int depth)
        {

            // With no block, no voxel origin can be computed, so the method logs the position and
            // returns without queuing anything.
            if (Block == null) {
                Debug.LogError("Modify Block == null " + Position);
                return;
            }

            VectorI3 Origin = Block.GetVoxelFromWorldPosition(Position, false);

            TerrainEngine.BoxOperator BoxOperator = new TerrainEngine.BoxOperator();
            BoxOperator.InitPosition(Block, Origin);

            BoxOperator.Init((byte)VoxelType, Volume, ModType, false);
            BoxOperator.SizeX = width;
            BoxOperator.SizeY = height;
            BoxOperator.SizeZ = depth;

            Manager.Instance.TerrainManager.ModificationInterface.AddOperator(BoxOperator);

            // Flush runs after AddOperator so that the box just queued is included in it. The
            // action it returns is kept in FlushAction.
            FlushAction = Manager.Instance.TerrainManager.ModificationInterface.Flush(ActionProcessor.Instance.UnityThread, FlushThread, GenerateThread, BuildThread);
        }

        public override TerrainChunkScript Scan()
        {
            Vector3 position = transform.position;
            // The cast starts half the height above the transform and sweeps down by Height. For
            // example, with Height 4 at y 10, the box centre moves from y 12 to y 8. Only
            // colliders in layer mask 256 are hit, and a hit collider that is not a terrain chunk
            // makes Scan return null.
            position.y += Height / 2f;
            RaycastHit hit;

            if (Physics.BoxCast(position, new Vector3(Width, Height, Depth) / 2.0f, Vector3.down, out hit, transform.rotation, Height,
                256))
            {
                TerrainChunkScript chunk = TerrainManager.GetGameObjectChunk(hit.collider.gameObject);
                if (chunk == null)
                {
                    return null;
                }

                return chunk;
            }

            return null;
        }

    }
}

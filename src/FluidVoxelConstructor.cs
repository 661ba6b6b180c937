/*
 * Builds the render mesh for one fluid type in a chunk. It walks every voxel of the chunk through
 * a padded interpolation grid and emits faces where the fluid meets another type, a lower level of
 * itself, or type 0. It takes a pooled temporary mesh buffer and a pooled mesh data object and
 * fills the buffer through VoxelBlock.AddFace. It then moves the indices, vertices and UVs into
 * the mesh data and closes the buffer. The result is null, with the mesh data closed, when the
 * fluid type has no palette entry or the built mesh fails IsValid.
 */
using TerrainEngine;
using UnityEngine;

public class FluidVoxelConstructor : FluidMeshConstructor
{
    public FluidVoxelConstructor()
    {
    }

    public override IMeshData GenerateMesh(ActionThread Thread, TerrainBlock Terrain, int ChunkId, FluidDatas FData,
        FluidInterpolation FluidInterpolations, FluidInformation FInfo, byte Type)
    {
        TempMeshData DestinationData = Thread.Pool.UnityPool.TempChunkPool.GetData<TempMeshData>();
        IMeshData meshData = PoolManager.UPool.GetSimpleMeshData();
        // The whole fluid mesh is one submesh: one material slot and one index list.
        meshData.Materials = new Material[1];
        meshData.Indices = new int[1][];
        byte FluidType = Type;

        BlockInformation blockInfos = TerrainManager.Instance.Palette.GetVoxelData<BlockInformation>(FluidType);
        if (blockInfos == null)
        {
            // The pooled buffers go back before nothing is returned.
            DestinationData.Close();
            meshData.Close();
            return null;
        }
        if (meshData.Materials == null)
            return null;
        var manager = TerrainManager.Instance as VoxelManager;
        meshData.Materials[0] = (blockInfos.FluidMaterial);

        byte nDepth = 0;
        int nVolume = 0;
        int nLocalVolume = 0;

        // The chunk is walked as a cube with VoxelPerChunk cells on each axis.
        int xAxisN = TerrainManager.Instance.Informations.VoxelPerChunk;
        int yAxisN = TerrainManager.Instance.Informations.VoxelPerChunk;
        int zAxisN = TerrainManager.Instance.Informations.VoxelPerChunk;

        FluidTempBlock CurrentBlock;
        FluidTempBlock WBlock;
        // First pass: each fluid cell whose upper neighbour, at y + 2 in grid coordinates, holds
        // the same fluid type is assigned MaxVolume.
        for (int y = 0; y < yAxisN; y++)
        {
            for (int x = 0; x < xAxisN; x++)
            {
                for (int z = 0; z < zAxisN; z++)
                {
                    // The +1 offset leaves index 0 free for the neighbour at x - 1, y - 1 or z -
                    // 1, which the face loop reads.
                    CurrentBlock = FluidInterpolations[x + 1, y + 1, z + 1];
                    if (CurrentBlock.Volume > 0)
                    {
                        if (CurrentBlock.Type == FluidType)
                        {
                            if (FluidInterpolations[x + 1, y + 2, z + 1].Type == FluidType)
                            {
                                CurrentBlock.Volume = FluidData.MaxVolume;
                            }
                        }
                    }
                }
            }
        }


        float FullVolume = FluidData.MaxVolume;
        float VertHeight = 0f;

        for (int y = 0; y < yAxisN; y++)
        {
            for (int x = 0; x < xAxisN; x++)
            {
                for (int z = 0; z < zAxisN; z++)
                {
                    CurrentBlock = FluidInterpolations[x + 1, y + 1, z + 1];
                    nLocalVolume = CurrentBlock.Volume;
                    if (nLocalVolume > 0)
                    {
                        if (CurrentBlock.Type == FluidType)
                        {
                            // The level is a fraction of a full cell, raised to at least 0.1. For
                            // example, a cell holding a twentieth of FullVolume gives 0.05, which
                            // becomes 0.1.
                            float VerticalHeight = (float) nLocalVolume / (float)FullVolume;
                            if (VerticalHeight < 0.1f)
                                VerticalHeight = 0.1f;

                            // The face loop visits the six offsets in BlockHelper.direction, and
                            // facesEnum maps each one to the face id given to AddFace.
                            for (int Dir = 0; Dir < 6; Dir++)
                            {
                                VectorI3 ADir = BlockHelper.direction[Dir];
                                WBlock = FluidInterpolations[x + 1 + ADir.x, y + 1 + ADir.y, z + 1 + ADir.z];
                                nDepth = WBlock.Type;
                                nVolume = WBlock.Volume;
                                int ADir3 = ((byte) BlockHelper.facesEnum[Dir]);
                                // A neighbour of type 0 always gets a face, whatever the
                                // direction.
                                if (nDepth == 0)
                                {
                                    VoxelBlock.AddFace(manager, Terrain, FluidType, x, y, z, Dir,
                                        ADir3, ref DestinationData,
                                        Terrain.Information.Scale, 1f - VerticalHeight, 0f);
                                }
                                else if (Dir == 3)
                                {
                                    // For direction index 3, a face is drawn only against the same
                                    // fluid type below full volume. Any other non-zero type, or a
                                    // full neighbour, gets no face.
                                    if (nDepth != FluidType)
                                        continue;

                                    if (nVolume >= FullVolume)
                                        continue;

                                    VoxelBlock.AddFace(manager, Terrain, FluidType, x, y, z, Dir,
                                        ADir3, ref DestinationData,
                                        Terrain.Information.Scale, 1f - VerticalHeight, 0f);
                                }
                                else if (Dir == 2)
                                {
                                    // For direction index 2, a face is drawn unless the neighbour
                                    // is the same type with some volume. An empty neighbour or one
                                    // of another type gets a face.
                                    if (nDepth != CurrentBlock.Type || nVolume <= 0)
                                    {
                                        VoxelBlock.AddFace(manager, Terrain, FluidType, x, y, z, Dir,
                                            ADir3, ref DestinationData,
                                            Terrain.Information.Scale, 1f - VerticalHeight, 0f);
                                    }
                                }
                                else
                                {
                                    // The other directions draw only toward the same fluid at a
                                    // lower volume, passing 1 minus this cell's level and the
                                    // neighbour's level. For example, a full cell beside a
                                    // half-full one passes 0 and 0.5.
                                    if (nDepth != FluidType)
                                        continue;

                                    if (nVolume < nLocalVolume)
                                    {
                                        // WBlock.Block is compared by reference with this terrain
                                        // to tell a neighbour inside this block from one in an
                                        // adjacent block.
                                        if ((object) WBlock.Block == Terrain)
                                        {
                                            VertHeight = (float) nVolume / FullVolume;
                                            VoxelBlock.AddFace(manager, Terrain, FluidType, x, y,
                                                z,
                                                Dir, ADir3, ref DestinationData,
                                                Terrain.Information.Scale, 1f - VerticalHeight,
                                                VertHeight);
                                        }
                                        else
                                        {
                                            // A neighbour in another block gives its own level too.
                                            VertHeight = (float) nVolume / FullVolume;
                                            VoxelBlock.AddFace(manager, Terrain, FluidType, x, y, z, Dir,
                                                ADir3,
                                                ref DestinationData,
                                                Terrain.Information.Scale, 1f - VerticalHeight, VertHeight);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // The arrays are taken before DestinationData.Close, which is the last use of the
        // temporary buffer.
        meshData.Indices[0] = DestinationData.Triangles.Indices.ToArray();
        meshData.Vertices = DestinationData.Vertices.ToArray();
        meshData.UVs = DestinationData.Uvs.ToArray();

        DestinationData.Close();

        // When IsValid fails, the mesh data is closed and null is returned instead.
        if (!meshData.IsValid())
        {
            meshData.Close();
            meshData = null;
        }

        return meshData;
    }
}

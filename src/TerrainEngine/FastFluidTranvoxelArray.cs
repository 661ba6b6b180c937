/*
 * Fills the marching sample grid for a fluid chunk mesh. LoadVoxels reads terrain and fluid at
 * each sample, keeps only fluid types (solid terrain becomes empty), and records which materials
 * appear and whether the samples hold a surface. When a chunk with a surface is drawn at a coarser
 * level, it also samples the six face planes at half the spacing into voxelslod, for transitions
 * between levels. Samples outside the block come from neighbouring blocks through GetAroundBlock
 * and from that block's fluid data in the slot given by FData.CustomIndex.
 */
using System;

using UnityEngine;

namespace TerrainEngine
{
    public class FastFluidTranvoxelArray : ITransvoxelArray
    {
        /// <summary>
        /// Fluid data of the block being meshed. It must be set before LoadVoxels, which reads it
        /// for samples inside the block.
        /// </summary>
        public AdvancedFastFluidData FData;

        public FastFluidTranvoxelArray()
        {
        }

        public override void LoadVoxels(TerrainBlock Block, int m_lod, int StartX, int StartY, int StartZ)
        {
            // Sample spacing in voxels: 1 at LOD 0, 2 at LOD 1, 4 at LOD 2.
            int step = (int)Math.Pow(2, m_lod);
            int total = TerrainManager.Instance.Palette.DataCount;
            // One flag per palette entry. The array is reallocated only when the palette size
            // changes and is cleared on every call.
            if (ActiveSubMesh == null || ActiveSubMesh.Length != total)
                ActiveSubMesh = new bool[total];
            total--;
            for (; total >= 0; total--)
                ActiveSubMesh[total] = false;
            IsValidChunk = false;
            Count = 0;
            MaterialCount = 0;
            int x;
            int y;
            int z;
            int iterFace = 0;

            int cx;
            int cy;
            int cz;
            int axis_x;
            int axis_y;
            int axis_z;
            bool inx;
            bool iny;
            bool inIndexX = false;
            bool inIndexY = false;
            bool inIndexZ = false;
            byte type = 0;
            // Half-full threshold: a sample with at least this volume counts as inside.
            float volume = 0.5f;
            // Palette info is cached and reloaded only when the sample type differs from the
            // previous one, starting from type 0.
            MarchingInformation info = TerrainManager.Instance.Palette.GetVoxelData<MarchingInformation>(0);
            int id = 0;

            // Samples run from -1 to VoxelPerChunk + 1 on each axis, so with 16 voxels per chunk
            // each axis has 19 samples; id walks them with z fastest.
            int voxelArray = TransvoxelInfo.VoxelPerChunk + 2;
            int voxelArrayOff = TransvoxelInfo.VoxelPerChunk + 1;

            int chunkIndex;
            int blockIndex;
            int voxelIndex;
            int voxelIndexY;
            byte ctype = 0;
            float cVolume = 0f;

            TerrainInformationData tinfo = Block.Information;
            TerrainBlock cb = null;
            int blockVoxelPerChunk = tinfo.VoxelPerChunk;
            int blockTotalChunkPerAxis = tinfo.ChunkPerBlock;
            int blockVoxelPerAxis = tinfo.VoxelsPerAxis;
            int vcountlod = TransvoxelInfo.vcountlod;
            int vlenghtlod = TransvoxelInfo.vlenghtlod;
            for (x = -1; x < voxelArray; x++)
            {
                cx = StartX + x * step;
                inx = cx >= 0 && cx < blockVoxelPerAxis;
                // The inIndex flags mark samples 0 to VoxelPerChunk, the chunk's own range. The -1
                // and last samples are padding and don't count towards materials or validity.
                inIndexX = x >= 0 && x < voxelArrayOff;
                // Block-wide chunk and in-chunk voxel indices are built up per axis. For example,
                // with 16 voxels and 4 chunks per axis, (20, 5, 40) gives chunk 16 + 0 + 2 = 18
                // and voxel 1024 + 80 + 8 = 1112.
                chunkIndex = ((cx / blockVoxelPerChunk) * blockTotalChunkPerAxis * blockTotalChunkPerAxis);
                voxelIndex = (cx % blockVoxelPerChunk) * blockVoxelPerChunk * blockVoxelPerChunk;
                for (y = -1; y < voxelArray; y++)
                {
                    cy = StartY + y * step;
                    iny = cy >= 0 && cy < blockVoxelPerAxis;
                    inIndexY = y >= 0 && y < voxelArrayOff;
                    blockIndex = (cy / blockVoxelPerChunk) * blockTotalChunkPerAxis;
                    voxelIndexY = (cy % blockVoxelPerChunk) * blockVoxelPerChunk;
                    for (z = -1; z < voxelArray; z++)
                    {
                        cz = StartZ + z * step;

                        inIndexZ = inIndexX && inIndexY && z >= 0 && z < voxelArrayOff;
                        if (inx && iny && cz >= 0 && cz < blockVoxelPerAxis)
                        {
                            Block.Voxels.GetTypeAndVolume(cx, cy, cz, chunkIndex + blockIndex + (cz / blockVoxelPerChunk), voxelIndex + voxelIndexY + (cz % blockVoxelPerChunk), ref ctype, ref cVolume);

                            // Terrain at least half full wins; otherwise the fluid data at the
                            // same indices gives the type and volume.
                            if (ctype == 0 || cVolume < 0.5f)
                            {
                                FData.GetFluidTypeAndVolume(cx, cy, cz, chunkIndex + blockIndex + (cz / blockVoxelPerChunk), voxelIndex + voxelIndexY + (cz % blockVoxelPerChunk), ref ctype, ref cVolume);
                            }
                        }
                        else
                        {
                            axis_x = cx;
                            axis_y = cy;
                            axis_z = cz;
                            cb = Block.GetAroundBlock(ref axis_x, ref axis_y, ref axis_z) as TerrainBlock;
                            // With no block loaded there, the sample is empty.
                            if (cb == null)
                            {
                                ctype = 0;
                                cVolume = 0;
                            }
                            else
                            {
                                cb.Voxels.GetTypeAndVolume(axis_x, axis_y, axis_z, ref ctype, ref cVolume);
                                if (ctype == 0 || cVolume < 0.5f)
                                {
                                    ((cb.Voxels.Customs.array[FData.CustomIndex] as AdvancedFastFluidData)).GetFluidTypeAndVolume(axis_x, axis_y, axis_z, ref ctype, ref cVolume);
                                }
                            }
                        }
                        if (ctype != 0)
                        {
                            if (ctype != type)
                            {
                                type = ctype;
                                info = TerrainManager.Instance.Palette.GetVoxelData<MarchingInformation>(ctype);
                            }
                            // With splat set, the sample's type is swapped for MainVoxelId when
                            // one is given. VOriginalType always keeps the type that was read.
                            if (info.UseSplat)
                            {
                                voxels[id].VOriginalType = ctype;
                                if (info.MainVoxelId != 0)
                                    ctype = info.MainVoxelId;
                            }
                            else
                                voxels[id].VOriginalType = ctype;
                            // Non-fluid types, terrain included, become empty samples, so the mesh
                            // follows only the fluid surface.
                            if (info.VoxelType != VoxelTypes.FLUID)
                            {
                                ctype = 0;
                                cVolume = 0;
                            }
                            else
                            {
                                if (inIndexZ && !IsValidChunk && cVolume >= volume)
                                {
                                    IsValidChunk = info.VoxelType == VoxelTypes.TRANSLUCENT;
                                    Count++;
                                }
                                // Each fluid type in the chunk's own range enables its submesh
                                // once, and MaterialCount counts them.
                                if (inIndexZ && !ActiveSubMesh[ctype])
                                {
                                    ActiveSubMesh[ctype] = true;
                                    MaterialCount++;
                                }
                            }
                        }
                        else
                            cVolume = 0;
                        // Volume is written only for non-empty samples.
                        voxels[id].VType = ctype;
                        if (ctype != 0)
                            voxels[id].Volume = cVolume;

                        // Until a surface is found, iterFace counts in-range samples and Count
                        // counts the full ones among them. Once Count is non-zero and differs from
                        // iterFace, the samples are mixed and the chunk is valid. For example, a
                        // full first sample (Count 1, iterFace 1) followed by a non-full one
                        // (iterFace 2) makes it valid; all empty or all full leaves it invalid.
                        if (inIndexZ && !IsValidChunk)
                        {
                            iterFace++;
                            if (Count != 0 && Count != iterFace)
                                IsValidChunk = true;
                        }

                        id++;
                    }
                }
            }

            // LODDING UP
            if (IsValidChunk && m_lod > 0)
            {
                step = step / 2;
                VectorI3 ms;
                VectorI3 me;
                // The six ranges from TransvoxelInfo.toIterate each select one face plane.
                // GetLodInterpolationIndex turns the offset from the range start into the
                // voxelslod slot.
                for (int axisIndex = 0; axisIndex < 6; axisIndex++)
                {
                    ms = TransvoxelInfo.toIterate[axisIndex][0];
                    me = TransvoxelInfo.toIterate[axisIndex][1];

                    // The palette cache restarts from type 0 for each face.
                    type = 0;
                    info = TerrainManager.Instance.Palette.GetVoxelData<MarchingInformation>(0);

                    // Here x is not really x unless for axisIndex < 2
                    for (x = ms.x; x < me.x; x++)
                    {
                        cx = StartX + (x) * step;
                        inx = cx >= 0 && cx < blockVoxelPerAxis;
                        inIndexX = x >= 0 && x < voxelArrayOff;
                        chunkIndex = ((cx / blockVoxelPerChunk) * blockTotalChunkPerAxis * blockTotalChunkPerAxis);
                        voxelIndex = (cx % blockVoxelPerChunk) * blockVoxelPerChunk * blockVoxelPerChunk;
                        for (y = ms.y; y < me.y; y++)
                        {
                            cy = StartY + (y) * step;
                            iny = cy >= 0 && cy < blockVoxelPerAxis;
                            inIndexY = y >= 0 && y < voxelArrayOff;
                            blockIndex = (cy / blockVoxelPerChunk) * blockTotalChunkPerAxis;
                            voxelIndexY = (cy % blockVoxelPerChunk) * blockVoxelPerChunk;
                            for (z = ms.z; z < me.z; z++)
                            {
                                cz = StartZ + (z) * step;
                                inIndexZ = inIndexX && inIndexY && z >= 0 && z < voxelArrayOff;

                                id = ITransvoxelArray.GetLodInterpolationIndex(x - ms.x, y - ms.y, z - ms.z, axisIndex, vcountlod, vlenghtlod);

                                if (inx && iny && cz >= 0 && cz < blockVoxelPerAxis)
                                {
                                    Block.Voxels.GetTypeAndVolume(cx, cy, cz, chunkIndex + blockIndex + (cz / blockVoxelPerChunk), voxelIndex + voxelIndexY + (cz % blockVoxelPerChunk), ref ctype, ref cVolume);

                                    if (ctype == 0 || cVolume < 0.5f)
                                    {
                                        // Inside the block, the fluid is read by coordinates alone
                                        // rather than by the precomputed indices.
                                        FData.GetFluidTypeAndVolume(cx, cy, cz, ref ctype, ref cVolume);
                                    }
                                }
                                else
                                {
                                    axis_x = cx;
                                    axis_y = cy;
                                    axis_z = cz;
                                    cb = Block.GetAroundBlock(ref axis_x, ref axis_y, ref axis_z) as TerrainBlock;
                                    if (cb == null)
                                    {
                                        ctype = 0;
                                        cVolume = 0;
                                    }
                                    else
                                    {
                                        cb.Voxels.GetTypeAndVolume(axis_x, axis_y, axis_z, ref ctype, ref cVolume);
                                        if (ctype == 0 || cVolume < 0.5f)
                                        {
                                            ((cb.Voxels.Customs.array[FData.CustomIndex] as AdvancedFastFluidData)).GetFluidTypeAndVolume(axis_x, axis_y, axis_z, ref ctype, ref cVolume);
                                        }
                                    }
                                }
                                if (ctype != 0)
                                {
                                    if (ctype != type)
                                    {
                                        type = ctype;
                                        info = TerrainManager.Instance.Palette.GetVoxelData<MarchingInformation>(ctype);
                                    }
                                    if (info.UseSplat)
                                    {
                                        voxelslod[id].VOriginalType = ctype;
                                        if (info.MainVoxelId != 0)
                                            ctype = info.MainVoxelId;
                                    }
                                    else
                                        voxelslod[id].VOriginalType = ctype;
                                    // Same rules as the main grid: non-fluid types become empty
                                    // and fluid types enable submeshes, but validity is not
                                    // counted here.
                                    if (info.VoxelType != VoxelTypes.FLUID)
                                    {
                                        cVolume = 0;
                                        ctype = 0;
                                    }
                                    else if (inIndexZ && !ActiveSubMesh[ctype])
                                    {
                                        ActiveSubMesh[ctype] = true;
                                        MaterialCount++;
                                    }
                                }
                                else
                                    cVolume = 0;
                                voxelslod[id].VType = ctype;
                                if (ctype != 0)
                                    voxelslod[id].Volume = cVolume;
                            }
                        }
                    }
                }
            }
        }
    }
}

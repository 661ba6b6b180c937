/*
 * Fills the transvoxel voxel grid of one chunk from AdvancedFluidData, sampling every 2^lod voxels
 * and reading samples beyond the block's edges from neighbouring blocks. Non-fluid palette types
 * are stored as empty and split voxels are mapped to their main voxel. Each fluid type seen inside
 * the chunk marks its sub-mesh active and raises MaterialCount. The chunk counts as valid only
 * when its interior holds samples both at or above 0.5 volume and below it. Only then, for lod
 * above 0, does a second pass fill the six transition faces at half the step.
 */
using System;


using UnityEngine;

namespace TerrainEngine
{
    public class FluidTransvoxelArray : ITransvoxelArray
    {
        public int InternalIndex;

        public FluidTransvoxelArray()
        {
        }

        public override void Clear()
        {
            base.Clear();
        }

        public override void LoadVoxels(TerrainBlock Block, int m_lod, int StartX, int StartY, int StartZ)
        {
            base.LoadVoxels(Block, m_lod, StartX, StartY, StartZ );
            // Sampling step in voxels: lod 0 reads each voxel, lod 2 every fourth.
            int IOffset = (int)(Math.Pow(2, m_lod));
            int PaletteCount = TerrainManager.Instance.Palette.DataCount;

            // Reallocated only when the palette size changed; otherwise every flag is reset to
            // false below.
            if (ActiveSubMesh == null || ActiveSubMesh.Length != PaletteCount)
                ActiveSubMesh = new bool[PaletteCount];

            PaletteCount--;

            for (; PaletteCount >= 0; PaletteCount--)
                ActiveSubMesh[PaletteCount] = false;

            IsValidChunk = false;

            bool IValidChunk = false;
            int V = 0;
            Count = 0;
            MaterialCount = 0;

            int x, y, z;
            int Index = 0;
            int NewRealX, NewRealY, NewRealZ;
            bool InBox, YInBox, ZInBox;

            bool HasBottom = false,
                 HasInside = false;

            byte type = 0;
            // Volume at which an interior sample counts as filled.
            float min = 0.5f;
            MarchingInformation information = TerrainManager.Instance.Palette.GetVoxelData<MarchingInformation>(0);
            int b=0;

            // Samples run from -1 to VoxelPerChunk + 1 on each axis, so 16 voxels per chunk give
            // 19 samples. EndBox bounds the interior samples 0 to VoxelPerChunk used for validity
            // and sub-mesh tracking.
            int LoopEnd = TransvoxelInfo.VoxelPerChunk + 2;
            int EndBox = TransvoxelInfo.VoxelPerChunk + 1;

            TerrainInformationData Info = Block.Information;

            TerrainBlock T = null;
            byte type2 = 0;
            float vol2 = 0;
            int customIndex = InternalIndex;
            AdvancedFluidData Cust = Block.Voxels.Customs.array[customIndex] as AdvancedFluidData;
            AdvancedFluidData Cust2 = null;

            int VoxelPerChunk = Info.VoxelPerChunk;
            int ChunkPerBlock = Info.ChunkPerBlock;
            int VoxelsPerAxis = Info.VoxelsPerAxis;
            int vcountlod = TransvoxelInfo.vcountlod;
            int vlenghtlod = TransvoxelInfo.vlenghtlod;
            byte type4 = 0;
            // InBox and ZInBox test whether the sample's X and Y lie inside the block; YInBox and
            // HasBottom test whether x and y are interior samples. Index advances with z
            // innermost, following the nesting of these loops.
            for (x = -1; x < LoopEnd; x++)
            {
                NewRealX = StartX + x * IOffset;
                InBox = NewRealX >= 0 && NewRealX < VoxelsPerAxis;
                YInBox = x >= 0 && x < EndBox;
                for (y = -1; y < LoopEnd; y++)
                {
                    NewRealY = StartY + y * IOffset;
                    ZInBox = NewRealY >= 0 && NewRealY < VoxelsPerAxis;
                    HasBottom = y >= 0 && y < EndBox;
                    for (z = -1; z < LoopEnd; z++)
                    {
                        NewRealZ = StartZ + z * IOffset;
                        HasInside = YInBox && HasBottom && z >= 0 && z < EndBox;
                        // Outside the block, the neighbour from GetAroundBlock is read with
                        // coordinates rewritten into that block; no neighbour means empty.
                        if (InBox && ZInBox && NewRealZ >= 0 && NewRealZ < VoxelsPerAxis)
                        {
                            Cust.GetTypeAndVolume(NewRealX, NewRealY, NewRealZ, ref type, ref vol2);
                        }
                        else
                        {
                            int newx = NewRealX ;
                            int newy = NewRealY ;
                            int newz = NewRealZ ;
                            T = Block.GetAroundBlock(ref newx, ref newy, ref newz) as TerrainBlock;
                            if (T == null)
                            {
                                type = 0;
                                vol2 = 0;
                            }
                            else
                            {
                                Cust2 = T.Voxels.Customs.array[customIndex] as AdvancedFluidData;
                                Cust2.GetTypeAndVolume(newx, newy, newz, ref type, ref vol2);

                            }
                        }

                        if (type!= 0)
                        {
                            // Palette info is fetched again only when the type differs from the
                            // one last looked up.
                            if (type != type2)
                            {
                                type2 = type;
                                information = TerrainManager.Instance.Palette.GetVoxelData<MarchingInformation>(type);
                            }

                            // Split voxels are replaced by their main voxel id before sub-mesh
                            // marking.
                            if (information.UseSplat && information.MainVoxelId != 0)
                                type = information.MainVoxelId;

                            if (information.VoxelType != VoxelTypes.FLUID)
                            {
                                voxels[Index].VType = 0;
                                type = 0;
                                vol2 = 0;
                            }
                            else
                            {
                                if (HasInside)
                                {
                                    // V counts filled interior samples only while the chunk is not
                                    // yet valid.
                                    if (!IValidChunk && vol2 >= min)
                                    {
                                        IValidChunk = information.VoxelType == VoxelTypes.TRANSLUCENT;
                                        V++;
                                    }
                                    // type4 skips repeated checks for runs of one type;
                                    // ActiveSubMesh counts each type once in MaterialCount.
                                    if (type4 != type && !ActiveSubMesh[type])
                                    {
                                        type4 = type;
                                        ActiveSubMesh[type] = true;
                                        MaterialCount++;
                                    }
                                }
                                voxels[Index].VType = type;
                                voxels[Index].Volume = vol2;
                            }
                        }
                        else
                        {
                            vol2 = 0;
                            voxels[Index].VType = 0;
                        }

                        // b counts interior samples seen while the chunk is not yet valid. A
                        // nonzero V that differs from b means both filled and unfilled samples
                        // were seen. For example, filled, filled, empty gives V 2 and b 3, so the
                        // chunk turns valid. All filled keeps V equal to b, and all empty keeps V
                        // at 0.
                        if (HasInside && !IValidChunk)
                        {
                            b++;
                            if (V != 0 && V != b)
                                IValidChunk = true;
                        }

                        Index++;
                    }
                }
            }

            IsValidChunk = IValidChunk;
            // Count takes V, which stops growing once the chunk turned valid.
            Count = V;

            if (IsValidChunk && m_lod > 0)
            {
                // Half the step, so the faces are sampled twice as finely: lod 1 gives a step of
                // 1.
                int offsettorid = IOffset / 2;

                VectorI3 Xav, Xv;
                for (int i = 0; i < 6; i++)
                {

                    // toIterate holds the start and end sample bounds of face i; the type cache
                    // and palette info restart for each face.
                    Xav = TransvoxelInfo.toIterate[i][0];
                    Xv = TransvoxelInfo.toIterate[i][1];

                    type2 = 0;
                    information = TerrainManager.Instance.Palette.GetVoxelData<MarchingInformation>(0);
                    for (x = Xav.x; x < Xv.x; x++)
                    {
                        NewRealX = StartX + x * offsettorid;

                        InBox = NewRealX >= 0 && NewRealX < VoxelsPerAxis;
                        YInBox = x >= 0 && x < EndBox;
                        for (y = Xav.y; y < Xv.y; y++)
                        {
                            NewRealY = StartY + y * offsettorid;

                            ZInBox = NewRealY >= 0 && NewRealY < VoxelsPerAxis;
                            HasBottom = y >= 0 && y < EndBox;
                            for (z = Xav.z; z < Xv.z; z++)
                            {
                                NewRealZ = StartZ + z * offsettorid;
                                HasInside = YInBox && HasBottom && z >= 0 && z < EndBox;
                                // Maps the face-relative sample to its slot in voxelslod.
                                Index = ITransvoxelArray.GetLodInterpolationIndex(x - Xav.x, y - Xav.y, z - Xav.z, i, vcountlod, vlenghtlod);

                                if (InBox && ZInBox && NewRealZ >= 0 && NewRealZ < VoxelsPerAxis)
                                {
                                    Cust.GetTypeAndVolume(NewRealX, NewRealY, NewRealZ, ref type, ref vol2);
                                }
                                else
                                {
                                    int newx = NewRealX;
                                    int newy = NewRealY;
                                    int newz = NewRealZ;
                                    T = Block.GetAroundBlock(ref newx, ref newy, ref newz) as TerrainBlock;
                                    if (T == null)
                                    {
                                        type = 0;
                                        vol2 = 0;
                                    }
                                    else
                                    {
                                        Cust2 = T.Voxels.Customs.array[customIndex] as AdvancedFluidData;
                                        Cust2.GetTypeAndVolume(newx, newy, newz, ref type, ref vol2);
                                    }
                                }

                                if (type != 0)
                                {
                                    if (type != type2)
                                    {
                                        type2 = type;
                                        information = TerrainManager.Instance.Palette.GetVoxelData<MarchingInformation>(type);
                                    }

                                    // VOriginalType keeps the type as read, before any split
                                    // mapping.
                                    if (information.UseSplat && information.MainVoxelId != 0)
                                    {
                                        voxelslod[Index].VOriginalType = type;
                                        type = information.MainVoxelId;
                                    }
                                    else
                                        voxelslod[Index].VOriginalType = type;

                                    if (information.VoxelType != VoxelTypes.FLUID)
                                    {
                                        vol2 = 0;
                                        type = 0;
                                        voxelslod[Index].VType = 0;
                                    }
                                    else
                                    {
                                        if (HasInside)
                                        {
                                            if (type4 != type && !ActiveSubMesh[type])
                                            {
                                                type4 = type;
                                                ActiveSubMesh[type] = true;
                                                MaterialCount++;
                                            }
                                        }
                                        voxelslod[Index].VType = type;
                                        voxelslod[Index].Volume = vol2;
                                    }
                                }
                                else
                                {
                                    vol2 = 0;
                                    voxelslod[Index].VType = 0;
                                }
                            }
                        }
                    }
                }
            }
        }



    }
}

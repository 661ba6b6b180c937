/*
 * Turns a terrain block's voxels into marching-cubes meshes, one chunk at a time. Generate finds
 * the chunk's first voxel, then GetInterpolations samples type and volume into a padded grid of
 * cells taken from a per-thread pool. Cells outside this block are read from neighbouring blocks
 * through GetMarchingInterpolation, and GetInterpolations also decides whether the chunk can
 * contain a surface. A chunk without one is closed at once. Otherwise the manager's options are
 * copied onto the grid, IMarchingCubesAlgorithm.Generate runs, and the grid is closed afterwards.
 */
using UnityEngine;

namespace TerrainEngine
{
    public class MarchingBlock : TerrainBlock
    {
        public MarchingBlock(TerrainManager Manager)
            : base(Manager.Informations)
        {           
        }

        public MarchingBlock(TerrainInformation Information)
            : base(Information)
        {
        }

        public override VectorI3 GetVoxelFromWorldPosition(Vector3 WorldPosition,bool Remove)
        {
            // Dividing the offset from the block origin by the scale gives the position in voxel
            // units.
            Vector3 v = (WorldPosition - this.WorldPosition) / Information.Scale;
            return new VectorI3(v.x, v.y, v.z);
        }

        public byte GetMarchingInterpolation(int x, int y,int z, ref MarchingInterpolationInfo Info,bool Safe)
        {
            // Safe means x, y and z all lie inside this block, so its own voxels are read
            // directly.
            if (Safe)
            {
                Voxels.GetTypeAndVolume(x, y, z, ref Info.VType, ref Info.Volume);
                return Info.VType;
            }
            else
            {
                // The coordinates are passed by reference to GetAroundBlock, and the neighbouring
                // block it returns is read with them.
                TerrainBlock Block = GetAroundBlock(ref x, ref y, ref z) as TerrainBlock;
                // A missing or closed neighbour marks the cell as a border and reports type 0
                // without writing VType or Volume.
                if (Block == null || Block.HasState(TerrainBlockStates.CLOSED))
                {
                    Info.Border = true;
                    return 0;
                }

                Block.Voxels.GetTypeAndVolume(x, y, z, ref Info.VType, ref Info.Volume);
                return Info.VType;
            }
        }

        public virtual MarchingVoxelArray GetInterpolations(ActionThread Thread, int StartX, int StartY, int StartZ, int SizeX, int SizeY, int SizeZ,int PaletteCount, ref bool IsValidChunk)
        {
            bool VisibleX, VisibleY, VisibleZ;
            bool Start_x = false, Start_y = false, Start_z = false;           
            byte Type;            
            byte Last = 0;
            int x, y, z;          
            int VisibleCount = 0,TestCount = 0,TestCount2 = 0;
            
            // MI and Last start at palette entry 0. They are refetched only when the type differs
            // from the previous cell's, which saves lookups along runs of one voxel type.
            MarchingInformation MI = TerrainManager.Instance.Palette.GetVoxelData<MarchingInformation>(0);

            // The grid is cached on the thread's pool, so each thread reuses one array from chunk
            // to chunk.
            MarchingVoxelArray Temp = Thread.Pool.UnityPool.MarchingPool as MarchingVoxelArray;

            if (Temp == null)
            {
                Temp = new MarchingVoxelArray();
                Thread.Pool.UnityPool.MarchingPool = Temp;
            }

            // Each axis gets three extra cells, because sampling starts one voxel before the chunk
            // and ends two after it. With VoxelPerChunk 16, the size becomes 19 and x runs from
            // StartX - 1 to StartX + 17.
            SizeX += 3;
            SizeY += 3;
            SizeZ += 3;

            Temp.Init(SizeX, SizeY, SizeZ, 3,PaletteCount);
                       
            MarchingInterpolationInfo Info = null;

            for (int X = 0; X < SizeX; X++)
            {
                x = StartX + X - 1;
                VisibleX = x > -1 && x < Voxels.VoxelsPerAxis;
                // Start_x holds for X from 1 to SizeX - 2, which is voxels StartX to StartX + 16
                // in the 16-voxel example. Only cells that are interior on all three axes feed the
                // validity test and the active-material list.
                Start_x = X != 0 && X < (SizeX - 1);

                for (int Y = 0; Y < SizeY; Y++)
                {
                    y = StartY + Y - 1;
                    VisibleY = y > -1 && y < Voxels.VoxelsPerAxis;
                    Start_y = Y != 0 && Y < (SizeY - 1);

                    for (int Z = 0; Z < SizeZ; Z++)
                    {
                        z = StartZ + Z - 1;
                        // TestCount walks Temp in x, y, z order, which matches the flat layout x *
                        // SizeY * SizeZ + y * SizeZ + z.
                        Info = Temp.Temp[TestCount];
                        Info.ClearIndices();
                        TestCount++;
                        // State must be reset here because the Full, Border and Enclose setters
                        // can only add flags.
                        Info.State = MarchingInterpolationInfo.InterpolationState.NONE;

                        VisibleZ = z > -1 && z < Voxels.VoxelsPerAxis;
                        Start_z = Start_x && Start_y && Z != 0 && Z < (SizeZ - 1);
                                                 
                        // If this block is closed, every cell takes the else branch and becomes
                        // empty.
                        if (!HasState(TerrainBlockStates.CLOSED) && (Type = GetMarchingInterpolation(x, y, z, ref Info, VisibleX && VisibleY && VisibleZ)) != BlockManager.None)
                        {
                            if (Type != Last)
                            {
                                Last = Type;
                                MI = TerrainManager.Instance.Palette.GetVoxelData<MarchingInformation>(Type);
                            }

                            Info.Info = MI;

                            // A splat follower takes its main entry's id, so all cells of one
                            // splat group compare as the same type.
                            if (MI.UseSplat && MI.MainVoxelId != 0)
                                Info.VType = MI.MainVoxelId;

                            // A fluid cell is emptied and drops its palette entry, so it adds no
                            // surface to this mesh.
                            if ((Info.VoxelType = MI.VoxelType) == VoxelTypes.FLUID)
                            {
                                Info.Volume = 0;
                                Info.VType = 0;
                                Info.Full = false;
                                Info.Info = null;
                            }
                            else
                            {
                                // Until the chunk is known to be valid, each interior cell with
                                // volume of at least 0.5 counts as full, and a single full
                                // translucent cell makes the chunk valid at once.
                                if (Start_x && Start_y && Start_z && !IsValidChunk)
                                {
                                    if (Info.Volume >= 0.5f)
                                    {
                                        Info.Full = true;
                                        IsValidChunk = Info.VoxelType == VoxelTypes.TRANSLUCENT;
                                        VisibleCount++;
                                    }
                                    else
                                    {
                                        Info.Full = false;
                                    }
                                }
                                else
                                {
                                    Info.Full = Info.Volume >= 0.5f;
                                }
                                if (Start_x && Start_y && Start_z)
                                {
                                    // Materials are registered only from interior cells, using the
                                    // palette type from before any splat substitution.
                                    Temp.ActiveMaterial(Type);
                                }
                            }
                        }
                        else
                        {
                            Info.VoxelType = VoxelTypes.OPAQUE;
                            Info.VType = 0;
                            Info.Volume = 0;
                        }
                            
                        // The chunk becomes valid once its interior mixes full and non-full cells.
                        // For example, a full first cell gives VisibleCount 1 and TestCount2 1,
                        // and an empty second cell gives 1 against 2, so the chunk is valid. An
                        // interior that is all full and opaque, or all empty, stays invalid.
                        if (Start_x && Start_y && Start_z && !IsValidChunk)
                        {                            
                            TestCount2++;
                            if (VisibleCount != 0 && VisibleCount != TestCount2)
                            {
                                IsValidChunk = true;
                            }
                        }
                    }
                }
            }
            return Temp;
        }

        public override void Generate(ActionThread Thread, ref TempMeshData Info, ref IMeshData Data, int ChunkId)
        {
            int W = Information.VoxelPerChunk;
            int H = Information.VoxelPerChunk;
            int D = Information.VoxelPerChunk;

            int x = 0, y = 0, z = 0;

            // x, y and z receive the chunk's first voxel inside this block.
            TerrainChunk.GetChunkStart(Information.ChunkPerBlock, Information.VoxelPerChunk, ref x, ref y, ref z, ChunkId);
            bool IsValidChunk = false;

            MarchingVoxelArray Temp = GetInterpolations(Thread, x, y, z, W, H, D,TerrainManager.Instance.Palette.DataCount,ref IsValidChunk);

            // This chunk can produce no surface, so the pooled grid is closed and no mesh is
            // built.
            if (!IsValidChunk)
            {
                Temp.Close();
                return;            
            }

            Temp.OptimizeEnclose = TerrainManager.Instance.HasTerrainOption(TerrainManager.TerrainOptions.MARCHING_OPTIMIZE_ENCLOSE);

            Temp.OptimizeMesh = TerrainManager.Instance.HasTerrainOption(TerrainManager.TerrainOptions.MARCHING_OPTIMIZE_MESH);
            Temp.CheckBorders = TerrainManager.Instance.HasTerrainOption(TerrainManager.TerrainOptions.OPTIMIZE_BORDERS);
            Temp.SmoothTransition = TerrainManager.Instance.HasTerrainOption(TerrainManager.TerrainOptions.MARCHING_SMOOTH);

            // Colors and UVs are generated only when the manager's default mesh state has those
            // bits set.
            Temp.GenerateColors = (TerrainManager.Instance.DefaultMeshState & MeshDataStates.COLORS) == MeshDataStates.COLORS;
            Temp.GenerateUV = (TerrainManager.Instance.DefaultMeshState & MeshDataStates.UV) == MeshDataStates.UV;

            Temp.BorderChunk = TerrainChunk.IsBorder(Information.ChunkPerBlock, ChunkId);
            Temp.Palette = TerrainManager.Instance.Palette;          

            IMarchingCubesAlgorithm.Generate(Thread, Temp, TerrainManager.Instance.Informations, GetChunkWorldPosition(ChunkId), ref Info, ref Data);
            Temp.Close();
        }
    }
}

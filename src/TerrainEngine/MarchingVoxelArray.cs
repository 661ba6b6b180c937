/*
 * Keeps a reusable three-dimensional grid of cells stored flat in x, y, z order, along with the
 * per-chunk switches that the marching-cubes pass reads. Init calls the base Init, records the
 * last index on each axis and calls InitArray. InitArray allocates or grows Temp and, only when
 * the dimensions change, refills every cell and links it to its neighbours. LoadVoxels samples a
 * block into the grid with the same rules as MarchingBlock.GetInterpolations, and Generate hands
 * the grid to IMarchingCubesAlgorithm. Temp never shrinks, so slots past SizeX * SizeY * SizeZ are
 * kept but not used.
 */
using UnityEngine;
using System;

namespace TerrainEngine
{            
    public class MarchingVoxelArray : IVoxelArray
    {
        /// <summary>
        /// These are the last index on each axis (size minus 1), which Link uses to stop at the
        /// edges.
        /// </summary>
        public int ISizeX, ISizeY, ISizeZ;
        public Vector3[] _tmpVertices;
        public MarchingInterpolationInfo[] Temp;

        /// <summary>
        /// These hold the dimensions the cells were last filled and linked for, and a change in
        /// them triggers FillArray.
        /// </summary>
        private int LastSizeX,LastSizeY,LastSizeZ;

        public bool OptimizeEnclose;
        public bool OptimizeMesh;
        public bool CheckBorders;
        public bool SmoothTransition;
        public bool GenerateColors;
        public bool GenerateUV;
        public bool BorderChunk;

        public MarchingVoxelArray()
        {
        }

        public override void GetTypeAndVolume(int x, int y, int z, ref byte Type, ref float Volume)
        {
    // This computes the flat index: with SizeY = SizeZ = 19, cell (1, 2, 3) is 1 * 361 + 2 * 19 +
    // 3 = 402.
    x = (x * SizeY * SizeZ) + (y * SizeZ) + z;

            Type = Temp[x].VType;
            Volume = Temp[x].Volume;
        }

        public override void SetTypeAndVolume(int x, int y, int z, byte Type, float Volume)
        {
    x = (x * SizeY * SizeZ) + (y * SizeZ) + z;

            Temp[x].VType = Type;
            Temp[x].Volume = Volume;
            // FULL is cleared first because the Full setter can only add the flag. It is then set
            // again for a non-zero type whose volume is at least 0.5.
            Temp[x].State &= ~MarchingInterpolationInfo.InterpolationState.FULL;
            Temp[x].Full = Type != 0 && Volume >= 0.5f;
        }

        public byte GetMarchingInterpolation(TerrainBlock Block,int x, int y, int z, ref MarchingInterpolationInfo Info, bool Safe)
        {
            // This is the same lookup as MarchingBlock.GetMarchingInterpolation but for a block
            // passed in. A missing or closed neighbour marks the cell as a border and returns type
            // 0.
            if (Safe)
            {
                Block.Voxels.GetTypeAndVolume(x, y, z, ref Info.VType, ref Info.Volume);
                return Info.VType;
            }
            else
            {
                TerrainBlock Test = Block.GetAroundBlock(ref x, ref y, ref z) as TerrainBlock;
                if (Test == null || Test.HasState(TerrainBlockStates.CLOSED))
                {
                    Info.Border = true;
                    return 0;
                }

                Test.Voxels.GetTypeAndVolume(x, y, z, ref Info.VType, ref Info.Volume);
                return Info.VType;
            }
        }

        public override void LoadVoxels(TerrainBlock Block, int m_lod, int StartX, int StartY, int StartZ)
        {
            bool VisibleX, VisibleY, VisibleZ;
            bool Start_x = false, Start_y = false, Start_z = false;
            byte Type;            
            byte Last = 0;
            int x, y, z;
            int VisibleCount = 0, TestCount = 0, TestCount2 = 0;

            // SizeX, SizeY and SizeZ already include the padding from Init, so Init must run
            // first. Cell X maps to voxel StartX + X - 1.
            MarchingInformation MI = Palette.GetVoxelData<MarchingInformation>(0);

            MarchingInterpolationInfo Info = null;

            for (int X = 0; X < SizeX; X++)
            {
                x = StartX + X - 1;
                VisibleX = x > -1 && x < Block.Voxels.VoxelsPerAxis;
                Start_x = X != 0 && X < (SizeX - 1);

                for (int Y = 0; Y < SizeY; Y++)
                {
                    y = StartY + Y - 1;
                    VisibleY = y > -1 && y < Block.Voxels.VoxelsPerAxis;
                    Start_y = Y != 0 && Y < (SizeY - 1);

                    for (int Z = 0; Z < SizeZ; Z++)
                    {
                        z = StartZ + Z - 1;
                        Info = Temp[TestCount];
                        Info.ClearIndices();                        
                        TestCount++;
                        Info.State = MarchingInterpolationInfo.InterpolationState.NONE;
                        VisibleZ = z > -1 && z < Block.Voxels.VoxelsPerAxis;                       
                        Start_z = Start_x && Start_y && Z != 0 && Z < (SizeZ - 1);

                        // Unlike MarchingBlock.GetInterpolations, this method doesn't check
                        // whether the block itself is closed, only its neighbours.
                        if ((Type = GetMarchingInterpolation(Block, x, y, z, ref Info, VisibleX && VisibleY && VisibleZ)) != BlockManager.None)
                        {
                            if (Type != Last)
                            {
                                Last = Type;
                                MI = Palette.GetVoxelData<MarchingInformation>(Type);
                            }

                            Info.Info = MI;
                            if (MI.UseSplat && MI.MainVoxelId != 0)
                                Info.VType = MI.MainVoxelId;

                            if ((Info.VoxelType = MI.VoxelType) == VoxelTypes.FLUID)
                            {
                                Info.Volume = 0;
                                Info.VType = 0;
                                Info.Full = false;
                                Info.Info = null;
                            }
                            else
                            {
                                // Interior cells feed the validity test and the material list,
                                // while padding cells only get Full from their volume.
                                if (Start_x && Start_y && Start_z)
                                {                                   

                                    // This method only ever sets IsValidChunk to true and never
                                    // clears it.
                                    if (!IsValidChunk)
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
                                        ActiveMaterial(Type);
                                }
                                else
                                {
                                    Info.Full = Info.Volume >= 0.5f;
                                }
                            }
                        }
                        else
                        {
                            Info.VoxelType = VoxelTypes.OPAQUE;
                            Info.VType = 0;
                            Info.Volume = 0;
                        }
                        
                        // As in GetInterpolations, a mix of full and non-full interior cells marks
                        // the chunk valid.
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
        }

        public override void Generate(ActionThread Thread, IVoxelArray VoxelData, TerrainInformation Information, Vector3 WorldPosition, ref TempMeshData Info, ref IMeshData MData)
        {
            IMarchingCubesAlgorithm.Generate(Thread, VoxelData, Information, WorldPosition, ref Info, ref MData);
        }

        public override void Init(int SizeX, int SizeY, int SizeZ,int BorderSize,int PaletteCount)
        {
            base.Init(SizeX, SizeY, SizeZ,BorderSize,PaletteCount);

            // MaterialCount is reset before the ActiveMaterial calls of the new fill.
            MaterialCount = 0;
            ISizeX = SizeX - 1;
            ISizeY = SizeY - 1;
            ISizeZ = SizeZ - 1;

            // The scratch vertex buffer is allocated once and kept across Init calls.
            if (_tmpVertices == null)
                _tmpVertices = new Vector3[12];

            InitArray();
        }


        public void InitArray()
        {
            bool IsNew = false;
            // A null grid is allocated at full size and marked new, so FillArray creates every
            // cell.
            if (Temp == null)
            {
                Temp = new MarchingInterpolationInfo[SizeX * SizeY * SizeZ];
                IsNew = true;
            }
            else if(Temp.Length < (SizeX * SizeY * SizeZ))
            {
                // When the grid grows, existing cells are reset before Array.Resize. The added
                // slots are null, and FillArray creates cells for them.
                for (int y = Temp.Length - 1; y >= 0;y--)
                {
                    Temp[y].Init(0, 0, 0, 0, 0);
                }
                Array.Resize(ref Temp, SizeX * SizeY * SizeZ);            
            }
            
            // Cells are refilled and relinked only on first use or when the dimensions change.
            // With the same size the old links stay valid, and the loaders reset each cell's
            // state.
            if(IsNew || LastSizeX != SizeX || LastSizeY != SizeY || LastSizeZ != SizeZ)
            {
                LastSizeX = SizeX;
                LastSizeY = SizeY;
                LastSizeZ = SizeZ;

                FillArray(IsNew);
            }
        }

        public void FillArray(bool IsNew)
        {
            int TestCount = 0;

            #region SAFE_ZONE
            // A reused array can mix null slots left by a resize with old cells, so each slot is
            // either created or reinitialised in place.
            if (!IsNew)
            {
                for (int x = 0; x < SizeX; x++)
                {
                    for (int y = 0; y < SizeY; y++)
                    {
                        for (int z = 0; z < SizeZ; z++)
                        {
                            if (Temp[TestCount] == null)
                                Temp[TestCount] = new MarchingInterpolationInfo(x, y, z, 0, 0);
                            else
                                Temp[TestCount].Init(x, y, z, 0, 0);
                            TestCount++;
                        }
                    }
                }
            }
            else
            {
                for (int x = 0; x < SizeX; x++)
                {
                    for (int y = 0; y < SizeY; y++)
                    {
                        for (int z = 0; z < SizeZ; z++)
                        {
                            Temp[TestCount] = new MarchingInterpolationInfo(x, y, z, 0, 0);
                            TestCount++;
                        }
                    }
                }
            }
            #endregion

            #region LINK_TO
            // Linking runs only after every cell exists, because Link reads neighbouring slots
            // through the indexer.
            TestCount = 0;
            for (int x = 0; x < SizeX; x++)
            {
                for (int y = 0; y < SizeY; y++)
                {
                    for (int z = 0; z < SizeZ; z++)
                    {
                        Temp[TestCount].Link(this);
                        TestCount++;
                    }
                }
            }
            #endregion
        }

        public int GetId(int x, int y, int z)
        {
            // This uses the same flat layout as Temp: (0, 0, 1) is the slot after (0, 0, 0), and
            // each step in x advances SizeY * SizeZ slots.
            return (x * SizeY * SizeZ) + (y * SizeZ) + z;                       
        }

        public MarchingInterpolationInfo this[int x, int y, int z]
        {
            get { return  Temp[(x * SizeY * SizeZ) + (y * SizeZ) + z]; }
            set {
                Temp[(x * SizeY * SizeZ) + (y * SizeZ) + z] = value;
            }
        } 
    }
}

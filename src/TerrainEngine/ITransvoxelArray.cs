using System;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Voxel samples of one chunk at a level of detail: 2^lod voxels apart, from -1 to
    /// VoxelPerChunk + 1 per axis (x-major, z fastest). voxelslod holds the six transition faces
    /// at half the step. LoadVoxels reads the terrain; Generate meshes the samples.
    /// </summary>
    public class ITransvoxelArray : IVoxelArray
    {
        public struct TransvoxelVoxel
        {
            public byte VType;
            public byte VOriginalType;
            public float Volume;
        }

        public TransvoxelInformation TransvoxelInfo;
        public bool GenerateUVs;
        public TransvoxelVoxel[] voxels;
        public TransvoxelVoxel[] voxelslod;
        public int Count;
        public int Lod;
        public int Stride = 1;

        /// <summary>
        /// Sizes are the chunk's voxel counts; the sample grid adds 3 per axis.
        /// </summary>
        public override void Init(int SizeX, int SizeY, int SizeZ, int BorderSize, int PaletteCount)
        {
            base.Init(SizeX + 3, SizeY + 3, SizeZ + 3, 3, PaletteCount);
            int Total = this.SizeX * this.SizeY * this.SizeZ;
            if (voxels == null || voxels.Length < Total)
                voxels = new TransvoxelVoxel[Total];
            int Lods = TransvoxelInfo != null ? TransvoxelInfo.voxelCountLodAll : 0;
            if (voxelslod == null || voxelslod.Length < Lods)
                voxelslod = new TransvoxelVoxel[Lods];
        }

        /// <summary>
        /// Index in voxelslod of sample (x,y,z) of transition face Axis (0,1: x faces; 2,3: y;
        /// 4,5: z), the face's own axis coordinate being 0.
        /// </summary>
        public static int GetLodInterpolationIndex(int x, int y, int z, int Axis, int vcountlod, int vlenghtlod)
        {
            int d = Axis / 2;
            int a = d == 0 ? y : x, b = d == 2 ? y : z;
            return Axis * vcountlod + a * vlenghtlod + b;
        }

        public override void GetTypeAndVolume(int x, int y, int z, ref byte Type, ref float Volume)
        {
            int i = (x * SizeY + y) * SizeZ + z;
            Type = voxels[i].VType;
            Volume = voxels[i].Volume;
        }

        public override void SetTypeAndVolume(int x, int y, int z, byte Type, float Volume)
        {
            int i = (x * SizeY + y) * SizeZ + z;
            voxels[i].VType = voxels[i].VOriginalType = Type;
            voxels[i].Volume = Volume;
        }

        /// <summary>
        /// Samples the terrain of Block (and its neighbours) for the chunk starting at voxel
        /// (StartX, StartY, StartZ). Fluids are left out; splat voxels take their group's main id.
        /// The chunk is valid when its inner samples are partly solid (or translucent).
        /// </summary>
        public override void LoadVoxels(TerrainBlock Block, int m_lod, int StartX, int StartY, int StartZ)
        {
            Lod = m_lod;
            Stride = 1 << m_lod;
            int V = SizeX - 3, N = Block.Information.VoxelsPerAxis;
            IVoxelPalette P = Palette != null ? Palette : TerrainManager.Instance.Palette;
            MarchingInformation MI = null;
            byte Last = 0;
            int Full = 0, Inner = 0;
            IsValidChunk = false;
            MaterialCount = 0;
            for (int i = 0; i < ActiveSubMesh.Length; i++)
                ActiveSubMesh[i] = false;

            int Index = 0;
            byte Type = 0;
            float Volume = 0;
            for (int x = -1; x <= V + 1; x++)
                for (int y = -1; y <= V + 1; y++)
                    for (int z = -1; z <= V + 1; z++, Index++)
                    {
                        int rx = StartX + x * Stride, ry = StartY + y * Stride, rz = StartZ + z * Stride;
                        TerrainBlock B = Block;
                        if (rx < 0 || ry < 0 || rz < 0 || rx >= N || ry >= N || rz >= N)
                            B = Block.GetAroundBlock(ref rx, ref ry, ref rz) as TerrainBlock;
                        if (B == null || B.Voxels == null || B.HasState(TerrainBlockStates.CLOSED))
                        {
                            Type = 0;
                            Volume = 0;
                        }
                        else
                            B.Voxels.GetTypeAndVolume(rx, ry, rz, ref Type, ref Volume);

                        voxels[Index].VOriginalType = Type;
                        if (Type != 0)
                        {
                            if (MI == null || Type != Last)
                            {
                                Last = Type;
                                MI = P.GetVoxelData<MarchingInformation>(Type);
                            }
                            if (MI != null && MI.VoxelType == VoxelTypes.FLUID)
                            {
                                Type = 0;
                                Volume = 0;
                            }
                            else if (MI != null && MI.UseSplat && MI.MainVoxelId != 0)
                                Type = MI.MainVoxelId;
                        }
                        voxels[Index].VType = Type;
                        voxels[Index].Volume = Volume;

                        if (x >= 0 && y >= 0 && z >= 0 && x <= V && y <= V && z <= V)
                        {
                            Inner++;
                            if (Type != 0 && Volume >= TerrainInformation.Isolevel)
                            {
                                Full++;
                                if (MI != null && MI.VoxelType == VoxelTypes.TRANSLUCENT)
                                    IsValidChunk = true;
                            }
                            if (Type != 0 && Type < ActiveSubMesh.Length)
                                ActiveMaterial(Type);
                        }
                    }
            Count = Full;
            if (Full != 0 && Full != Inner)
                IsValidChunk = true;
        }

        public override void Generate(ActionThread Thread, IVoxelArray VoxelData, TerrainInformation Information, Vector3 WorldPosition, ref TempMeshData Info, ref IMeshData MData)
        {
            IMarchingCubesAlgorithm.Generate(Thread, VoxelData, Information, ChunkWorldPosition, ref Info, ref MData);
        }
    }

    /// <summary>
    /// The terrain's transvoxel array (pooled per chunk size by TransvoxelManager.GetVoxelArray).
    /// </summary>
    public class TransvoxelArray : ITransvoxelArray
    {
    }
}

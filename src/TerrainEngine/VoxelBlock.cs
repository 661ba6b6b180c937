using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Voxel samples of a cube of the terrain, Border voxels wider than Size on every side.
    /// </summary>
    public class VoxelTempData : IPoolable
    {
        public int Size, Border, Length;
        public byte[] Types;
        public float[] Volumes;

        public void Init(int Size, int Border)
        {
            this.Size = Size;
            this.Border = Border;
            Length = Size + Border * 2;
            int Total = Length * Length * Length;
            if (Types == null || Types.Length < Total)
            {
                Types = new byte[Total];
                Volumes = new float[Total];
            }
        }

        /// <summary>
        /// Index of sample (x,y,z), 0 being the first voxel inside the border.
        /// </summary>
        public int GetIndex(int x, int y, int z)
        {
            return ((x + Border) * Length + y + Border) * Length + z + Border;
        }
    }

    /// <summary>
    /// Cube-voxel block: every solid voxel (type set, volume at least 0.5, not a fluid) shows its
    /// faces that touch an empty voxel, textured from the voxel palette's atlas and coloured by
    /// its palette entry's colour generators. Fluid voxels show their faces toward voxels that are
    /// neither solid nor the same fluid, in one submesh per fluid with its (alpha) FluidMaterial.
    /// </summary>
    public class VoxelBlock : TerrainBlock
    {
        public VoxelManager Manager;

        private static readonly Vector3[] Normals = { Vector3.left, Vector3.right, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };

        public VoxelBlock(VoxelManager Manager)
            : base(Manager.Informations)
        {
            this.Manager = Manager;
        }

        public VoxelTempData GetTempData(ActionThread Thread, int x, int y, int z, int Size, int Border)
        {
            VoxelTempData Data = Thread.Pool.GetData<VoxelTempData>("VoxelTempData", false);
            Data.Init(Size, Border);
            byte Type = 0;
            float Volume = 0;
            for (int i = -Border; i < Size + Border; i++)
                for (int j = -Border; j < Size + Border; j++)
                    for (int k = -Border; k < Size + Border; k++)
                    {
                        GetByteAndFloat(x + i, y + j, z + k, ref Type, ref Volume, false);
                        int Index = Data.GetIndex(i, j, k);
                        Data.Types[Index] = Type;
                        Data.Volumes[Index] = Volume;
                    }
            return Data;
        }

        private bool IsSolid(VoxelTempData Temp, int Index)
        {
            byte Type = Temp.Types[Index];
            return Type != 0 && Temp.Volumes[Index] >= 0.5f && GetVoxelType(Type) != VoxelTypes.FLUID;
        }

        private bool IsFluid(VoxelTempData Temp, int Index)
        {
            byte Type = Temp.Types[Index];
            return Type != 0 && Temp.Volumes[Index] >= 0.5f && GetVoxelType(Type) == VoxelTypes.FLUID;
        }

        /// <summary>
        /// Meshes the Size cube of Temp into Data, vertices relative to the cube's first voxel (the
        /// mesh is placed there): the opaque faces first, then one submesh per fluid found.
        /// (wx,wy,wz) is that voxel and Border the border Temp was sampled with, both already held
        /// by Temp. With NoBorders, faces toward samples outside the cube are left out.
        /// </summary>
        public static void Generate(VoxelBlock Block, TempMeshData Info, IMeshData Data, VoxelTempData Temp, int wx, int wy, int wz, int sx, int sy, int sz, int Border, bool NoBorders)
        {
            Info.Clear();
            List<int[]> Indices = new List<int[]>();
            List<Material> Materials = new List<Material>();
            Materials.Add(Block.Manager != null && Block.Manager.WorldSharedMaterial != null ? Block.Manager.WorldSharedMaterial[0] : null);
            List<byte> Fluids = new List<byte>();
            // Pass 0 meshes the solid voxels, each later pass one fluid type.
            for (int Pass = 0; Pass == 0 || Pass <= Fluids.Count; Pass++)
            {
                for (int x = 0; x < sx; x++)
                    for (int y = 0; y < sy; y++)
                        for (int z = 0; z < sz; z++)
                        {
                            int Index = Temp.GetIndex(x, y, z);
                            byte Type = Temp.Types[Index];
                            if (Pass == 0 && Block.IsFluid(Temp, Index) && !Fluids.Contains(Type))
                                Fluids.Add(Type);
                            if (Pass == 0 ? !Block.IsSolid(Temp, Index) : !Block.IsFluid(Temp, Index) || Type != Fluids[Pass - 1])
                                continue;
                            for (int Dir = 0; Dir < 6; Dir++)
                            {
                                VectorI3 D = BlockHelper.direction[Dir];
                                int nx = x + D.x, ny = y + D.y, nz = z + D.z;
                                bool Outside = nx < 0 || ny < 0 || nz < 0 || nx >= sx || ny >= sy || nz >= sz;
                                if (Outside && NoBorders)
                                    continue;
                                int Next = Temp.GetIndex(nx, ny, nz);
                                if (Block.IsSolid(Temp, Next) || (Pass != 0 && Temp.Types[Next] == Type && Block.IsFluid(Temp, Next)))
                                    continue;
                                AddFace(Block.Manager, Block, Type, x, y, z, Dir, (byte)BlockHelper.facesEnum[Dir], ref Info, Block.Information.Scale, 0f, 0f);
                            }
                        }
                Indices.Add(Info.Triangles.Indices.ToArray());
                Info.Triangles.Indices.ClearFast();
                if (Pass != 0)
                {
                    BlockInformation Fluid = TerrainManager.Instance.Palette.GetVoxelData<BlockInformation>(Fluids[Pass - 1]);
                    Materials.Add(Fluid != null && Fluid.FluidMaterial != null ? Fluid.FluidMaterial : Block.Manager != null ? Block.Manager.WorldTextureMaterialAlpha : null);
                }
            }
            Data.Vertices = Info.Vertices.ToArray();
            Data.Normals = Info.Normals.ToArray();
            Data.UVs = Info.Uvs.ToArray();
            Data.Colors = Info.Colors.ToArray();
            Data.Indices = Indices.ToArray();
            Data.Materials = Materials.ToArray();
            Data.States = TerrainManager.Instance != null ? TerrainManager.Instance.DefaultMeshState : Data.States;
        }

        public override void Generate(ActionThread Thread, ref TempMeshData Info, ref IMeshData Data, int ChunkId)
        {
            int V = Information.VoxelPerChunk;
            int x = 0, y = 0, z = 0;
            TerrainChunk.GetChunkStart(Information.ChunkPerBlock, V, ref x, ref y, ref z, ChunkId);
            VoxelTempData Temp = GetTempData(Thread, x, y, z, V, 1);
            if (Info == null)
                Info = Thread.Pool.UnityPool.TempChunkPool.GetData<TempMeshData>();
            Data = PoolManager.UPool.GetSimpleMeshData();
            Generate(this, Info, Data, Temp, x, y, z, V, V, V, 1, false);
            Temp.Close();
        }

        /// <summary>
        /// Adds the face Dir (BlockHelper.direction order) of voxel (x,y,z) to Info: its top
        /// lowered by TopOffset, a side's bottom raised by BottomHeight (both in voxels), UVs from
        /// the palette's face FaceEnum of Type, vertex colours from Type's colour generators that
        /// allow the face (white otherwise). With the manager's BuildType VERTICES_5 the face gets
        /// a centre vertex and four triangles, else two.
        /// </summary>
        public static void AddFace(VoxelManager Manager, TerrainBlock Block, byte Type, int x, int y, int z, int Dir, int FaceEnum, ref TempMeshData Info, float Scale, float TopOffset, float BottomHeight)
        {
            Vector3 N = Normals[Dir];
            Vector3 Min = new Vector3(x, y + (Dir == 2 || Dir == 3 ? 0 : BottomHeight), z);
            Vector3 Max = new Vector3(x + 1, y + 1 - TopOffset, z + 1);
            Vector3 U, Vv, A;
            if (Dir < 2)
            {
                A = new Vector3(Dir == 1 ? Max.x : Min.x, Min.y, Min.z);
                U = new Vector3(0, Max.y - Min.y, 0);
                Vv = new Vector3(0, 0, 1);
            }
            else if (Dir < 4)
            {
                A = new Vector3(Min.x, Dir == 2 ? Max.y : Min.y, Min.z);
                U = new Vector3(0, 0, 1);
                Vv = new Vector3(1, 0, 0);
            }
            else
            {
                A = new Vector3(Min.x, Min.y, Dir == 4 ? Max.z : Min.z);
                U = new Vector3(1, 0, 0);
                Vv = new Vector3(0, Max.y - Min.y, 0);
            }
            if (Vector3.Dot(Vector3.Cross(U, Vv), N) < 0)
            {
                Vector3 T = U;
                U = Vv;
                Vv = T;
            }
            int Start = Info.Vertices.Count;
            bool Center = Manager != null && Manager.BuildType == VoxelManager.BuildTypes.VERTICES_5;
            Vector3[] P = { A, A + U, A + U + Vv, A + Vv, A + (U + Vv) * 0.5f };
            IVoxelPalette Palette = TerrainManager.Instance != null ? TerrainManager.Instance.Palette : null;
            BlockInformation Entry = Palette != null ? Palette.GetVoxelData<BlockInformation>(Type) : null;
            Vector3 Origin = Block != null ? new Vector3(Block.WorldVoxel.x, Block.WorldVoxel.y, Block.WorldVoxel.z) : Vector3.zero;
            Vector2 Middle = Vector2.zero;
            for (int i = 0; i < (Center ? 5 : 4); i++)
            {
                Info.Vertices.Add(P[i] * Scale);
                Info.Normals.Add(N);
                Vector2 Uv = i == 4 ? Middle * 0.25f : Palette != null ? Palette.GetUv(Type, FaceEnum, i) : new Vector2(i == 1 || i == 2 ? 1 : 0, i >= 2 ? 1 : 0);
                Middle += Uv;
                Info.Uvs.Add(Uv);
                Color C = Color.white;
                if (Entry != null && Entry.ColorGenerators != null)
                {
                    Vector3 W = Origin + P[i];
                    foreach (IColorGenerator Generator in Entry.ColorGenerators)
                        if (Generator != null && Generator.IsAllowedFace((BlockHelper.BlockFace)FaceEnum))
                            C = Generator.GenerateColor(W.x, W.y, W.z, FaceEnum, C);
                }
                Info.Colors.Add(C);
            }
            FList<int> I = Info.Triangles.Indices;
            if (Center)
            {
                for (int i = 0; i < 4; i++)
                {
                    I.Add(Start + i);
                    I.Add(Start + (i + 1) % 4);
                    I.Add(Start + 4);
                }
                return;
            }
            I.Add(Start);
            I.Add(Start + 1);
            I.Add(Start + 2);
            I.Add(Start);
            I.Add(Start + 2);
            I.Add(Start + 3);
        }
    }

    /// <summary>
    /// Block of the hexagonal-cell engine.
    /// </summary>
    public class HexagonalBlock : TerrainBlock
    {
        public HexagonalBlock(TerrainInformation Information)
            : base(Information)
        {
        }
    }

    /// <summary>
    /// A cube-engine palette entry: top, bottom and side textures (their atlas ids), the fluid
    /// material and the colour generators.
    /// </summary>
    [Serializable]
    public class BlockInformation : VoxelInformation
    {
        public Texture2D Top, Bottom, Side;
        [NonSerialized]
        public int TopID, BottomID, SideID;
        public Material FluidMaterial;
        public IColorGenerator[] ColorGenerators = new IColorGenerator[0];
    }

    /// <summary>
    /// Atlas UVs of a cube block: BlockFaces[face, corner] for the faces Top, Side, Bottom, each
    /// rect inset by (decX, decY).
    /// </summary>
    public class BlockUVCoordinates
    {
        public Vector2[,] BlockFaces = new Vector2[3, 4];

        public BlockUVCoordinates(Rect Top, Rect Side, Rect Bottom, float decX, float decY)
        {
            Rect[] R = { Top, Side, Bottom };
            for (int f = 0; f < 3; f++)
            {
                BlockFaces[f, 0] = new Vector2(R[f].xMin + decX, R[f].yMin + decY);
                BlockFaces[f, 1] = new Vector2(R[f].xMax - decX, R[f].yMin + decY);
                BlockFaces[f, 2] = new Vector2(R[f].xMax - decX, R[f].yMax - decY);
                BlockFaces[f, 3] = new Vector2(R[f].xMin + decX, R[f].yMax - decY);
            }
        }
    }
}

/*
 * Holds the data of the construction kit, where pieces with their own meshes are placed on a voxel
 * grid. CKDatas stores each voxel's type, texture and rotation in per-chunk byte arrays, creates a
 * chunk's arrays on its first non-empty write, and saves only chunks that exist.
 * CKVoxelInformation holds a piece's seven side meshes and maps sides under rotation.
 * TempVoxelPool and TempMesh are scratch grids and builders whose geometry, with normals and
 * tangents recalculated, becomes a TempMeshArray that CKChunkScript uploads to a Unity mesh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace TerrainEngine.ConstructionKit
{
    /// <summary>
    /// One construction-kit edit: a voxel given in the coordinates of chunk Chunk, and its new
    /// type, texture and rotation (quarter turns around Y).
    /// </summary>
    public struct CKVoxelModification
    {
        public TerrainChunkRef Chunk;
        public int x, y, z;
        public byte Type;
        public byte Texture;
        public byte Rotation;

        public CKVoxelModification(TerrainChunkRef Chunk, int x, int y, int z, byte Type, byte Texture, byte Rotation)
        {
            this.Chunk = Chunk;
            this.x = x;
            this.y = y;
            this.z = z;
            this.Type = Type;
            this.Texture = Texture;
            this.Rotation = Rotation;
        }
    }

    /// <summary>
    /// Construction-kit voxels of one block: type, texture and rotation per voxel, stored per
    /// chunk (a chunk's arrays exist once it holds a piece). Type 0 is empty.
    /// </summary>
    public class CKDatas : ICustomTerrainData
    {
        /// <summary>
        /// The three arrays are parallel and share the flat index from Information.GetVoxelFlatten.
        /// </summary>
        public class CKChunk
        {
            public byte[] Types, Textures, Rotations;

            public CKChunk(int Count)
            {
                Types = new byte[Count];
                Textures = new byte[Count];
                Rotations = new byte[Count];
            }
        }

        public CKChunk[] CKChunks;

        public override void Init(TerrainDatas Terrain)
        {
            base.Init(Terrain);
            // The array is reallocated only when it is missing or the chunk count per block has
            // changed; a change drops all stored chunks.
            if (CKChunks == null || CKChunks.Length != Information.TotalChunksPerBlock)
                CKChunks = new CKChunk[Information.TotalChunksPerBlock];
        }

        /// <summary>
        /// Each axis must lie in 0..VoxelsPerAxis-1, so x = -1 or x = VoxelsPerAxis fails. On
        /// failure both outputs are 0.
        /// </summary>
        private bool Locate(int x, int y, int z, out int ChunkId, out int Index)
        {
            int N = Information.VoxelsPerAxis;
            ChunkId = Index = 0;
            if (x < 0 || y < 0 || z < 0 || x >= N || y >= N || z >= N)
                return false;
            ChunkId = Information.GetChunkIdFromVoxels(x, y, z);
            Index = Information.GetVoxelFlatten(x, y, z);
            return true;
        }

        public byte GetType(int x, int y, int z)
        {
            int ChunkId, Index;
            // A chunk with no arrays reads as type 0, the same as an empty voxel.
            if (!Locate(x, y, z, out ChunkId, out Index) || CKChunks[ChunkId] == null)
                return 0;
            return CKChunks[ChunkId].Types[Index];
        }

        /// <summary>
        /// Reads the voxel; returns its type (0 when empty, then the refs are left unchanged).
        /// </summary>
        public byte GetValues(int x, int y, int z, ref byte Type, ref byte Texture, ref byte Rotation)
        {
            int ChunkId, Index;
            // For an empty voxel only Type is zeroed; Texture and Rotation keep the caller's
            // values.
            if (!Locate(x, y, z, out ChunkId, out Index) || CKChunks[ChunkId] == null || CKChunks[ChunkId].Types[Index] == 0)
            {
                Type = 0;
                return 0;
            }
            CKChunk C = CKChunks[ChunkId];
            Type = C.Types[Index];
            Texture = C.Textures[Index];
            Rotation = C.Rotations[Index];
            return Type;
        }

        public void SetValues(int x, int y, int z, byte Type, byte Texture, byte Rotation)
        {
            int ChunkId, Index;
            if (!Locate(x, y, z, out ChunkId, out Index))
                return;
            CKChunk C = CKChunks[ChunkId];
            if (C == null)
            {
                // Writing empty into a chunk with no arrays allocates nothing. Writing 0 into an
                // existing chunk stores it, and the chunk is kept and still saved.
                if (Type == 0)
                    return;
                C = CKChunks[ChunkId] = new CKChunk(Information.TotalVoxelsPerChunk);
            }
            C.Types[Index] = Type;
            C.Textures[Index] = Texture;
            C.Rotations[Index] = Rotation;
            Dirty = true;
        }

        public bool HasVolume(int x, int y, int z)
        {
            return GetType(x, y, z) != 0;
        }

        public override byte GetByte(int x, int y, int z)
        {
            return GetType(x, y, z);
        }

        /// <summary>
        /// The format is the chunk count, then for each chunk its id and its three arrays.
        /// BinaryWriter.Write(byte[]) writes no length, so Read must use the same
        /// TotalVoxelsPerChunk. With 4096-voxel chunks, two chunks take 4 + 2 × (4 + 3 × 4096)
        /// bytes.
        /// </summary>
        public override void Save(BinaryWriter Writer)
        {
            int Count = 0;
            for (int i = 0; i < CKChunks.Length; i++)
                if (CKChunks[i] != null)
                    Count++;
            Writer.Write(Count);
            for (int i = 0; i < CKChunks.Length; i++)
            {
                if (CKChunks[i] == null)
                    continue;
                Writer.Write(i);
                Writer.Write(CKChunks[i].Types);
                Writer.Write(CKChunks[i].Textures);
                Writer.Write(CKChunks[i].Rotations);
            }
        }

        public override void Read(int SaveVersion, BinaryReader Reader)
        {
            // The saved chunk id is used directly as the index into CKChunks. Chunks absent from
            // the stream keep their current content, because Read does not clear them.
            int Count = Reader.ReadInt32(), Size = Information.TotalVoxelsPerChunk;
            for (int c = 0; c < Count; c++)
            {
                CKChunk C = CKChunks[Reader.ReadInt32()] = new CKChunk(Size);
                C.Types = Reader.ReadBytes(Size);
                C.Textures = Reader.ReadBytes(Size);
                C.Rotations = Reader.ReadBytes(Size);
            }
        }

        public override void Clear()
        {
            // Keeps the array but drops every chunk.
            base.Clear();
            if (CKChunks != null)
                Array.Clear(CKChunks, 0, CKChunks.Length);
        }
    }

    /// <summary>
    /// Construction-kit data is built by the player, so the generator creates nothing.
    /// </summary>
    [Serializable]
    public class CKGenerator : IWorldGenerator
    {
        public override GeneratorTypes GetGeneratorType()
        {
            return GeneratorTypes.CUSTOM;
        }
    }

    /// <summary>
    /// A mesh in building: vertex lists plus the face flags used for culling between pieces.
    /// </summary>
    [Serializable]
    public class TempMesh
    {
        /// <summary>
        /// Vertices, Normals, Uvs and Tangents hold one entry per vertex; Indices holds three per
        /// triangle.
        /// </summary>
        public List<Vector3> Vertices = new List<Vector3>();
        public List<Vector3> Normals = new List<Vector3>();
        public List<Vector2> Uvs = new List<Vector2>();
        public List<Vector4> Tangents = new List<Vector4>();
        public List<int> Indices = new List<int>();
        public bool Valid;
        public bool FullFace;
        public bool MediumFace;
        public bool OpositeFace;

        /// <summary>
        /// The face flags keep their values.
        /// </summary>
        public void Clear()
        {
            Vertices.Clear();
            Normals.Clear();
            Uvs.Clear();
            Tangents.Clear();
            Indices.Clear();
        }

        /// <summary>
        /// Area-weighted smooth normals from the triangles.
        /// </summary>
        public void RecalculateNormals()
        {
            // The cross product's length is twice the triangle's area, so larger triangles weigh
            // more. Indices left over after the last full triangle are ignored. A vertex in no
            // triangle gets a zero normal.
            Vector3[] N = new Vector3[Vertices.Count];
            for (int i = 0; i + 2 < Indices.Count; i += 3)
            {
                int a = Indices[i], b = Indices[i + 1], c = Indices[i + 2];
                Vector3 F = Vector3.Cross(Vertices[b] - Vertices[a], Vertices[c] - Vertices[a]);
                N[a] += F;
                N[b] += F;
                N[c] += F;
            }
            Normals.Clear();
            for (int i = 0; i < N.Length; i++)
                Normals.Add(N[i].normalized);
        }

        /// <summary>
        /// Tangents from the UV directions of the triangles (w gives the bitangent side).
        /// </summary>
        public void RecalculateTangents()
        {
            int Count = Vertices.Count;
            Vector3[] T = new Vector3[Count], B = new Vector3[Count];
            // Without one UV per vertex nothing is accumulated, and every tangent comes from the
            // fallback below.
            if (Uvs.Count == Count)
            {
                for (int i = 0; i + 2 < Indices.Count; i += 3)
                {
                    int a = Indices[i], b = Indices[i + 1], c = Indices[i + 2];
                    Vector3 e1 = Vertices[b] - Vertices[a], e2 = Vertices[c] - Vertices[a];
                    Vector2 d1 = Uvs[b] - Uvs[a], d2 = Uvs[c] - Uvs[a];
                    // r is the determinant of the two UV edges. Near zero means the UVs are
                    // degenerate, and the triangle adds nothing.
                    float r = d1.x * d2.y - d2.x * d1.y;
                    if (Mathf.Abs(r) < 1e-8f)
                        continue;
                    r = 1f / r;
                    // s points along increasing u and t along increasing v, both in mesh space.
                    Vector3 s = (e1 * d2.y - e2 * d1.y) * r, t = (e2 * d1.x - e1 * d2.x) * r;
                    T[a] += s; T[b] += s; T[c] += s;
                    B[a] += t; B[b] += t; B[c] += t;
                }
            }
            Tangents.Clear();
            for (int i = 0; i < Count; i++)
            {
                // The tangent is made perpendicular to the normal by removing the normal's part of
                // it. An up normal stands in when Normals is shorter than Vertices.
                Vector3 n = i < Normals.Count ? Normals[i] : Vector3.up;
                Vector3 t = (T[i] - n * Vector3.Dot(n, T[i])).normalized;
                // The fallback crosses the normal with up, or with right when the normal is nearly
                // vertical (|y| >= 0.99), where a cross with up would be almost zero.
                if (t == Vector3.zero)
                    t = Vector3.Cross(n, Mathf.Abs(n.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
                // w is -1 when the accumulated bitangent points against cross(n, t), as with
                // mirrored UVs.
                Tangents.Add(new Vector4(t.x, t.y, t.z, Vector3.Dot(Vector3.Cross(n, t), B[i]) < 0f ? -1f : 1f));
            }
        }
    }

    /// <summary>
    /// A built chunk mesh: arrays ready for Unity, one index list per material.
    /// </summary>
    public struct TempMeshArray
    {
        public TerrainChunkRef ChunkRef;
        public Vector3[] Vertices;
        public Vector3[] Normals;
        public Vector2[] Uvs;
        public Vector4[] Tangents;
        /// <summary>
        /// One index array per submesh, in the same order as Materials.
        /// </summary>
        public int[][] Indices;
        public Material[] Materials;
    }

    /// <summary>
    /// A construction-kit piece: a template mesh per side (Backward, Right, Forward, Left,
    /// Center, Top, Bottom). Rotations turn the four horizontal sides by quarter turns.
    /// </summary>
    [Serializable]
    public class CKVoxelInformation
    {
        /// <summary>
        /// Sides 0 to 3 are the horizontal ones, in turning order; GetSide relies on that order.
        /// </summary>
        public const int Backward = 0, Right = 1, Forward = 2, Left = 3, Center = 4, Top = 5, Bottom = 6;

        public string Name = string.Empty;
        [NonSerialized]
        public int Id;
        public bool NoisePosition;
        /// <summary>
        /// Seven templates, indexed by the side constants.
        /// </summary>
        public TempMesh[] TMesh = new TempMesh[] { new TempMesh(), new TempMesh(), new TempMesh(), new TempMesh(), new TempMesh(), new TempMesh(), new TempMesh() };

        /// <summary>
        /// The template side that faces Side once the piece is turned by Rotation quarter turns.
        /// </summary>
        public static int GetSide(int Side, byte Rotation)
        {
            // For example, Forward (2) with Rotation 3 gives (2 + 3) % 4 = 1, Right. Center, Top
            // and Bottom never change.
            if (Side > Left)
                return Side;
            return (Side + Rotation) % 4;
        }

        public TempMesh GetMesh(int Side, byte Rotation)
        {
            return TMesh[GetSide(Side, Rotation)];
        }
    }

    /// <summary>
    /// Textures of a construction-kit material (diffuse and normal per face kind), their atlas
    /// places, and how many voxels one texture spans.
    /// </summary>
    [Serializable]
    public class TextureInformation
    {
        public enum TextureTypes
        {
            OPAQUE = 0,
            TRANSPARENT = 1
        }

        public Texture2D Top, TopNormal, Bottom, BottomNormal, Side, SideNormal;
        [NonSerialized]
        public int TopId, SideId, BottomId;
        [NonSerialized]
        public Rect TopUv, SideUv, BottomUv;
        public TextureTypes TextureType;
        /// <summary>
        /// The number of voxels one texture repeat spans; 1 means one repeat per voxel.
        /// </summary>
        public int TilingBlockSize = 1;
    }

    /// <summary>
    /// A voxel of a meshing grid.
    /// </summary>
    public struct TempVoxel
    {
        public byte Type;
        public byte Texture;
        public byte Rotation;
        public CKVoxelInformation Info;
        public TextureInformation TInfo;

        public void Init(byte Type, byte Texture, byte Rotation, CKVoxelInformation Info, TextureInformation TInfo)
        {
            this.Type = Type;
            this.Texture = Texture;
            this.Rotation = Rotation;
            this.Info = Info;
            this.TInfo = TInfo;
        }
    }

    /// <summary>
    /// Pooled meshing grid and mesh of one worker thread.
    /// </summary>
    public class TempVoxelPool : IPoolable
    {
        public TempVoxel[][][] Temp;
        public TempMesh Mesh = new TempMesh();

        public void Init(int SizeX, int SizeY, int SizeZ)
        {
            // The grid is reallocated only when a size changes. On reuse the old voxel contents
            // are kept.
            if (Temp != null && Temp.Length == SizeX && Temp[0].Length == SizeY && Temp[0][0].Length == SizeZ)
                return;
            Temp = new TempVoxel[SizeX][][];
            for (int x = 0; x < SizeX; x++)
            {
                Temp[x] = new TempVoxel[SizeY][];
                for (int y = 0; y < SizeY; y++)
                    Temp[x][y] = new TempVoxel[SizeZ];
            }
        }

        public override void Clear()
        {
            // Empties the mesh but leaves the grid as it is.
            Mesh.Clear();
        }
    }

    /// <summary>
    /// A saved construction: its size and the type, texture and rotation of each voxel
    /// (x-major).
    /// </summary>
    [Serializable]
    public class ObjectDatas
    {
        public string Name = string.Empty;
        public int SizeX, SizeY, SizeZ;
        public byte[] Types, Textures, Rotations;
    }

    /// <summary>
    /// Chunk object showing a construction-kit mesh.
    /// </summary>
    public class CKChunkScript : TerrainSubScript
    {
        public void Apply(TempMeshArray Data)
        {
            // The mesh is cleared first so an empty result leaves no old geometry.
            Mesh M = GetMesh(true);
            M.Clear(false);
            if (Data.Vertices == null || Data.Vertices.Length == 0 || Data.Indices == null)
            {
                CRenderer.enabled = false;
                return;
            }
            M.vertices = Data.Vertices;
            // Each attribute is set only when it has one entry per vertex; otherwise the mesh is
            // left without it.
            if (Data.Normals != null && Data.Normals.Length == Data.Vertices.Length)
                M.normals = Data.Normals;
            if (Data.Uvs != null && Data.Uvs.Length == Data.Vertices.Length)
                M.uv = Data.Uvs;
            if (Data.Tangents != null && Data.Tangents.Length == Data.Vertices.Length)
                M.tangents = Data.Tangents;
            // The submesh count follows the material count, and missing index lists become empty
            // submeshes. For example, 3 materials with 2 index lists leave the third submesh
            // empty.
            int Count = Data.Materials != null ? Data.Materials.Length : Data.Indices.Length;
            M.subMeshCount = Count;
            for (int i = 0; i < Count; i++)
                M.SetIndices(i < Data.Indices.Length && Data.Indices[i] != null ? Data.Indices[i] : new int[0], MeshTopology.Triangles, i);
            M.RecalculateBounds();
            // With no materials given, the renderer keeps the ones it already has.
            if (Data.Materials != null)
                CRenderer.sharedMaterials = Data.Materials;
            CRenderer.enabled = true;
        }
    }
}

/*
 * Turns a voxel array into triangle lists by marching cubes. The static constructor builds the
 * edge tables and a 256-case triangle table once. Generate then calls Polygonize, which samples
 * every voxel into thread-static Values and Types buffers, looks up each cell's case and emits
 * triangles. Their corners are edge vertices made by AddVertex and cached per edge for the current
 * call. The whole-array Generate copies the per-thread submesh lists into a new pooled IMeshData,
 * while the fluid Generate appends one submesh's indices to the caller's TempMeshData; either way
 * the lists must be read on the same thread before its next Polygonize.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Marching cubes over a voxel array at the iso level 0.5. The triangle table is built at
    /// start from the cube faces: on each face the surface crosses the edges between solid and
    /// empty corners, the ambiguous faces cut off their solid corners, and the crossings chain
    /// into closed polygons, so neighbouring cells always share their edges. Cells are samples 1
    /// to Size - BorderSize of the array on each axis; sample 1 is the chunk origin. Vertices are
    /// shared by edge, with normals from the volume gradient; each triangle goes to the submesh
    /// of the cell's most solid voxel type.
    /// </summary>
    public static class IMarchingCubesAlgorithm
    {
        /// <summary>
        /// Edge n joins corner EdgeA[n] to EdgeB[n], which differs from it only in bit EdgeAxis[n].
        /// Corner bits 0, 1 and 2 are the x, y and z offsets, as Corner decodes them. EdgeA is
        /// always the end with that bit clear, the lower corner.
        /// </summary>
        private static readonly int[] EdgeA = new int[12], EdgeB = new int[12], EdgeAxis = new int[12];
        /// <summary>
        /// Table[c] lists edge numbers in triples, one triangle per triple, for the case whose bit
        /// k is set when corner k is at or above the iso level; cases 0 and 255 have no crossings
        /// and stay empty.
        /// </summary>
        private static readonly int[][] Table = new int[256][];

        /// <summary>
        /// Per-thread scratch that every Polygonize call on the thread reuses and only grows.
        /// Values and Types hold one entry per sample at flat index (x * SizeY + y) * SizeZ + z,
        /// and EdgeCache and EdgeStamp hold three entries per sample, one per axis.
        /// </summary>
        [ThreadStatic] private static float[] Values;
        [ThreadStatic] private static byte[] Types;
        [ThreadStatic] private static int[] EdgeCache;
        [ThreadStatic] private static int[] EdgeStamp;
        /// <summary>
        /// Polygonize bumps Stamp once per call, and an EdgeCache entry counts only while its
        /// EdgeStamp equals it, which discards the previous call's vertices without clearing the
        /// arrays. Stamp starts at 0 and the first call makes it 1, so freshly allocated zeroed
        /// stamps never match.
        /// </summary>
        [ThreadStatic] private static int Stamp;
        [ThreadStatic] private static List<int>[] SubMeshes;
        /// <summary>
        /// Set by Polygonize and read by AddVertex: interpolate along the edge, or take its middle.
        /// </summary>
        [ThreadStatic] private static bool Smooth;

        static IMarchingCubesAlgorithm()
        {
            // Index[a, b] gives the edge number for either order of its two corners. With corners
            // ascending and the axis inner, corner 0 gets edges 0, 1 and 2 (to corners 1, 2 and 4)
            // and corner 1 gets edges 3 and 4 (to corners 3 and 5).
            int[,] Index = new int[8, 8];
            int n = 0;
            for (int a = 0; a < 8; a++)
                for (int d = 0; d < 3; d++)
                    if ((a & (1 << d)) == 0)
                    {
                        EdgeA[n] = a;
                        EdgeB[n] = a | (1 << d);
                        EdgeAxis[n] = d;
                        Index[a, a | (1 << d)] = Index[a | (1 << d), a] = n++;
                    }
            int[][] Faces = new int[6][];
            int[,] UV = { { 0, 0 }, { 1, 0 }, { 1, 1 }, { 0, 1 } };
            // Each face lies at bit d = s and lists its four corners in a cycle over the other two
            // axes. The s = 0 side is stored in reverse, so each face turns the same way as seen
            // from outside the cube.
            for (int d = 0, f = 0; d < 3; d++)
                for (int s = 0; s < 2; s++, f++)
                {
                    // u and v follow d cyclically (x to y, z; y to z, x; z to x, y), so the square
                    // is walked with the same handedness on every axis.
                    int u = (d + 1) % 3, v = (d + 2) % 3;
                    Faces[f] = new int[4];
                    for (int k = 0; k < 4; k++)
                        Faces[f][s == 1 ? k : 3 - k] = (s << d) | (UV[k, 0] << u) | (UV[k, 1] << v);
                }
            int[] Next = new int[12];
            List<int> Crossing = new List<int>(4), Entry = new List<int>(4), Tris = new List<int>(16), Cycle = new List<int>(12);
            for (int c = 0; c < 256; c++)
            {
                // Next[e] is the edge that follows crossing edge e on the surface outline; -1
                // marks an edge the surface does not cross in case c.
                for (int e = 0; e < 12; e++)
                    Next[e] = -1;
                foreach (int[] q in Faces)
                {
                    Crossing.Clear();
                    Entry.Clear();
                    // Walking the face cycle, a corner pair with different states is a crossing;
                    // Entry marks the crossings where the walk steps into a solid corner.
                    for (int k = 0; k < 4; k++)
                    {
                        int a = q[k], b = q[(k + 1) & 3];
                        bool ia = ((c >> a) & 1) != 0, ib = ((c >> b) & 1) != 0;
                        if (ia == ib)
                            continue;
                        Crossing.Add(Index[a, b]);
                        Entry.Add(ib ? 1 : 0);
                    }
                    // Each entering crossing links to the next crossing along the face, where the
                    // walk leaves the solid region again, so each segment wraps that face's solid
                    // corners. On a face with two diagonal solid corners, the four crossings give
                    // two segments, one around each solid corner, never one across the face.
                    for (int j = 0; j < Crossing.Count; j++)
                        if (Entry[j] == 1)
                            Next[Crossing[j]] = Crossing[(j + 1) % Crossing.Count];
                }
                Tris.Clear();
                bool[] Used = new bool[12];
                // Following Next from an unused crossing edge traces one closed outline of the
                // surface; the walk stops when it reaches an edge already taken.
                for (int e = 0; e < 12; e++)
                {
                    if (Next[e] < 0 || Used[e])
                        continue;
                    Cycle.Clear();
                    for (int k = e; !Used[k]; k = Next[k])
                    {
                        Used[k] = true;
                        Cycle.Add(k);
                    }
                    // The outline is fanned from its first edge: n edges give n - 2 triangles, so
                    // a three-edge outline gives one triangle and a four-edge outline gives two.
                    for (int k = 1; k + 1 < Cycle.Count; k++)
                    {
                        Tris.Add(Cycle[0]);
                        Tris.Add(Cycle[k]);
                        Tris.Add(Cycle[k + 1]);
                    }
                }
                Table[c] = Tris.ToArray();
            }
            // One solid corner at the origin: its triangle must face away from it.
            int[] T1 = Table[1];
            // Normal of case 1's first triangle, built from edge midpoints; a negative dot with
            // (1, 1, 1) means it points toward the solid origin corner.
            Vector3 N = Vector3.Cross(Mid(T1[1]) - Mid(T1[0]), Mid(T1[2]) - Mid(T1[0]));
            if (Vector3.Dot(N, new Vector3(1, 1, 1)) < 0)
            {
                // All cases were built with the same face turning, so swapping the second and
                // third edge of every triangle fixes every case at once.
                foreach (int[] T in Table)
                    for (int i = 0; i + 2 < T.Length; i += 3)
                    {
                        int t = T[i + 1];
                        T[i + 1] = T[i + 2];
                        T[i + 2] = t;
                    }
            }
        }

        /// <summary>
        /// Corner bits map to x, y and z: Corner(5) is (1, 0, 1), the same bit order Polygonize
        /// uses for sample offsets.
        /// </summary>
        private static Vector3 Corner(int c)
        {
            return new Vector3(c & 1, (c >> 1) & 1, (c >> 2) & 1);
        }

        /// <summary>
        /// Midpoint of an edge in unit-cube coordinates, e.g. Mid(0) is (0.5, 0, 0); used only for
        /// the winding test.
        /// </summary>
        private static Vector3 Mid(int e)
        {
            return (Corner(EdgeA[e]) + Corner(EdgeB[e])) * 0.5f;
        }

        /// <summary>
        /// Meshes a whole voxel array into a new mesh data (one submesh per voxel type, or one
        /// for a transvoxel array, whose chunk script draws one).
        /// </summary>
        public static void Generate(ActionThread Thread, IVoxelArray Array, TerrainInformation Information, Vector3 ChunkWorldPos, ref TempMeshData Info, ref IMeshData Data)
        {
            // When the caller passes no Info, it comes from the calling thread's pool; Polygonize
            // appends to its lists without clearing them.
            if (Info == null)
                Info = Thread.Pool.UnityPool.TempChunkPool.GetData<TempMeshData>();
            // The array's own palette wins over the manager's; with neither, materials stay null
            // and colours white.
            IVoxelPalette Palette = Array.Palette != null ? Array.Palette : (TerrainManager.Instance != null ? TerrainManager.Instance.Palette : null);
            ITransvoxelArray TArray = Array as ITransvoxelArray;
            int Lod = TArray != null ? TArray.Lod : 0;
            MarchingVoxelArray MArray = Array as MarchingVoxelArray;
            bool Colors = MArray != null ? MArray.GenerateColors : (Array.State & MeshDataStates.COLORS) == MeshDataStates.COLORS;
            bool Uvs = MArray != null ? MArray.GenerateUV : (TArray != null && TArray.GenerateUVs);

            // Active holds the types whose submesh is switched on, in type order; with none, the
            // method returns before meshing and Data is left as it was.
            List<byte> Active = new List<byte>();
            for (int t = 0; t < Array.PaletteCount; t++)
                if (Array.ActiveSubMesh != null && Array.ActiveSubMesh[t])
                    Active.Add((byte)t);
            if (Active.Count == 0)
                return;
            // Slots maps a voxel type to its submesh index. A type not in Active keeps slot 0, so
            // its triangles join the first submesh; a transvoxel array keeps every type in slot 0
            // and one submesh.
            int[] Slots = new int[256];
            for (int t = 0; t < 256; t++)
                Slots[t] = 0;
            if (TArray == null)
                for (int i = 0; i < Active.Count; i++)
                    Slots[Active[i]] = i;
            int SubCount = TArray == null ? Active.Count : 1;

            // Step turns sample units into world units, the terrain scale times the transvoxel
            // stride: scale 0.5 with stride 4 puts samples 2 units apart.
            Polygonize(Array, 0, Information.Scale * (TArray != null ? TArray.Stride : 1), ChunkWorldPos, Palette, Slots, SubCount, Info, Colors, Uvs);
            // A chunk where the surface crosses no edge gives no vertices, and Data stays
            // unchanged.
            if (Info.Vertices.Count == 0)
                return;

            IMeshData M = PoolManager.UPool.GetCompleteMeshData();
            M.Vertices = Info.Vertices.ToArray();
            M.Normals = Info.Normals.ToArray();
            M.Colors = Colors ? Info.Colors.ToArray() : null;
            M.UVs = Uvs ? Info.Uvs.ToArray() : null;
            int[][] Indices = new int[SubCount][];
            Material[] Materials = new Material[SubCount];
            for (int i = 0; i < SubCount; i++)
            {
                // SubMeshes is the thread-static list Polygonize just filled, so this must run on
                // the same thread with no meshing in between. Submesh i takes the material of
                // Active[i]'s palette entry at this Lod, or null.
                Indices[i] = SubMeshes[i].ToArray();
                MarchingInformation MI = Palette != null ? Palette.GetVoxelData<MarchingInformation>(Active[i]) : null;
                MaterialIdInformation Mat = MI != null ? MI.GetMaterialInfo(Lod) : null;
                Materials[i] = Mat != null && Mat.Mat != null ? Palette.GetLocalMaterial(Mat.Mat) : null;
            }
            M.Indices = Indices;
            M.Materials = Materials;
            // A zero State on the array takes the manager's state for this Lod instead.
            MeshDataStates State = Array.State;
            if (State == 0 && TerrainManager.Instance != null)
                State = TerrainManager.Instance.GetMeshState(Lod);
            M.States = State;
            M.VerticesCount = M.Vertices.Length;
            // IndiceCount sums all submeshes, e.g. 300 and 60 indices give 360.
            M.IndiceCount = 0;
            for (int i = 0; i < SubCount; i++)
                M.IndiceCount += Indices[i].Length;
            Data = M;
        }

        /// <summary>
        /// Meshes the voxels of Type only (a fluid) into Info's lists; the triangles go to
        /// Info.CurrentIndices[MaterialCount], the submesh of Type. The array's options shape the
        /// mesh: CheckBorders on a BorderChunk leaves out the cubes that touch a cell with no
        /// block behind it (no wall faces the unloaded world), SmoothTransition places each vertex
        /// by the volumes along its edge (else at the edge's middle), and OptimizeMesh drops the
        /// triangles that have no area. A cell's Enclose changes nothing here: the lava marks
        /// with it the cubes that hold no lava, which give no triangles anyway.
        /// </summary>
        public static void Generate(ActionThread Thread, MarchingVoxelArray Array, IVoxelPalette Palette, TerrainInformation Information, Vector3 ChunkWorldPos, ref TempMeshData Info, ref IMeshData Data, byte Type)
        {
            if (Info == null)
                Info = Thread.Pool.UnityPool.TempChunkPool.GetData<TempMeshData>();
            int[] Slots = new int[256];
            // Filter = Type makes every other type count as empty, and passing the fluid array
            // applies its CheckBorders, SmoothTransition and OptimizeMesh options. Info's vertex
            // list may already hold earlier meshes; AddVertex returns indices into the whole list,
            // so the new indices stay valid alongside the old ones.
            Polygonize(Array, Type, Information.Scale, ChunkWorldPos, Palette, Slots, 1, Info, Array.GenerateColors, Array.GenerateUV, Array);
            // Slot is the next free submesh, MaterialCount before the call and at least 0.
            // CurrentIndices grows to Slot + 1 and keeps its earlier entries, so two fluid types
            // meshed in turn into one Info, with MaterialCount starting at 0, land in slots 0 and
            // 1. Data is not set here.
            int Slot = Math.Max(0, Array.MaterialCount);
            if (Info.CurrentIndices == null || Info.CurrentIndices.Length <= Slot)
            {
                int[][] I = new int[Slot + 1][];
                if (Info.CurrentIndices != null)
                    System.Array.Copy(Info.CurrentIndices, I, Info.CurrentIndices.Length);
                Info.CurrentIndices = I;
            }
            Info.CurrentIndices[Slot] = SubMeshes[0].ToArray();
            Array.MaterialCount = Slot + 1;
        }

        private static void Polygonize(IVoxelArray Array, byte Filter, float Step, Vector3 ChunkWorldPos, IVoxelPalette Palette, int[] Slots, int SubCount, TempMeshData Info, bool Colors, bool Uvs, MarchingVoxelArray Fluid = null)
        {
            // Only a fluid array can turn interpolation off; whole-array meshing always
            // interpolates.
            Smooth = Fluid == null || Fluid.SmoothTransition;
            int SX = Array.SizeX, SY = Array.SizeY, SZ = Array.SizeZ;
            int Total = SX * SY * SZ;
            // Buffers only grow, so a thread that meshed a larger array keeps the larger buffers;
            // Total counts every sample, borders included.
            if (Values == null || Values.Length < Total)
            {
                Values = new float[Total];
                Types = new byte[Total];
                EdgeCache = new int[Total * 3];
                EdgeStamp = new int[Total * 3];
            }
            // At least 4 lists are made so small submesh counts need no reallocation; only the
            // first SubCount are cleared and used.
            if (SubMeshes == null || SubMeshes.Length < SubCount)
            {
                SubMeshes = new List<int>[Math.Max(SubCount, 4)];
                for (int i = 0; i < SubMeshes.Length; i++)
                    SubMeshes[i] = new List<int>(1024);
            }
            for (int i = 0; i < SubCount; i++)
                SubMeshes[i].Clear();
            Stamp++;

            byte T = 0;
            float V = 0;
            // Samples are read with z fastest, so i matches the flat index (x * SY + y) * SZ + z
            // used everywhere else.
            for (int x = 0, i = 0; x < SX; x++)
                for (int y = 0; y < SY; y++)
                    for (int z = 0; z < SZ; z++, i++)
                    {
                        Array.GetTypeAndVolume(x, y, z, ref T, ref V);
                        // Empty voxels, and with a Filter every other type, are pushed to at most
                        // 0, below the iso level, so they never count as solid; a negative volume
                        // stays as it is.
                        if (T == 0 || (Filter != 0 && T != Filter))
                            V = Mathf.Min(V, 0f);
                        Values[i] = V;
                        Types[i] = T;
                    }

            // Cells run from sample 1 to Size - End and each reads samples x and x + 1. End is at
            // least 2, so x + 1 never passes the last sample: with SizeX 18 and BorderSize 2,
            // cells are 1 to 16 and read up to sample 17.
            int End = Array.BorderSize >= 2 ? Array.BorderSize : 2;
            int[] CellIndex = new int[8];
            int[] Vert = new int[12];
            for (int x = 1; x <= SX - End; x++)
                for (int y = 1; y <= SY - End; y++)
                    for (int z = 1; z <= SZ - End; z++)
                    {
                        int Case = 0;
                        // Corner c's sample offsets come from its bits as in Corner; bit c of Case
                        // is set when that sample reaches the iso level.
                        for (int c = 0; c < 8; c++)
                        {
                            int ci = ((x + (c & 1)) * SY + y + ((c >> 1) & 1)) * SZ + z + ((c >> 2) & 1);
                            CellIndex[c] = ci;
                            if (Values[ci] >= TerrainInformation.Isolevel)
                                Case |= 1 << c;
                        }
                        int[] Tris = Table[Case];
                        // An empty table entry means the cell is all solid or all empty; testing
                        // it first keeps Skip off cells that give no triangles.
                        if (Tris.Length == 0 || Fluid != null && Skip(Fluid, CellIndex))
                            continue;

                        // Best is the solid corner with the largest volume, and ties keep the
                        // lowest corner. A non-empty table entry means at least one solid corner,
                        // so Best is never -1 below.
                        int Best = -1;
                        for (int c = 0; c < 8; c++)
                            if ((Case & (1 << c)) != 0 && (Best < 0 || Values[CellIndex[c]] > Values[CellIndex[Best]]))
                                Best = c;
                        byte CellType = Types[CellIndex[Best]];
                        List<int> Target = SubMeshes[SubCount == 1 ? 0 : Slots[CellType]];

                        for (int k = 0; k < Tris.Length; k++)
                        {
                            int e = Tris[k];
                            int a = CellIndex[EdgeA[e]];
                            // An edge's key is its lower corner's sample index times 3 plus its
                            // axis, so the up to four cells sharing that edge find the same
                            // vertex. In a whole-array mesh this shares vertices across submeshes
                            // too.
                            int Key = a * 3 + EdgeAxis[e];
                            if (EdgeStamp[Key] != Stamp)
                            {
                                EdgeStamp[Key] = Stamp;
                                EdgeCache[Key] = AddVertex(Array, Info, Palette, x, y, z, EdgeA[e], EdgeB[e], a, CellIndex[EdgeB[e]], Step, ChunkWorldPos, Colors, Uvs, CellType);
                            }
                            Target.Add(EdgeCache[Key]);
                            // With OptimizeMesh, each finished triangle whose cross product is
                            // almost zero (squared length below 1e-10) is taken back out; its
                            // vertices stay in the list and in the edge cache.
                            if (k % 3 == 2 && Fluid != null && Fluid.OptimizeMesh)
                            {
                                int n = Target.Count;
                                Vector3 A = Info.Vertices.array[Target[n - 3]];
                                if (Vector3.Cross(Info.Vertices.array[Target[n - 2]] - A, Info.Vertices.array[Target[n - 1]] - A).sqrMagnitude < 1e-10f)
                                    Target.RemoveRange(n - 3, 3);
                            }
                        }
                    }
        }

        /// <summary>
        /// Whether the fluid array's options leave out the cube of these corner cells.
        /// </summary>
        private static bool Skip(MarchingVoxelArray Fluid, int[] CellIndex)
        {
            // Temp uses the same flat index as Values, so a cube is dropped when any of its eight
            // samples is marked Border.
            if (Fluid.CheckBorders && Fluid.BorderChunk)
                for (int c = 0; c < 8; c++)
                    if (Fluid.Temp[CellIndex[c]].Border)
                        return true;
            return false;
        }

        private static int AddVertex(IVoxelArray Array, TempMeshData Info, IVoxelPalette Palette, int x, int y, int z, int ca, int cb, int ia, int ib, float Step, Vector3 ChunkWorldPos, bool Colors, bool Uvs, byte CellType)
        {
            float va = Values[ia], vb = Values[ib];
            // Polygonize asks only for edges whose ends lie on opposite sides of the iso level, so
            // va and vb differ. With the level at 0.5, va 0.2 and vb 0.8 give t = 0.5, and va 0.4
            // and vb 1.4 give t = 0.1.
            float t = Smooth ? Mathf.Clamp01((TerrainInformation.Isolevel - va) / (vb - va)) : 0.5f;
            // Minus 1 because sample 1 sits at the chunk origin; the point is then scaled by Step
            // into chunk-local units.
            Vector3 Pa = new Vector3(x - 1 + (ca & 1), y - 1 + ((ca >> 1) & 1), z - 1 + ((ca >> 2) & 1));
            Vector3 Pb = new Vector3(x - 1 + (cb & 1), y - 1 + ((cb >> 1) & 1), z - 1 + ((cb >> 2) & 1));
            Vector3 P = (Pa + (Pb - Pa) * t) * Step;
            // Gradients point toward rising volume, into the solid, so the negation turns normals
            // outward; a zero gradient falls back to up.
            Vector3 N = -Vector3.Lerp(Gradient(Array, ia), Gradient(Array, ib), t);
            N = N.sqrMagnitude > 1e-12f ? N.normalized : Vector3.up;
            Info.Vertices.Add(P);
            Info.Normals.Add(N);
            if (Colors)
            {
                // The colour's type is the edge's higher-volume end, the solid one, with the
                // cell's type used when that sample has type 0. The ColorFunction gets the world
                // position and normal; without it, a splat type uses SplatColor, else the colour
                // is white.
                byte Type = Types[va >= vb ? ia : ib];
                if (Type == 0)
                    Type = CellType;
                MarchingInformation MI = Palette != null ? Palette.GetVoxelData<MarchingInformation>(Type) : null;
                Color C = Color.white;
                Vector3 W = ChunkWorldPos + P;
                if (MI != null && MI.ColorFunction != null)
                    C = MI.ColorFunction(W.x, W.y, W.z, N);
                else if (MI != null && MI.UseSplat)
                    C = MI.SplatColor;
                Info.Colors.Add(C);
            }
            if (Uvs)
            {
                // UVs are planar from world position as (x + y, z + y), so (1, 2, 3) maps to (3,
                // 5).
                Vector3 W = ChunkWorldPos + P;
                Info.Uvs.Add(new Vector2(W.x + W.y, W.z + W.y));
            }
            // The index points into Info's whole vertex list, including any vertices it held
            // before this call.
            return Info.Vertices.Count - 1;
        }

        private static Vector3 Gradient(IVoxelArray Array, int i)
        {
            int SY = Array.SizeY, SZ = Array.SizeZ;
            // Inverts the flat index: with SY 18 and SZ 18, i = 350 gives z = 8, y = 1 and x = 1.
            int z = i % SZ, y = i / SZ % SY, x = i / (SZ * SY);
            // The per-axis strides are SY * SZ for x, SZ for y and 1 for z.
            return new Vector3(Diff(i, x, Array.SizeX, SY * SZ), Diff(i, y, SY, SZ), Diff(i, z, SZ, 1));
        }

        private static float Diff(int i, int c, int Size, int Stride)
        {
            // Central difference inside the array, e.g. neighbours 0 and 1 give 0.5; at the first
            // or last sample a one-sided difference keeps every read inside the array.
            if (c > 0 && c < Size - 1)
                return (Values[i + Stride] - Values[i - Stride]) * 0.5f;
            if (c > 0)
                return Values[i] - Values[i - Stride];
            return Values[i + Stride] - Values[i];
        }
    }
}

/*
 * Stores fluid per vertical column of a terrain block in three parallel arrays indexed as x *
 * VoxelsPerAxis + z: a fluid type, a bottom height above the block's WorldY and a depth, both
 * heights quantized in steps of 0.06. The generator writes columns through SetFluid, and the
 * mesher reads them back as signed per-voxel volumes through GetTypeAndVolume. Save and Read
 * stream the arrays, run-length coding the types. Build applies a generated mesh to a pooled child
 * of the block's script, then closes other chunks' fluid sub-scripts under the same open node,
 * once per node per frame. Init must run before the arrays are used.
 */
using System;

using System.IO;

using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Custom data for advanced fluid
    /// </summary>
    public class AdvancedFluidData : ICustomTerrainData
    {
        /// <summary>
        /// Static, so shared by every instance: once true, the template setup at the top of
        /// BuildData is skipped for all later builds.
        /// </summary>
        public static bool IsInited = false;

        /// <summary>
        /// One entry per column; 0 means no fluid to GenerateGroundPoints.
        /// </summary>
        public byte[] Types;
        /// <summary>
        /// Depth per column in units of 0.06; 0 marks an empty column for GetTypeAndVolume and for
        /// the height stream in Save and Read.
        /// </summary>
        public ushort[] Sizes;
        /// <summary>
        /// Fluid bottom per column, relative to WorldY, in units of 0.06.
        /// </summary>
        public ushort[] Heights;

        public double RiverHeight;
        public double RiverCount;

        /// <summary>
        /// Init Arrays
        /// </summary>
        /// <param name="Terrain"></param>
        public override void Init(TerrainDatas Terrain)
        {
            base.Init(Terrain);
            // Arrays are allocated only once, so a second Init keeps their contents; Clear is what
            // empties them.
            if (Types == null)
            {
                Types = new byte[Terrain.Information.VoxelsPerAxis * Terrain.Information.VoxelsPerAxis];
                Sizes = new ushort[Terrain.Information.VoxelsPerAxis * Terrain.Information.VoxelsPerAxis];
                Heights = new ushort[Terrain.Information.VoxelsPerAxis * Terrain.Information.VoxelsPerAxis];
            }
        }

        /// <summary>
        /// Makes the height block-relative, then quantizes both values by dividing by 0.06 and
        /// truncating: Height 3.0 with WorldY 0 and Size 6.0 store 50 and 100. A non-positive Size
        /// leaves the column as it was. Dirty marks the data as changed.
        /// </summary>
        public void SetFluid(int x, int z, byte Type, float Height, float Size)
        {
            Height -= WorldY;
            if (Size <= 0)
                return;
            x = x * Information.VoxelsPerAxis + z;
            Heights[x] = (ushort)(Height / 0.06f);
            Sizes[x] = (ushort)(Size / 0.06f);
            Types[x] = Type;
            Dirty = true;
        }

        public void SetFluid(int Index,byte Type, float Height, float Size)
        {
            Height -= WorldY;
            if (Size <= 0)
                return;
            Heights[Index] = (ushort)(Height / 0.06f);
            Sizes[Index] = (ushort)(Size / 0.06f);
            Types[Index] = Type;
            Dirty = true;
        }

        /// <summary>
        /// Returns the column's type at height y, with Volume as the signed distance to the fluid
        /// top: positive below it, negative above it. The distance is clamped to ±128 and passed
        /// through TerrainDatas.CheckVolume. Empty columns and y below the bottom give type 0 and
        /// volume 0. Example: Heights 50 and Sizes 100 mean bottom 3.0 and top 9.0. Then y 5 gives
        /// volume 4, and y 10 gives -1 with the type still returned. z is reused to hold the depth.
        /// </summary>
        public byte GetTypeAndVolume(int x, int y, int z, ref byte Type, ref float Volume)
        {
            x = x * Information.VoxelsPerAxis + z;
            z = Sizes[x];
            if (z == 0)
            {
                Type = 0;
                Volume = 0;
                return 0;
            }

            Volume = Heights[x] * 0.06f;

            if (y < Volume)
            {
                Type = 0;
                Volume = 0;
                return 0;
            }

            Type = Types[x];
            Volume = (Volume + (z*0.06f)) - y;

            // Only samples more than 128 above the top lose the type; nearer ones keep it with a
            // negative volume.
            if (Volume < -128)
            {
                Volume = -128;
                Type = 0;
                return 0;
            }
            if (Volume > 128)
                Volume = 128;
            Volume = TerrainDatas.CheckVolume(Volume);
            return Type;
        }


        /// <summary>
        /// For each column of the chunk with a nonzero type and a bottom above zero, adds a
        /// GroundPoint to Data.GroundPoints[2]. The point holds chunk-local x and z, and the bottom
        /// truncated to a whole number as y.
        /// </summary>
        public override void GenerateGroundPoints(BiomeData Data, TerrainDatas Terrain, ITerrainWorldGenerator Generator, int ChunkX, int ChunkZ)
        {
            int StartX = ChunkX * Information.VoxelPerChunk,
                StartZ = ChunkZ * Information.VoxelPerChunk;

            int x, z;
            int index = 0;
            float height = 0;
            byte curtype = 0;
            GroundPoint gp = new GroundPoint();

            for (x = StartX; x < StartX + Information.VoxelPerChunk; x++)
            {
                for (z = StartZ; z < StartZ + Information.VoxelPerChunk; z++)
                {
                    index = x * Information.VoxelsPerAxis + z;
                    curtype = Types[index];
                    if (curtype == 0)
                        continue;
                    height = Heights[index] * 0.06f;
                    if (height <= 0)
                        continue;

                    gp.x = (byte)(x - StartX);
                    gp.y = (ushort)height;
                    gp.z = (byte)(z - StartZ);
                    gp.Type = curtype;

                    Data.GroundPoints[2].Add(gp);
                }
            }
        }


        #region Base Functions

        /// <summary>
        /// All three arrays share Types.Length because Init sizes them alike.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            int L = Types.Length;
            Array.Clear(Types, 0, L);
            Array.Clear(Heights, 0, L);
            Array.Clear(Sizes, 0, L);
        }

        /// <summary>
        /// Writes the types as runs from the last index to the first, each run a ushort count then
        /// a byte type, with counts capped at 65535. The run state starts at count 0 type 0, so a
        /// nonzero last entry first emits an empty (0, 0) run, which Read skips. Then, in the same
        /// backward order, each depth is written, followed by its bottom only when the depth is
        /// nonzero. Example: Types {3, 3, 0} writes (1, 0) then (2, 3).
        /// </summary>
        public override void Save(BinaryWriter Stream)
        {
            base.Save(Stream);

            ushort I = 0;
            ushort Old = 0;
            ushort T=0;
            for (int i = Types.Length - 1; i >= 0; i--)
            {

                T = Types[i];
                if (T == Old && I < 65535)
                    I++;
                else
                {
                    Stream.Write(I);
                    Stream.Write((byte)Old);
                    I = 1;
                    Old = T;
                }
            }
            if(I != 0)
            {
                Stream.Write(I);
                Stream.Write((byte)Old);
            }
            for (int i = Heights.Length - 1; i >= 0; i--)
            {
                T = Sizes[i];
                Stream.Write(Sizes[i]);
                if (T != 0)
                    Stream.Write(Heights[i]);
            }
        }

        /// <summary>
        /// Mirrors Save in the same backward order, into arrays already sized by Init to the saved
        /// length. Each run fills count entries downward from i, and a zero count fills nothing. A
        /// bottom is read only after a nonzero depth, so entries with depth 0 keep their previous
        /// height. Old is reused to hold the depth just read.
        /// </summary>
        public override void Read(int SaveVersion, BinaryReader Stream)
        {
            base.Read(SaveVersion, Stream);
            ushort I = 0;
            ushort Old = 0;
            byte To = 0;
            for (int i = Types.Length - 1; i >= 0; )
            {
                I = Stream.ReadUInt16();
                To = Stream.ReadByte();
                Old = 0;
                for (; Old < I; Old++)
                    Types[i - Old] = To;
                i -= I;
            }
            for (int i = Heights.Length - 1; i >= 0; i--)
                if ((Old = Sizes[i] = Stream.ReadUInt16()) != 0)
                    Heights[i] = Stream.ReadUInt16();
        }

        #endregion

        #region Build Card
        /// <summary>
        /// Prepares the pooled template on the first call. With a valid mesh it ensures the block's
        /// GameObject exists and looks up the chunk's TerrainSubScript by the processor's
        /// ScriptHashCode and the chunk id. When that sub-script is missing, one is created from
        /// the pool on the Water layer. The mesh is then applied with the processor's states.
        /// Without a valid mesh the existing sub-script is closed. Data is closed in both cases.
        /// </summary>
        private void BuildData(AdvancedFluidProcessor Processor, TransvoxelBlock Block, int ChunkId, IMeshData Data)
        {

            if (!IsInited)
            {
                GameObject InternalObject = null;
                if (Processor.DefaultMeshObject == null)
                {
                    Processor.DefaultMeshObject = new GameObject();
                    InternalObject = Processor.DefaultMeshObject;
                    InternalObject.AddComponent<TerrainSubScript>();
                }
                else
                    InternalObject = Processor.DefaultMeshObject;
                InternalObject.name = Processor.InternalDataName;
                InternalObject = Processor.DefaultMeshObject;
                // The template is kept inactive under the processor and registered as the pool's
                // default object for InternalDataName, which the GetGameObject call below asks
                // for.
                InternalObject.SetActive(false);
                InternalObject.transform.parent = Processor.transform;
                IsInited = true;
                GameObjectPool.SetDefaultObject(Processor.InternalDataName, InternalObject);
            }
            ITerrainScript Sc = null;
            if (Data != null && Data.IsValid())
            {
                Block.CheckGameObject();
                Sc = Block.Script;

                TerrainSubScript SubC = Sc.GetSubScript<TerrainSubScript>(Processor.ScriptHashCode, ChunkId);
                if (SubC == null)
                {
                    GameObject Obj = GameObjectPool.GetGameObject(Processor.InternalDataName);
                    Transform Tr = Obj.transform;

                    Obj.layer = LayerMask.NameToLayer("Water");

                    Obj.name = Processor.InternalDataName;
                    SubC = Obj.GetComponent<TerrainSubScript>();
                    SubC.Init(Processor.ScriptHashCode, ChunkId, Processor, Sc);
                    // A chunk id of int.MaxValue places the object at its parent's origin instead
                    // of at a chunk position.
                    if (ChunkId != int.MaxValue)
                        Tr.position = Block.GetChunkWorldPosition(ChunkId);
                    else
                        Tr.localPosition = default(Vector3);
                }
                Data.States = Processor.State;
                SubC.Apply(Data);
            }
            else
            {
                DisableData(Processor, Block, ChunkId);
            }
            if (Data != null)
                Data.Close();
        }

        private void DisableData(AdvancedFluidProcessor Processor, TransvoxelBlock Block, int ChunkId)
        {
            ITerrainScript Sc = Block.Script;
            if(Sc!=null)
            {
                TerrainSubScript SubC = Sc.GetSubScript<TerrainSubScript>(Processor.ScriptHashCode, ChunkId);
                if(SubC != null)
                    SubC.Close(true);
            }
        }

        /// <summary>
        /// Open nodes already handled during the frame in LastFrameCount; cleared on the first
        /// Build of a new frame.
        /// </summary>
        SList<int> BuildedNodes = new SList<int>(4);
        int LastFrameCount = 0;
        /// <summary>
        /// Builds the chunk. Unless CanDisableChilds is false, it then closes the sub-scripts of
        /// the other chunks under the chunk's open parent node. The per-frame node list limits that
        /// cleanup to once per node per frame, even when several chunks share the parent.
        /// </summary>
        public void Build(AdvancedFluidProcessor Processor, TransvoxelBlock Block, int ChunkId, IMeshData Data, bool CanDisableChilds = true)
        {
            int node = Block.NodesArray.Array[Block.ChunkNodes[ChunkId]].GetOpenParent(Block.NodesArray);
            BuildData(Processor, Block, ChunkId, Data);
            if(CanDisableChilds)
            {
                if (LastFrameCount != Time.frameCount)
                {
                    LastFrameCount = Time.frameCount;
                    BuildedNodes.ClearFast();
                }
                for (int i = BuildedNodes.Count - 1; i >= 0; i--)
                {
                    if (BuildedNodes.array[i] == node)
                        return;
                }
                BuildedNodes.Add(node);
                DisableChilds(Processor, Block, ChunkId, node);
            }
        }

        /// <summary>
        /// Closes the TerrainSubScript of the node's own chunk and of each open node from
        /// StartIndex up to, but not including, EndIndex, skipping IgnoreChunk. A bound of -1 means
        /// there is no range to walk. The cast to object makes the null test a plain reference
        /// check, bypassing Unity's overloaded equality.
        /// </summary>
        public void DisableChilds(AdvancedFluidProcessor Processor, TransvoxelBlock Block, int IgnoreChunk, int Index)
        {
            ITerrainScript Sc = Block.Script;
            if (Sc == null)
                return;
            int index = Processor.ScriptHashCode;

            int chunkid = Block.NodesArray.Array[Index].Data;
            TerrainSubScript SubC;
            if (chunkid != IgnoreChunk)
            {
                SubC = Sc.GetSubScript<TerrainSubScript>(index, chunkid);
                if ((object)SubC != null)
                    SubC.Close(true);
            }

            int startindex = Block.NodesArray.Array[Index].StartIndex;
            int endindex = Block.NodesArray.Array[Index].EndIndex;
            if (startindex == -1 || endindex == -1)
                return;

            Index = startindex;
            for (; Index < endindex; Index++)
            {
                if (Block.NodesArray.ClosedNodes[Index])
                    continue;
                chunkid = Block.NodesArray.Array[Index].Data;
                if (chunkid != IgnoreChunk)
                {
                    SubC = Sc.GetSubScript<TerrainSubScript>(index, chunkid);
                    if ((object)SubC != null)
                        SubC.Close(true);
                }
            }
        }
        #endregion
    }

}

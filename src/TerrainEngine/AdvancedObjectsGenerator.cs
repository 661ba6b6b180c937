/*
 * Stores and generates placed game objects per terrain block. GameObjectGenerator scans a chunk's
 * ground columns and picks objects by weighted chance and slope, collecting each with its id,
 * scale and y rotation in Biome.Objects. AdvancedGameObjectGenerator fills the same list through
 * the noise-driven IWorldGenerator.GenerateObjects instead. Both hand the list to
 * GameObjectDatas.SetObjects, which buckets entries into cells of VoxelPerChunk voxels and packs
 * local position, angle and scale into bytes. GameObjectDatas also serves per-voxel lookups and
 * edits, and saves and reloads its cells, rebucketing them when the saved cell size differs.
 */
using Pathfinding.Serialization.JsonFx;
using System;
using UnityEngine;
using Pathfinding.Ionic.Zip;
using System.IO;
using System.Collections.Generic;

namespace TerrainEngine
{
    [Serializable]
    public class AdvancedGameObjectGenerator : GameObjectGenerator
    {
        public NoiseObjectsContainer ObjectsRequirements;
        public NoisesContainer RequirementNoises;

        public AdvancedGameObjectGenerator() : base()
        {

        }

        public override IWorldGenerator.GeneratorTypes GetGeneratorType()
        {
            return IWorldGenerator.GeneratorTypes.GROUND;
        }

        /// <summary>
        /// In order to create a gameobject, we need to gaz ground Y pos.
        /// </summary>
        public override bool IsUsingGroundPoints()
        {
            return true;
        }

        public override void Init()
        {
            // base.Init runs first so ids, orientation and scale ranges are set. Container must
            // then be assigned before the loop below resolves each object's scale noise by name.
            base.Init();
            ObjectsRequirements.Container = RequirementNoises;
            ObjectsRequirements.Init(GetInfo);
            ObjectsRequirements.Init(this, null, Information.IntSeed);
            for (int i = 0; i < GameObjects.Count; i++)
            {
                GameObjects[i].NoiseScaleModule = ObjectsRequirements.Container.GetNoiseModule(GameObjects[i].NoiseNameScale);
            }
        }

        public override bool OnGenerate(ActionThread Thread, IWorldGenerator Parent, TerrainBlockServer BlockServer, TerrainDatas Block, BiomeData Biome, int ChunkId, int ChunkX, int ChunkZ)
        {
            int WorldX = ChunkX * Information.VoxelPerChunk;
            int WorldZ = ChunkZ * Information.VoxelPerChunk;
            GameObjectDatas Data = Block.GetCustomData<GameObjectDatas>(DataName);
            IWorldGenerator.SelecterContainer SelectObject = (Biome.GetCustomData("SelecterContainer") as IWorldGenerator.SelecterContainer);
            if (SelectObject == null)
            {
                SelectObject = new IWorldGenerator.SelecterContainer();
                Biome.SetCustomData("SelecterContainer", SelectObject);
            }
            SelectObject.Biome = Biome;
            SelectObject.Data = Data;
            SelectObject.BlockServer = BlockServer;
            SelectObject.Block = Block;
            SelectObject.Container = ObjectsRequirements;
            // Density is passed for both density arguments. Objects are added as COMPLEX and are
            // read back from Biome.Objects below.
            IWorldGenerator.GenerateObjects(Thread, SelectObject, ChunkId, WorldX, WorldZ, (Vector2)Density, (Vector2)Density, IWorldGenerator.AddTypes.COMPLEX, null);
            SelectObject.Clear();
            // Data is only touched when something was placed, while the shared list is emptied
            // either way.
            if (Biome.Objects.Count != 0)
            {
                Data.SetObjects(Biome.Objects, ChunkX, ChunkZ);
            }
            Biome.Objects.ClearFast();
            return true;
        }
    }

    /// <summary>
    /// Holds one block's placed objects, split into ChunkPerBlock cubed cells that are
    /// VoxelPerChunk voxels wide. Each cell is a list of LocalObjectPositionId entries with
    /// byte-sized local coordinates. An entry whose Id was set to 0 stays in its list as a cleared
    /// entry.
    /// </summary>
    public class GameObjectDatas : ICustomTerrainData
    {
        /// <summary>
        /// Usefull in case of Pacth. To refresh properly Near Player.
        /// </summary>
        public static int VoxelPerChunk = 256;

        /// <summary>
        /// Static like VoxelPerChunk, so every instance shares the layout; it is recomputed by each
        /// Init that finds Chunks null.
        /// </summary>
        public static int ChunkPerBlock;
        public static int Resolution;
        /// <summary>
        /// Upper bounds for the byte encodings: angles in 0 to MaxOrientation and scales in 0 to
        /// MaxScale map linearly onto 0 to 255.
        /// </summary>
        public static float MaxOrientation = 359;
        public static float MaxScale = 10;

        /// <summary>
        /// GameObjects Chunks
        /// </summary>
        public FList<LocalObjectPositionId>[] Chunks;

        public GameObjectDatas()
        {
        }

        public override void Init(TerrainDatas Terrain)
        {
            base.Init(Terrain);
            // The layout is fixed once Chunks exists, and a cell is never narrower than the
            // terrain's own chunk size.
            if (Chunks == null)
            {
                if (VoxelPerChunk < Information.VoxelPerChunk)
                {
                    VoxelPerChunk = Information.VoxelPerChunk;
                }
                // Example: VoxelsPerAxis 512, Information.VoxelPerChunk 16 and VoxelPerChunk 256
                // give ChunkPerBlock 2 and Resolution 16. That is 8 cells, each spanning 16
                // terrain chunks per axis. A block smaller than one cell gets a single cell.
                if (Information.VoxelsPerAxis < VoxelPerChunk)
                {
                    ChunkPerBlock = Resolution = 1;
                }
                else
                {
                    ChunkPerBlock = Information.VoxelsPerAxis / VoxelPerChunk;
                    Resolution = VoxelPerChunk / Information.VoxelPerChunk;
                }
                Chunks = new FList<LocalObjectPositionId>[ChunkPerBlock * ChunkPerBlock * ChunkPerBlock];
            }
        }

        /// <summary>
        /// Get Chunk Offsets;
        /// </summary>
        public void GetOffsets(int ChunkX, int ChunkY, int ChunkZ, ref int Index, ref int OffsetX, ref int OffsetY, ref int OffsetZ)
        {
            // Terrain chunk coordinates are reduced to cell coordinates first. With Resolution 16
            // and ChunkPerBlock 2, chunk (17,3,5) becomes cell (1,0,0), giving Index 4 and OffsetX
            // 256.
            ChunkX /= Resolution;
            ChunkY /= Resolution;
            ChunkZ /= Resolution;
            Index = (ChunkX * ChunkPerBlock * ChunkPerBlock + ChunkY * ChunkPerBlock + ChunkZ);
            OffsetX = ChunkX * VoxelPerChunk;
            OffsetY = ChunkY * VoxelPerChunk;
            OffsetZ = ChunkZ * VoxelPerChunk;
        }

        public override void Clear()
        {
            // Cells are emptied in place rather than set to null.
            for (int i = Chunks.Length - 1; i >= 0; i--)
            {
                if (Chunks[i] != null)
                {
                    Chunks[i].ClearFast();
                }
            }
            base.Clear();
        }

        public override byte GetByte(int x, int y, int z)
        {
            // The cell index uses the same x-major order as GetOffsets. The coordinates then
            // become offsets inside the cell: with VoxelPerChunk 256, x 300 is cell 1, local 44.
            int Id = (x / VoxelPerChunk) * ChunkPerBlock * ChunkPerBlock
            + (y / VoxelPerChunk) * ChunkPerBlock + (z / VoxelPerChunk);
            if (Chunks[Id] == null)
            {
                return 0;
            }
            x -= (x / VoxelPerChunk) * VoxelPerChunk;
            y -= (y / VoxelPerChunk) * VoxelPerChunk;
            z -= (z / VoxelPerChunk) * VoxelPerChunk;
            LocalObjectPositionId[] func = Chunks[Id].array;
            // Linear scan from the newest entry. A missing cell, no match and a cleared entry all
            // read as 0.
            for (int i = Chunks[Id].Count - 1; i >= 0; i--)
            {
                if (func[i].x == x && func[i].y == y && func[i].z == z)
                {
                    return func[i].Id;
                }
            }
            return 0;
        }

        public int ConvertOrientation(byte Orientation)
        {
            // Decodes a stored angle byte: 255 gives 359, and 128 gives 180 after truncation.
            return (int)(Orientation / 255f * MaxOrientation);
        }

        public float ConvertScale(byte Scale)
        {
            // Decodes a scale byte rounded to three decimals: 51 gives 2, and byte 63 gives 2.471.
            return (float)Math.Round(Scale * MaxScale / 255f, 3);
        }

        public override void SetByte(int x, int y, int z, byte Value)
        {
            // Plain writes carry no angle or scale, so new entries get 0 for both. Writing 0 is
            // how an object is cleared.
            SetByteIntFloat(x, y, z, Value, 0, 0f);
        }

        public override void SetByteIntFloat(int x, int y, int z, byte Id, int AngleY, float Scale)
        {
            int I = (x / VoxelPerChunk) * ChunkPerBlock * ChunkPerBlock
            + (y / VoxelPerChunk) * ChunkPerBlock + (z / VoxelPerChunk);
            x -= (x / VoxelPerChunk) * VoxelPerChunk;
            y -= (y / VoxelPerChunk) * VoxelPerChunk;
            z -= (z / VoxelPerChunk) * VoxelPerChunk;

            // If the cell does not exist yet, writing 0 does nothing; otherwise the cell is
            // created holding this single entry.
            if (Chunks[I] == null)
            {
                if (Id == 0)
                {
                    return;
                }
                Chunks[I] = new FList<LocalObjectPositionId>(VoxelPerChunk / 2, 30);
                LocalObjectPositionId Pos = new LocalObjectPositionId();
                Pos.Id = Id;
                Pos.x = (byte)x;
                Pos.y = (byte)y;
                Pos.z = (byte)z;
                // Clamping keeps out-of-range input inside the byte: a scale of 25 is stored as
                // 255 and a negative angle as 0. In-range values truncate, so a scale of 2.5
                // becomes 63 and 90 degrees also becomes 63.
                Pos.Scale = (byte)((Mathf.Clamp(Scale, 0, MaxScale) / MaxScale) * 255);
                Pos.AngleY = (byte)((Mathf.Clamp(AngleY, 0, MaxOrientation) / MaxOrientation) * 255);
                Chunks[I].AddSafe(Pos);
            }
            else
            {
                LocalObjectPositionId[] func = Chunks[I].array;
                for (int i = Chunks[I].Count - 1; i >= 0; i--)
                {
                    // An existing entry at the same voxel only has its Id replaced; its stored
                    // angle and scale stay. A 0 Id leaves the entry in place, where GetByte reads
                    // it as 0.
                    if (func[i].x == x && func[i].y == y && func[i].z == z)
                    {
                        func[i].Id = Id;
                        Dirty = true;
                        return;
                    }
                }
                LocalObjectPositionId Pos = new LocalObjectPositionId();
                Pos.Id = Id;
                Pos.x = (byte)x;
                Pos.y = (byte)y;
                Pos.z = (byte)z;
                Pos.Scale = (byte)((Mathf.Clamp(Scale, 0, MaxScale) / MaxScale) * 255);
                Pos.AngleY = (byte)((Mathf.Clamp(AngleY, 0, MaxOrientation) / MaxOrientation) * 255);
                Chunks[I].Add(Pos);
            }
            Dirty = true;
        }

        public void SetObjects(FList<BiomeData.TempObject> Objects, int ChunkX, int ChunkZ)
        {
            LocalObjectPositionId Pos;
            int I;
            int x, y, z;
            int Last = -1;
            FList<LocalObjectPositionId> Chunk = null;
            // The lock serializes concurrent writers on this instance; Dirty is set after the lock
            // is released.
            lock (this)
            {
                for (int i = Objects.Count - 1; i >= 0; i--)
                {
                    x = Objects.array[i].x;
                    y = Objects.array[i].y;
                    z = Objects.array[i].z;
                    // Each object's cell comes from its own coordinates. Last caches the current
                    // cell, so runs of objects in the same cell skip the array lookup.
                    ChunkX = x / VoxelPerChunk;
                    ChunkZ = z / VoxelPerChunk;
                    I = ChunkX * ChunkPerBlock * ChunkPerBlock + ((y / VoxelPerChunk) * ChunkPerBlock + ChunkZ);
                    if (Last != I)
                    {
                        if ((Chunk = Chunks[I]) == null)
                        {
                            // New cells start with room for VoxelPerChunk entries. Entries are
                            // appended without the same-voxel check that SetByteIntFloat makes.
                            Chunk = Chunks[I] = new FList<LocalObjectPositionId>(VoxelPerChunk);
                        }
                        Last = I;
                    }
                    Pos.Id = Objects.array[i].Id;
                    Pos.x = (byte)(x - ChunkX * VoxelPerChunk);
                    Pos.y = (byte)(y - (y / VoxelPerChunk) * VoxelPerChunk);
                    Pos.z = (byte)(z - ChunkZ * VoxelPerChunk);
                    // Same clamp-and-truncate byte encoding as SetByteIntFloat, so ConvertScale
                    // and ConvertOrientation decode these values.
                    Pos.Scale = (byte)((Mathf.Clamp(Objects.array[i].Scale, 0, MaxScale) / MaxScale) * 255);
                    Pos.AngleY = (byte)((Mathf.Clamp(Objects.array[i].Orientation, 0, MaxOrientation) / MaxOrientation) * 255);
                    Chunk.Add(Pos);
                }
            }
            Dirty = true;
        }

        public int GetObjectsCount()
        {
            int Value = 0;
            // Counts every entry, including those whose Id was set to 0.
            for (int i = 0; i < Chunks.Length; i++)
            {
                if (Chunks[i] != null)
                {
                    Value += Chunks[i].Count;
                }
            }
            return Value;
        }

        public int GetObjectsCount(int Type)
        {
            // Type is compared with the stored Id, which the generators write as list index plus
            // one.
            int Value = 0;
            for (int i = 0; i < Chunks.Length; i++)
            {
                if (Chunks[i] == null)
                {
                    continue;
                }
                for (int j = 0; j < Chunks[i].Count; j++)
                {
                    if (Chunks[i].array[j].Id == Type)
                    {
                        Value++;
                    }
                }
            }
            return Value;
        }

        public override void Save(BinaryWriter Stream)
        {
            LocalObjectPositionId[] Items = null;
            int i, j, Count;
            byte Id = 0;
            // Layout: a header of four int32 values, then for each cell an int32 entry count. Each
            // live entry follows as six bytes (Id, x, y, z, AngleY, Scale); a cleared entry is a
            // single 0 byte. Read depends on this exact order.
            Stream.Write(VoxelPerChunk);
            Stream.Write(ChunkPerBlock);
            Stream.Write(Resolution);
            Stream.Write(Chunks.Length);
            int COunt = 0;
            for (i = 0; i < Chunks.Length; i++)
            {
                if (Chunks[i] != null)
                {
                    Items = Chunks[i].array;
                    Count = Chunks[i].Count;
                }
                else
                {
                    // A missing cell is written as count 0, so the inner loop never reads Items
                    // left over from an earlier cell.
                    Count = 0;
                }
                Stream.Write(Count);
                for (j = 0; j < Count; j++)
                {
                    Id = Items[j].Id;
                    // Cleared entries still count toward the written Count, which is why each one
                    // takes a byte that Read skips.
                    if (Id != 0)
                    {
                        COunt++;
                        Stream.Write(Items[j].Id);
                        Stream.Write(Items[j].x);
                        Stream.Write(Items[j].y);
                        Stream.Write(Items[j].z);
                        Stream.Write(Items[j].AngleY);
                        Stream.Write(Items[j].Scale);
                    }
                    else
                    {
                        Stream.Write((byte)0);
                    }
                }
            }
        }

        public override void Read(int SaveVersion, BinaryReader Stream)
        {
            LocalObjectPositionId Pos = new LocalObjectPositionId();
            int Count = 0;
            int i, j;

            // The header is always read in full. The saved cell size picks the branch, and
            // _ChunkPerBlock drives the rebucketing loop.
            int _VoxelPerChunk = Stream.ReadInt32();
            int _ChunkPerBlock = Stream.ReadInt32();
            int _Resolution = Stream.ReadInt32();
            int L = Stream.ReadInt32();
            int DCount = 0;
            //Different Sizes
            if (_VoxelPerChunk != VoxelPerChunk)
            {
                int x, y, z;
                byte Id = 0;
                i = 0;
                // Saved cells are walked in x, y, z order, matching the x-major index Save wrote
                // them in. Each local position becomes a block position again using the saved cell
                // size, and SetByteIntFloat rebuckets it under the current layout.
                for (x = 0; x < _ChunkPerBlock; x++)
                {
                    for (y = 0; y < _ChunkPerBlock; y++)
                    {
                        for (z = 0; z < _ChunkPerBlock; z++)
                        {
                            Count = Stream.ReadInt32();
                            j = 0;
                            for (; j < Count; j++)
                            {
                                Id = Stream.ReadByte();
                                if (Id != 0)
                                {
                                    // C# evaluates arguments left to right, so the five ReadByte
                                    // calls consume x, y, z, angle and scale in the order Save
                                    // wrote them. Angle and scale are decoded and then re-encoded,
                                    // so an angle byte of 63 becomes 88 degrees and is stored
                                    // again as 62.
                                    SetByteIntFloat(Stream.ReadByte() + x * _VoxelPerChunk, Stream.ReadByte() + y * _VoxelPerChunk, Stream.ReadByte() + z * _VoxelPerChunk, Id, ConvertOrientation(Stream.ReadByte()), ConvertScale(Stream.ReadByte()));
                                    DCount++;
                                }
                            }
                            if (Count != 0)
                            {
                                Dirty = true;
                            }
                        }
                    }
                }
            }
            else
            {
                // Same cell size: cells are loaded directly by index, for as many cells as the
                // file records.
                i = 0;
                for (; i < L; i++)
                {
                    Count = Stream.ReadInt32();
                    if (Count != 0)
                    {
                        // Each non-empty cell gets a new list sized to its saved count, replacing
                        // any list already at that index.
                        Chunks[i] = new FList<LocalObjectPositionId>(Count);
                        Dirty = true;
                    }
                    j = 0;
                    for (; j < Count; j++)
                    {
                        Pos.Id = Stream.ReadByte();
                        // A zero Id took one byte in the file, so skipping here keeps the stream
                        // aligned and drops cleared entries on load.
                        if (Pos.Id == 0)
                        {
                            continue;
                        }
                        DCount++;
                        Pos.x = Stream.ReadByte();
                        Pos.y = Stream.ReadByte();
                        Pos.z = Stream.ReadByte();
                        Pos.AngleY = Stream.ReadByte();
                        Pos.Scale = Stream.ReadByte();
                        Chunks[i].Add(Pos);
                    }
                }
            }
        }

        /// <summary>
        /// Six bytes per object: Id (0 for none), position local to its cell, and byte-encoded y
        /// angle and scale.
        /// </summary>
        public struct LocalObjectPositionId
        {
            public byte Id;
            public byte x;
            public byte y;
            public byte z;
            public byte AngleY;
            public byte Scale;
        }
    }

    /// <summary>
    /// Scans ground columns chunk by chunk and places GameObjectInfo entries by weighted Chance.
    /// Results go into the block's GameObjectDatas registered under DataName.
    /// </summary>
    [Serializable]
    public class GameObjectGenerator : IWorldGenerator
    {
        public VectorI2 Density;
        public List<GameObjectInfo> GameObjects;

        public GameObjectGenerator()
        {

        }

        public override IWorldGenerator.GeneratorTypes GetGeneratorType()
        {
            return IWorldGenerator.GeneratorTypes.TERRAIN;
        }

        public override void Init()
        {
            // A non-positive density is replaced by 0 out of 1 and logged, and Init carries on.
            if (Density.x <= 0 || Density.y <= 0)
            {
                Density.x = 0;
                Density.y = 1;
                GeneralLog.LogError(FileName + " Invalid Density " + Density);
            }
            for (int i = 0; i < GameObjects.Count; i++)
            {
                // ObjectId is the list index; stored Ids are this index plus one.
                GameObjects[i].ObjectId = i;
                GameObjects[i].RandomScale.UseXOnly = true;
                GameObjects[i].RandomOrientation.Init();
                GameObjects[i].RandomScale.Init();
            }
            base.Init();
        }

        public override void OnTerrainDataCreate(TerrainDatas Data)
        {
            // The data is created and registered the first time it is needed, and this generator's
            // UID is copied onto it whether it is new or existing.
            GameObjectDatas Type = Data.GetCustomData<GameObjectDatas>(DataName);
            if (Type == null)
            {
                Type = new GameObjectDatas();
                Data.RegisterCustomData(DataName, Type);
            }
            Type.UID = UID;
        }

        public override bool OnGenerate(ActionThread Thread, IWorldGenerator Parent, TerrainBlockServer BlockServer, TerrainDatas Block, BiomeData Biome, int ChunkId, int ChunkX, int ChunkZ)
        {
            int VoxelPerChunk = Block.Information.VoxelPerChunk;
            int WorldX = ChunkX * VoxelPerChunk;
            int WorldZ = ChunkZ * VoxelPerChunk;
            GameObjectDatas Data = Block.GetCustomData<GameObjectDatas>(DataName);

            // Seeded from block position, world seed and ChunkId, so regenerating a chunk repeats
            // the same placements.
            FastRandom Rand = new FastRandom(Block.Position.GetHashCode() + Block.Information.IntSeed + ChunkId);

            GameObjectInfo Obj = null;
            // Points holds one ground height per column, indexed by XZ. XZ advances in the inner z
            // loop, so it equals (x - WorldX) * VoxelPerChunk + (z - WorldZ).
            int[] Points = Biome.GetGrounds(VoxelPerChunk, VoxelPerChunk);
            int Chance;
            int iy;
            int x, z, y;
            int i = 0;
            int XZ = 0;
            Vector3 Result = new Vector3();
            Vector3 Scale = new Vector3();
            SFastRandom Func = new SFastRandom(1);
            BiomeData.TempObject Tmp = new BiomeData.TempObject();
            float Norm = 0;
            for (x = WorldX; x < WorldX + VoxelPerChunk; x++)
            {
                for (z = WorldZ; z < WorldZ + VoxelPerChunk; z++, XZ++)
                {
                    y = Points[XZ];
                    // Heights become block-local, and columns whose ground lies on or outside the
                    // block's vertical bounds are skipped.
                    y -= Block.WorldY;
                    if (y <= 0 || y >= Block.VoxelsPerAxis)
                    {
                        continue;
                    }
                    // A column is tried when the draw bounded by Density.y / Information.Scale
                    // lands below Density.x, so raising Density.x or lowering Density.y places
                    // more objects.
                    if (Rand.randomIntAbs((int)(Density.y / Information.Scale)) < Density.x)
                    {
                        Chance = 0;
                        i = 0;
                        for (; i < GameObjects.Count; i++)
                        {
                            Chance += GameObjects[i].Chance;
                        }
                        // With every chance at 0 nothing can be chosen, so the column is skipped
                        // before drawing.
                        if (Chance == 0)
                        {
                            continue;
                        }
                        // Weighted pick over cumulative ranges: chances 3 and 1 give a total of 4,
                        // so draws 0 to 2 choose the first object and 3 chooses the second.
                        iy = Rand.randomIntAbs(Chance);
                        Chance = 0;
                        i = 0;
                        for (; i < GameObjects.Count; i++)
                        {
                            Obj = GameObjects[i];
                            if (iy >= Chance && iy < Chance + Obj.Chance)
                            {
                                // Equal slope limits turn the check off. Otherwise the ground
                                // normal's y must lie in [SlopeLimits.x, SlopeLimits.y), and a
                                // failing pick leaves the column empty rather than trying another
                                // object.
                                if (Obj.SlopeLimits.x != Obj.SlopeLimits.y)
                                {
                                    Norm = BlockServer.GetNormalY(x, y, z);
                                    if (Norm < Obj.SlopeLimits.x || Norm >= Obj.SlopeLimits.y)
                                    {
                                        break;
                                    }
                                }
                                Obj.RandomScale.UseXOnly = true;
                                // Seeded from ChunkId and the voxel position, so scale and
                                // orientation repeat for the same spot.
                                Func.InitSeed(ChunkId * (x * y * z));
                                Obj.RandomOrientation.Random(ref Func, ref Result);
                                Obj.RandomScale.Random(ref Func, ref Scale);
                                // Id is the index plus one so that 0 keeps meaning no object. Only
                                // the y rotation and the x scale, rounded to two decimals, are
                                // kept.
                                Tmp.Id = (byte)(i + 1);
                                Tmp.Orientation = Result.y;
                                Tmp.Scale = (float)Math.Round(Scale.x, 2);
                                Tmp.x = (ushort)x;
                                Tmp.y = (ushort)y;
                                Tmp.z = (ushort)z;
                                Biome.Objects.Add(Tmp);
                                break;
                            }
                            Chance += Obj.Chance;
                        }
                    }
                }
            }
            if (Biome.Objects.Count != 0)
            {
                Data.SetObjects(Biome.Objects, ChunkX, ChunkZ);
            }
            Biome.Objects.ClearFast();
            return true;
        }

        public GameObjectInfo GetInfo(string Name)
        {
            // An empty name never matches. Otherwise the first object with that name is returned,
            // or null if none has it.
            if (Name == string.Empty)
            {
                return null;
            }
            foreach (GameObjectInfo Obj in GameObjects)
            {
                if (Obj.Name == Name)
                {
                    return Obj;
                }
            }
            return null;
        }

        public override bool OnVoxelStartModification(ITerrainBlock Block, uint TObject, ref VoxelFlush Flush)
        {
            //If new Bloc is nEmpty
            if (Flush.NewVolume <= .5f || Flush.NewType == 0)
            {
                // A voxel left at half volume or less, or with type 0, loses its object; writing 0
                // keeps the entry as a cleared one.
                GameObjectDatas Data = Block.Voxels.GetCustomData<GameObjectDatas>(DataName);
                Data.SetByte(Flush.x, Flush.y, Flush.z, 0);
            }
            return true;
        }
    }
}

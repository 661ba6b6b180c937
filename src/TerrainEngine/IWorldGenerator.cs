/*
 * Provides the base for world generator plugins, with a name-to-index voxel lookup and a shared
 * routine that scatters objects over a block's ground points. GenerateValidObjects filters the
 * noise-object groups of a SelecterContainer for one side and voxel type into contiguous index
 * ranges. GenerateObjects then visits every ground point. For each range it draws at most one
 * candidate by weighted chance, rejecting and re-drawing when filters fail. A second weighted draw
 * over the accepted candidates places a single object. All scratch state lives in the
 * SelecterContainer and in the biome's Random, which is reseeded at the start of each
 * GenerateObjects call.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace TerrainEngine
{
    //Thread Safe : NO
    [Serializable]
    public abstract class IWorldGenerator : IServerPlugin
    {
        #region Public Delegate And Enums

        public delegate bool GenerateDelegate(ActionThread Thread, IWorldGenerator Parent, TerrainBlockServer BlockServer, TerrainDatas Block, BiomeData Data, int ChunkId, int ChunkX, int ChunkZ);

        public delegate bool HasTimeDelegate();

        [Serializable]
        public enum GeneratorTypes : byte
        {
            TERRAIN = 0,
            CUSTOM = 1,
            GROUND = 2,
            /// <summary>
            /// MAX and NONE share the value 3. WorldGenerator.AddGenerator only buckets types below
            /// MAX, so a generator reporting NONE stays in the generator list but sits in no type
            /// bucket.
            /// </summary>
            MAX = 3,
            NONE = 3
        }

        /// <summary>
        /// Selects how GenerateObjects records a placed object. SIMPLE appends to the biome's
        /// SimpleObjects, COMPLEX appends to its Objects with orientation and scale, and CUSTOM
        /// hands the object to the AddObjectDelegate.
        /// </summary>
        [Serializable]
        public enum AddTypes : byte
        {
            SIMPLE = 0,
            COMPLEX = 1,
            CUSTOM = 2
        }

        public delegate void AddObjectDelegate(BiomeData Biome, ICustomTerrainData Data, int x, int y, int z, int StartX, int StartZ, IObjectBaseInformations Info);

        #endregion

        #region public

        //Basic

        [XmlIgnore] public byte UID;
        /// <summary>
        /// World, Information and Palette are assigned by WorldGenerator.AddGenerator just before
        /// Init runs, so they are still null inside the constructor.
        /// </summary>
        [XmlIgnore] public WorldGenerator World; //Not Editable
        [XmlIgnore] public TerrainInformation Information; //Not Editable
        [XmlIgnore] public VoxelInformation[] Palette; //Not Editable

        public string Name; //Editable
        /// <summary>
        /// Name and DataName are serialized. DataName also forms the second half of FileName.
        /// </summary>
        public string DataName; //Editable

        /// <summary>
        /// WorldGenerator.PriorityComparer sorts on this field in ascending order, so lower values
        /// come first.
        /// </summary>
        public int Priority; //Editable

        #endregion

        protected IWorldGenerator()
        {
        }

        public string ClassName {get
        {

            {
                return GetType().Name;
            }
        }}

        /// <summary>
        /// For example, a generator of class Foo with DataName "Hills" yields "Foo-Hills".
        /// ExportToXML uses this as the XML file name, and AddGenerator records it in
        /// GeneratorsFiles.
        /// </summary>
        public string FileName {get
        {

            {
                return ClassName + "-" + DataName;
            }
        }}

        public virtual void Init()
        {
        }

        /// <summary>
        /// Both sides are lower-cased, so the match ignores case, and the first matching index wins
        /// when names repeat. A missing name is logged and returns 0, which cannot be told apart
        /// from a real match at index 0.
        /// </summary>
        public virtual byte GetVoxelID(string Name)
        {
            Name = Name.ToLower();
            for (int i = 0; i < Palette.Length; i++)
            {
                if (Palette[i].Name.ToLower() == Name)
                {
                    return (byte) i;
                }
            }

            GeneralLog.Log("Can not find voxel in palette :" + Name);
            return 0;
        }

        /// <summary>
        /// The returned value picks the bucket in WorldGenerator.WorldGenerators that AddGenerator
        /// files this generator under.
        /// </summary>
        public virtual GeneratorTypes GetGeneratorType()
        {
            return GeneratorTypes.TERRAIN;
        }

        public virtual bool IsCallingCustomGenerators()
        {
            return false;
        }

        public virtual bool IsUsingGroundPoints()
        {
            return false;
        }

        #region Objects Spawner

        /// <summary>
        /// Reusable scratch state for object spawning. The caller fills Biome, Data, Container,
        /// BlockServer and Block before calling GenerateValidObjects or GenerateObjects.
        /// </summary>
        public class SelecterContainer
        {

            public BiomeData Biome;
            public ICustomTerrainData Data;
            public NoiseObjectsContainer Container;
            public TerrainBlockServer BlockServer;
            public TerrainDatas Block;

            /// <summary>
            /// ValidObjects and ValidChances are parallel lists, so index i in one matches index i
            /// in the other. ValidContainers slices both lists by group, and TempChances holds a
            /// per-range copy of the weights that is reduced as candidates are rejected.
            /// </summary>
            public FList<NoiseObject> ValidObjects = new FList<NoiseObject>();
            public FList<byte> ValidChances = new FList<byte>();
            public FList<ValidObjectsContainer> ValidContainers = new FList<ValidObjectsContainer>();
            public FList<byte> TempChances = new FList<byte>(20);

            public SelecterContainer()
            {
            }

            /// <summary>
            /// Drops every reference and empties the candidate lists, but leaves TempChances as it
            /// is.
            /// </summary>
            public void Clear()
            {
                Biome = null;
                Data = null;
                Container = null;
                BlockServer = null;
                Block = null;
                ValidObjects.Clear();
                ValidChances.ClearFast();
                ValidContainers.ClearFast();
            }

            /// <summary>
            /// ContainerId indexes Container.NoisesObjects. Start is inclusive and End is
            /// exclusive, both as indexes into ValidObjects and ValidChances.
            /// </summary>
            public struct ValidObjectsContainer
            {
                public byte ContainerId;

                public ushort Start;

                public ushort End;
            }
        }

        public static void GenerateValidObjects(SelecterContainer SC, HeightSides Side, VoxelTypes VType)
        {
            SC.ValidObjects.ClearFast();
            SC.ValidChances.ClearFast();
            SC.ValidContainers.ClearFast();

            NoiseObjects Info;
            int i;
            int j;
            SelecterContainer.ValidObjectsContainer Container;
            bool IsCreated = false;


            // Groups are walked from last to first, and within a group objects also run from last
            // to first. Each group's valid objects are all appended before the next group starts,
            // so every group's range stays contiguous.
            for (int k = SC.Container.NoisesObjects.Count - 1; k >= 0; k--)
            {

                if (SC.Container.NoisesObjects[k].IsValidBiome(SC.Biome))
                {
                    Info = SC.Container.NoisesObjects[k];

                    for (i = Info.Objects.Count - 1; i >= 0; i--)
                    {
                        IsCreated = false;

                        if (Info.Objects[i].IsValidBiome(SC.Biome, Side, VType)) //We Add A Valid Object To Container
                        {
                            // Looks for a range already opened for group k. Because groups are
                            // processed one after another, a hit can only be the range created
                            // earlier in this same group, and its End is simply moved forward.
                            for (j = SC.ValidContainers.Count - 1; j >= 0; j--)
                            {
                                if (SC.ValidContainers.array[j].ContainerId == k)
                                {
                                    SC.ValidObjects.Add(Info.Objects[i]);
                                    // The chance is clamped into a byte, so 300 becomes 255 and -5
                                    // becomes 0. An object with chance 0 stays in the list but has
                                    // no weight in the draw.
                                    SC.ValidChances.Add((byte) Mathf.Clamp(Info.Objects[i].Object.Chance, 0, 255));
                                    SC.ValidContainers.array[j].End = (ushort) SC.ValidObjects.Count;
                                    IsCreated = true;
                                    break;
                                }
                            }
                            if (IsCreated)
                            {
                                continue;
                            }

                            // The first valid object of a group opens a new range, with Start =
                            // count before adding and End = Start + 1.
                            Container.ContainerId = (byte) k;
                            Container.Start = (ushort) SC.ValidObjects.Count;
                            SC.ValidObjects.Add(Info.Objects[i]);
                            SC.ValidChances.Add((byte) Mathf.Clamp(Info.Objects[i].Object.Chance, 0, 255));
                            Container.End = (ushort) SC.ValidObjects.Count;
                            SC.ValidContainers.Add(Container);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Callers must set SC.Container, Biome, Block, BlockServer and Data before calling. OnAdd
        /// is only used when AddType is CUSTOM, and is then called without a null check.
        /// </summary>
        public static void GenerateObjects(ActionThread Thread, SelecterContainer SC, int ChunkId, int StartX, int StartZ, Vector2 Density, Vector2 TopDensity, AddTypes AddType, AddObjectDelegate OnAdd = null)
        {
            SC.Biome.GetBiomes();
            
            int[] Grounds=SC.Biome.GetGrounds(SC.Block.Information.VoxelPerChunk, SC.Block.Information.VoxelPerChunk);
            // The seed is the sum of block id, chunk id and start offsets, so every call with the
            // same values reseeds the biome Random identically. rnd below is the same object, so
            // all draws in this method share one sequence.
            SC.Biome.Random.Reinitialise(SC.Block.BlockId + ChunkId + StartX + StartZ);
            NetFastRandom rnd = SC.Biome.Random;


            int wx = SC.Block.WorldX;
            int wz = SC.Block.WorldZ;
            int y;

            byte ix;
            byte iz;
            byte Type;

            VoxelTypes VType;
            int rx;
            int rz;
            int hy;

            int k;
            int l;
            int m;
            int n;
            int o;
            int p;
            int q;

            int Chance = 0;
            int Sum;
            float Height;
            float Center;

            HeightSides Side;
            float MinDensity = Density.x;
            float MaxDensity = Density.y;
            IObjectBaseInformations TempInfo = null;
            NoiseObject ObjectInfo;
            VectorU2 VTemp;
            VTemp = new VectorU2();
            int SelectedSize;
            int Max;
            int j;
            BiomeData.SimpleTempObject STO;
            STO = new BiomeData.SimpleTempObject();
            BiomeData.TempObject TO;
            TO = new BiomeData.TempObject();
            FList<GroundPoint> Temp = null;
            int Size;
            int Start;
            int End;
            double Y;
            bool IsAdded;

            // Side 0 is TOP with opaque voxels, side 1 is BOTTOM with opaque voxels, and side 2 is
            // TOP with fluid voxels. A side is skipped when the container does not enable it or
            // when the biome has no ground points for it.
            for (int SideId = 0; SideId < 3; SideId++)
            {
                if (!SC.Container.ValidSides[SideId])
                {
                    continue;
                }

                Temp = SC.Biome.GroundPoints[SideId];
                if (Temp.Count == 0)
                {
                    continue;
                }

                VType = (SideId == 2) ? VoxelTypes.FLUID : VoxelTypes.OPAQUE;
                Side = (SideId == 1) ? HeightSides.BOTTOM : HeightSides.TOP;
                GenerateValidObjects(SC, Side, VType);


                Size = SC.ValidContainers.Count;

                if ((SC.ValidObjects.Count == 0) || (Temp.Count == 0))
                {
                    continue;
                }

                for (int i = Temp.Count - 1; i >= 0; i--)
                {
                    
                    // Loads the biome info at this point's heightmap cell. The container's density
                    // test must then return 0 for the point to be used.
                    SC.Biome.LoadInfo(SC.Biome.HeightMap.GetIndexResolution(Temp.array[i].x, Temp.array[i].z));

                    if (SC.Container.IsValid(SC.Biome, MinDensity, MaxDensity) != 0)
                    {
                        continue;
                    }

                    ix = Temp.array[i].x;
                    iz = Temp.array[i].z;
                    y = Temp.array[i].y;
                    Type = Temp.array[i].Type;
                    // k is the point's world height and j is that height minus the ground height
                    // of the column. For example, hy 70 over ground 64 gives j = 6.
                    hy = SC.Block.WorldY + y;
                    rx = ix + StartX;
                    rz = iz + StartZ;
                    k = hy;
                    j = hy - Grounds[SC.Biome.GetBiomeIndex(ix, iz)];
                    Chance = 0;
                    SC.Biome.SelectedObjects.ClearFast();
                    // ValidObjects.Count bounds how many entries one point can collect, because
                    // each range contributes at most one.
                    SC.Biome.SelectedObjects.CheckArray(SC.ValidObjects.Count);
                    for (m = 0; m < Size; m++)
                    {
                        p = SC.ValidContainers.array[m].ContainerId;

                        // The group's biome test is repeated for every point, since LoadInfo
                        // changed the loaded biome info.
                        if (SC.Container.NoisesObjects[p].IsValid(SC.Biome))
                        {
                            Start = SC.ValidContainers.array[m].Start;
                            End = SC.ValidContainers.array[m].End;
                            // Copies the range's weights so rejections at this point never alter
                            // ValidChances. After the copy, End holds the range length instead of
                            // an absolute index.
                            SC.TempChances.ClearFast();
                            SC.TempChances.CheckArray(End - Start);

                            Sum = 0;
                            for (n = End - Start - 1; n >= 0; n--)
                            {
                                SC.TempChances.array[n] = SC.ValidChances.array[n + Start];
                                Sum += SC.TempChances.array[n];
                            }
                            End -= Start;

                            IsAdded = false;
                            // This is a weighted draw with rejection. A rejected candidate has its
                            // weight removed and the loop draws again. The loop ends when one
                            // candidate passes every filter, or when Sum reaches 0 because all
                            // were rejected.
                            while (Sum > 0 && !IsAdded)
                            {

                                n = rnd.Next(Sum);
                                q = 0;
                                // Intervals are laid out from the highest index down. With weights
                                // [10,30,60] at indexes 0,1,2 and Sum 100, index 2 covers 0–59,
                                // index 1 covers 60–89 and index 0 covers 90–99, so n = 75 picks
                                // index 1.
                                for (l = End - 1; l >= 0; l--)
                                {

                                    if ((n >= q) && (n < q + SC.TempChances.array[l]))
                                    {
                                        ObjectInfo = SC.ValidObjects.array[l + Start];
                                        // This is a second, independent roll against the object's
                                        // own odds. For example, with MaxChance 100 and Chance 30,
                                        // any roll above 30 rejects the candidate for this point.
                                        if (SC.Biome.Random.Next(ObjectInfo.MaxChance) > ObjectInfo.Chance)
                                        {
                                            // Zeroing the weight and lowering Sum removes the
                                            // candidate's interval. The break restarts the while
                                            // loop, which draws again over the remaining weight.
                                            Sum -= SC.TempChances.array[l];
                                            SC.TempChances.array[l] = 0;
                                            break;
                                        }

                                        if (ObjectInfo.CheckHeight)
                                        {
                                            if ((k < ObjectInfo.MinHeight) || (k > ObjectInfo.MaxHeight))
                                            {
                                                Sum -= SC.TempChances.array[l];
                                                SC.TempChances.array[l] = 0;
                                                break;
                                            }
                                        }

                                        if (ObjectInfo.CheckDepth)
                                        {
                                            if ((j < ObjectInfo.MinDepth) || (j > ObjectInfo.MaxDepth))
                                            {
                                                Sum -= SC.TempChances.array[l];
                                                SC.TempChances.array[l] = 0;
                                                break;
                                            }
                                        }
                                        if (ObjectInfo.CheckGroundType)
                                        {
                                            if (ObjectInfo.GroundType != Type)
                                            {
                                                Sum -= SC.TempChances.array[l];
                                                SC.TempChances.array[l] = 0;
                                                break;
                                            }
                                        }

                                        if (ObjectInfo.CheckRequiredNoise)
                                        {
                                            if (!SC.Biome.Contains(ObjectInfo.RequiredNoiseHashcode))
                                            {
                                                Sum -= SC.TempChances.array[l];
                                                SC.TempChances.array[l] = 0;
                                                break;
                                            }
                                        }

                                        if (ObjectInfo.CheckModule)
                                        {
                                            // The noise is sampled at block world X/Z plus the
                                            // point's offset coordinates.
                                            Y = ObjectInfo.Module.GetValue((double) (wx + rx), (double) (wz + rz));
                                            if (Y < ObjectInfo.MinNoise || Y > ObjectInfo.MaxNoise)
                                            {
                                                Sum -= SC.TempChances.array[l];
                                                SC.TempChances.array[l] = 0;
                                                break;
                                            }
                                        }

                                        if (ObjectInfo.CheckSlope)
                                        {
                                            // Within 2 units of the heightmap surface for this
                                            // column, the heightmap normal is used. Above or below
                                            // that band, for example under overhangs or on bottom
                                            // sides, the normal is asked from the block server at
                                            // the point's own height.
                                            Center = SC.Biome.HeightMap.GetResolution(ix, iz) - SC.Block.WorldY;
                                            if (y > Center - 2f && y < Center + 2f)
                                            {
                                                Height = SC.Biome.HeightMap.GetNormalResolution(ix, iz);
                                            }
                                            else
                                            {
                                                Height = SC.BlockServer.GetNormalLowerOrUpperY(rx, y, rz);
                                            }

                                            if (Height < ObjectInfo.Object.SlopeLimits.x || Height > ObjectInfo.Object.SlopeLimits.y)
                                            {
                                                Sum -= SC.TempChances.array[l];
                                                SC.TempChances.array[l] = 0;
                                                break;
                                            }
                                        }

                                        //Add
                                        VTemp.x = (ushort) (l + Start);
                                        // Stores the global index together with the original full
                                        // weight from ValidChances, not the reduced TempChances
                                        // value, so the final draw uses each object's configured
                                        // weight.
                                        VTemp.y = SC.ValidChances.array[VTemp.x];
                                        SC.Biome.SelectedObjects.AddSafe(VTemp);
                                        Chance += VTemp.y;
                                        IsAdded = true;
                                        break;
                                    }

                                    q += SC.TempChances.array[l];
                                }
                            }
                        }
                    }


                    SelectedSize = SC.Biome.SelectedObjects.Count;
                    // Chance stays 0 when no range accepted a candidate, and then nothing is
                    // placed at this point.
                    if (Chance == 0)
                    {
                        continue;
                    }

                    // This is a forward walk over the accepted candidates. With weights 40 and 20,
                    // Chance is 60, so Max 0–39 picks the first and 40–59 picks the second. At
                    // most one object is placed per point and side.
                    Max = rnd.Next(Chance);
                    Chance = 0;


                    for (o = 0; o < SelectedSize; o++)
                    {
                        if ((Max >= Chance) && (Max < Chance + SC.Biome.SelectedObjects.array[o].y)) // Add Object
                        {
                            TempInfo = SC.ValidObjects.array[SC.Biome.SelectedObjects.array[o].x].Object;

                            if (AddType == AddTypes.SIMPLE) //Simple
                            {
                                // The stored id is ObjectId + 1. The coordinates are offsets from
                                // StartX/StartZ, truncated to ushort.
                                STO.Id = (byte) (TempInfo.ObjectId + 1);
                                STO.x = (ushort) rx;
                                STO.y = (ushort) y;
                                STO.z = (ushort) rz;
                                SC.Biome.SimpleObjects.Add(STO);
                            }
                            else if (AddType == AddTypes.COMPLEX)
                            {
                                TO.Id = (byte) (TempInfo.ObjectId + 1);
                                TO.x = (ushort) rx;
                                TO.y = (ushort) y;
                                TO.z = (ushort) rz;
                                // The orientation draw consumes the same Random as the selection,
                                // so it shifts every later draw in this call.
                                TO.Orientation = (int) TempInfo.RandomOrientation.RandomF(SC.Biome.Random);

                                // With a scale noise module, the noise is sampled at the data
                                // position plus the offset and then passed through RandomScale.
                                // Without one, RandomScale derives the scale from the world X/Z
                                // alone.
                                if (TempInfo.NoiseScaleModule != null)
                                {
                                    TO.Scale = (float) TempInfo.NoiseScaleModule.GetValue(rx + SC.Data.Position.x, y + SC.Data.Position.y, rz + SC.Data.Position.z);
                                    TO.Scale = TempInfo.RandomScale.RandomF(TO.Scale);
                                }
                                else
                                {
                                    TO.Scale = TempInfo.RandomScale.RandomNoise(SC.Data.WorldX + rx, SC.Data.WorldZ + rz);
                                }
                                SC.Biome.Objects.Add(TO);
                            }
                            else
                            {
                                OnAdd(SC.Biome, SC.Data, rx, y, rz, StartX, StartZ, TempInfo);
                            }

                            break;
                        }
                        Chance += SC.Biome.SelectedObjects.array[o].y;
                    }
                }
            }
        }

        #endregion
    }
}

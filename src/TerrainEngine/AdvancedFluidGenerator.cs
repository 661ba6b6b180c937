/*
 * Fills AdvancedFluidData for each generated chunk. At server start, custom boxes placed by
 * Transforms are converted to voxel coordinates. Per chunk, boxes overlapping its XZ area are
 * gathered into a list kept in the BiomeData. Each column gets fluid from a box holding it;
 * failing that, from OceanLevel when GenerateOcean is on and the ground lies below it; failing
 * that, from a biome present there, whose noise value sets the fluid top. OnServerStart and
 * OnTerrainDataCreate must run before OnGenerate.
 */
using System;
using System.Text;

namespace TerrainEngine
{
    [System.Serializable]
    public class AdvancedFluidGenerator : IWorldGenerator
    {
        /// <summary>
        /// Name Of Biome
        /// </summary>
        public string BiomeName = "River";

        public bool GenerateOcean = true;
        public string FluidName = "Water";

        public float OceanLevel;

        public float UVScale = 1;

        [System.Serializable]
        public struct CustomBox
        {
            public UnityEngine.Transform TR;
            public VectorI3 Scale;
            public VectorI3 StartPosition;
            public VectorI3 EndPosition;

            public float Height;
            public bool Ocean;

            public VectorI3 Size
            {
                get { return EndPosition - StartPosition; }
            }


            /// <summary>
            /// Half-open in X and Z; Y is not tested.
            /// </summary>
            public bool IsInside(int x, int z)
            {
                if (x >= StartPosition.x && z >= StartPosition.z && x < EndPosition.x && z < EndPosition.z)
                    return true;
                return false;
            }

            /// <summary>
            /// Overlap of the box and the given area projected onto the XZ plane; Y is ignored.
            /// </summary>
            public bool Intersect(VectorI3 Start, VectorI3 End)
            {
                UnityEngine.Rect R = new UnityEngine.Rect(new UnityEngine.Vector2(StartPosition.x, StartPosition.z),
                    new UnityEngine.Vector2(Size.x, Size.z));
                UnityEngine.Rect R2 = new UnityEngine.Rect(new UnityEngine.Vector2(Start.x, Start.z),
                    new UnityEngine.Vector2(End.x - Start.x, End.z - Start.z));
                return R.Overlaps(R2);
            }

            /// <summary>
            /// Divides world coordinates by the voxel scale and truncates toward zero, so (8, -1,
            /// 8) at scale 0.5 becomes (16, -2, 16).
            /// </summary>
            public void Convert(UnityEngine.Vector3 Start, UnityEngine.Vector3 End, float Scale)
            {
                StartPosition.x = (int)(Start.x / Scale);
                StartPosition.y = (int)(Start.y / Scale);
                StartPosition.z = (int)(Start.z / Scale);

                EndPosition.x = (int)(End.x / Scale);
                EndPosition.y = (int)(End.y / Scale);
                EndPosition.z = (int)(End.z / Scale);
            }
        }

        public CustomBox[] Boxes;

        [System.Serializable]
        public struct BiomeFluidHeight
        {
            public string BiomeName;
            [UnityEngine.HideInInspector]
            public int BiomeHashCode;
            public int Height;
            public string VoxelName;
            [UnityEngine.HideInInspector]
            public int FluidType;
        }

        public BiomeFluidHeight[] Biomes;

        private int VoxelId ;


        public int ScriptHashCode;

        /// <summary>
        /// Slot of the fluid data in a TerrainDatas custom list, cached from the latest
        /// OnTerrainDataCreate and used for every block in OnGenerate.
        /// </summary>
        private int InternalIndex;

        #region Functions

        /// <summary>
        /// Replaces any configured Biomes with a single Geyser entry filled with Water. Each box is
        /// converted from its Transform's center and scale. A Transform at (10, 0, 10) with scale
        /// (4, 2, 4) spans world (8, -1, 8) to (12, 1, 12) before division by the scale.
        /// </summary>
        public override void OnServerStart(TerrainWorldServer Server)
        {
            VoxelId = GetVoxelID( FluidName);
            Biomes = new BiomeFluidHeight[1];
            Biomes[0].BiomeName = "Geyser";
            Biomes[0].BiomeHashCode = Biomes[0].BiomeName.GetHashCode();
            Biomes[0].Height = 3;
            Biomes[0].VoxelName = "Water";
            Biomes[0].FluidType = Server.Generator.GetVoxelID(Biomes[0].VoxelName);
            for (int i = 0; i < Boxes.Length; i++)
            {
                UnityEngine.Vector3 C = Boxes[i].TR.position,
                        S = Boxes[i].TR.localScale;
                Boxes[i].Convert(C - S * 0.5f, C + S * 0.5f, Server.Information.Scale);
            }
        }

        /// <summary>
        /// Registers the fluid data under DataName when a TerrainDatas lacks it. Every call
        /// refreshes the cached slot and stamps the data with this generator's UID.
        /// </summary>
        public override void OnTerrainDataCreate(TerrainDatas Data)
        {
            AdvancedFluidData Cust = Data.GetCustomData<AdvancedFluidData>(DataName);
            if (Cust == null)
            {
                Cust = new AdvancedFluidData();
                Data.RegisterCustomData(DataName, Cust);
                InternalIndex = Data.GetCustomDataIndex(DataName);
                ScriptHashCode = DataName.GetHashCode();
            }
            InternalIndex = Data.GetCustomDataIndex(DataName);
            Cust.UID = UID;

        }

        public override bool OnGenerate(ActionThread Thread, IWorldGenerator Parent, TerrainBlockServer BlockServer, TerrainDatas Block, BiomeData Data, int ChunkId, int ChunkX, int ChunkZ)
        {
            int voxelperchunk = Block.Information.VoxelPerChunk;
            int StartX = ChunkX * voxelperchunk,
                StartZ = ChunkZ * voxelperchunk;
            int x, z;

            AdvancedFluidData Cust = Block.Customs.array[InternalIndex] as AdvancedFluidData;

            int i, j;
            int OceanLevelInt = (int)OceanLevel;
            byte VoxelType = (byte)VoxelId;

            VectorI3 Start = new VectorI3(Block.WorldX + ChunkX * voxelperchunk, 0, Block.WorldZ + ChunkZ * voxelperchunk),
                End = new VectorI3(Start.x + voxelperchunk, 0, Start.z + voxelperchunk);

            // The list lives in the BiomeData and is reused between chunks, so it is cleared
            // rather than reallocated.
            FList<CustomBox> LC = Data.GetCustomData("ChunkBoxes") as FList<CustomBox>;
            if (LC == null)
            {
                LC = new FList<CustomBox>(2);
                Data.SetCustomData("ChunkBoxes", LC);
            }
            else
                LC.Clear();

            // Boxes are added from the end of Boxes, and the column search walks this list from
            // its end. So among overlapping boxes, the one with the lowest index in Boxes wins.
            for (i = Boxes.Length - 1; i >= 0; i--)
            {
                if (Boxes[i].Intersect(Start, End))
                {
                    LC.Add(Boxes[i]);
                }
            }
            j = LC.Length - 1;
            float max = 0;
            int Hash = BiomeName.GetHashCode();

            int BLength = Biomes.Length-1;
            for (x = voxelperchunk-1; x >= 0; x--)
            {
                // realx and realz are world columns for the box tests; newx and newz are block
                // columns for SetFluid and the height map.
                int realx = StartX + x + Block.WorldX;
                int newx = StartX + x;
                for (z = voxelperchunk - 1; z >= 0; z--)
                {
                    int realz = StartZ + z + Block.WorldZ;
                    int newz = StartZ + z;
                    max = Block.HeightMap.GetHeight(StartX + x, StartZ + z);
                    // A custom box fills its columns from the ground up to its top, an ocean box
                    // up to OceanLevel; the first box that holds the column wins.
                    for (i = j; i >= 0; i--)
                    {
                        if (LC.array[i].IsInside(realx, realz))
                            break;
                    }
                    // Fluid starts one voxel below the ground, floored at 0, and reaches the box
                    // top or OceanLevel. For example, ground 10 with OceanLevel 20 gives bottom 9
                    // and depth 11. Depths of zero or less are ignored by SetFluid.
                    if (i >= 0)
                        Cust.SetFluid(newx, newz, VoxelType, UnityEngine.Mathf.Max(0, max - 1), (LC.array[i].Ocean ? OceanLevelInt : LC.array[i].EndPosition.y) - (max - 1));
                    else if (GenerateOcean && OceanLevelInt - (max - 1) > 0)
                        Cust.SetFluid(newx, newz, VoxelType, UnityEngine.Mathf.Max(0, max - 1), OceanLevelInt - (max - 1));
                    else
                    {
                        // Loads biome info for this chunk-local column. The first match found from
                        // the end of Biomes sets the fluid, using its noise value as the surface
                        // height.
                        Data.LoadInfo(Data.HeightMap.GetIndexResolution(x, z));

                        for (i = BLength; i >= 0; i--)
                        {
                            if (Data.Contains(Biomes[i].BiomeHashCode))
                            {
                                float l = (float)Data.GetCustomNoiseData(Biomes[i].BiomeHashCode);

                                Cust.SetFluid(newx, newz, (byte)Biomes[i].FluidType, max - 1, l - (max - 1));
                                break;
                            }
                        }
                    }
                }
            }
            return true;
        }
        #endregion
    }
}

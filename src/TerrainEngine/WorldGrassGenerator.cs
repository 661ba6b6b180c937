/*
 * Places grass on generated chunks and stores the result in each block's SimpleTypeDatas, which is
 * registered under DataName when terrain data is created. GrassGenerator walks every column of a
 * chunk and keeps a random fraction of them, set by Density, on the matching ground type. For each
 * kept column it picks a grass kind by weighted Chance, checks that kind's slope limits and
 * records the position and kind. AdvancedGrassGenerator instead hands placement to
 * IWorldGenerator.GenerateObjects with its requirement noises. In both, the chunk's objects
 * collect in the biome's SimpleObjects and are then passed to SetObjects for that chunk.
 */
using System.Collections.Generic;
using System;
using Pathfinding.Poly2Tri;

namespace TerrainEngine
{
    [Serializable]
    public class AdvancedGrassGenerator : GrassGenerator
    {
        public NoiseObjectsContainer ObjectsRequirements;
        public NoisesContainer RequirementNoises;
        public AdvancedGrassGenerator() : base() { }
        public override IWorldGenerator.GeneratorTypes GetGeneratorType()
        {
            return IWorldGenerator.GeneratorTypes.GROUND;
        }
        public override bool IsUsingGroundPoints()
        {
            return true;
        }
        /// <summary>
        /// The requirement container gets its noises before base.Init. It is then initialized with
        /// GetInfo as its name lookup, and again with the world seed.
        /// </summary>
        public override void Init()
        {
            ObjectsRequirements.Container = RequirementNoises;
            base.Init();
            ObjectsRequirements.Init(GetInfo);
            ObjectsRequirements.Init(this, null, Information.IntSeed);
        }
        
        public override bool OnGenerate(ActionThread Thread, IWorldGenerator Parent, TerrainBlockServer BlockServer, TerrainDatas Block, BiomeData Biome, int ChunkId, int ChunkX, int ChunkZ)
        {
            int ChunkWorldX = ChunkX * Information.VoxelPerChunk;
            int ChunkWorldZ = ChunkZ * Information.VoxelPerChunk;

            // The main saved points
            var data = Block.GetCustomData<SimpleTypeDatas>(DataName);

            
            int vCount = Information.VoxelsPerAxis * Information.VoxelsPerAxis;

            // The selecter is created once per BiomeData and cached under "SelecterContainer"; its
            // fields are reassigned on every call and it is cleared after generation.
            IWorldGenerator.SelecterContainer biomeSelecter = Biome.GetCustomData("SelecterContainer") as IWorldGenerator.SelecterContainer;
            if (biomeSelecter == null)
            {
                biomeSelecter = new IWorldGenerator.SelecterContainer();
                Biome.SetCustomData("SelecterContainer", biomeSelecter);
            }
            biomeSelecter.Biome = Biome;
            biomeSelecter.Data = data;
            biomeSelecter.BlockServer = BlockServer;
            biomeSelecter.Block = Block;
            biomeSelecter.Container = ObjectsRequirements;
            IWorldGenerator.GenerateObjects(Thread, biomeSelecter, ChunkId, ChunkWorldX, ChunkWorldZ, Density, Density, IWorldGenerator.AddTypes.SIMPLE);
            biomeSelecter.Clear();
            // SimpleObjects is cleared after being stored, so it starts empty for the next chunk
            // that uses this BiomeData.
            data.SetObjects(Biome.SimpleObjects, ChunkX, ChunkZ);
            Biome.SimpleObjects.ClearFast();
            return true;
        }
        
    }
    [Serializable]
    public class GrassGenerator : IWorldGenerator
    {
        /// <summary>
        /// Density.x out of Density.y columns pass the placement roll; e.g. (1, 4) keeps about one
        /// column in four.
        /// </summary>
        public VectorI2 Density;

        public List<GrassInfo> GrassObjects;

        /// <summary>
        /// Voxel type the ground must have for grass to be placed there; 0 accepts any type.
        /// </summary>
        public int GroundType = 1;
        public GrassGenerator() : base() { }
        
        public override GeneratorTypes GetGeneratorType()
        {
            return GeneratorTypes.TERRAIN;
        }
        
        public override void Init()
        {
            // ObjectId becomes the list index, and OnGenerate stores index + 1 as the placed Id.
            for(int i =0; i < GrassObjects.Count; i++)
            {
                GrassObjects[i].RandomScale.Init();
                GrassObjects[i].ObjectId = i;
            }

            base.Init();
        }

        public override void OnTerrainDataCreate(TerrainDatas Data)
        {
            var res = Data.GetCustomData<SimpleTypeDatas>(DataName);
            if(res == null)
            {
                res = new SimpleTypeDatas();
                Data.RegisterCustomData(DataName, res);
            }
            // UID is set again even when the data already existed.
            res.UID = UID;
        }

        /// <summary>
        /// This code is run on the chunk generation thread
        /// </summary>
        public override bool OnGenerate(ActionThread Thread, IWorldGenerator Parent, TerrainBlockServer BlockServer, TerrainDatas Block, BiomeData Data, int ChunkId, int ChunkX, int ChunkZ)
        {
            int VoxelPerChunk = Block.Information.VoxelPerChunk;
            int ChunkWorldX = ChunkX * VoxelPerChunk;
            int ChunkWorldZ = ChunkZ * VoxelPerChunk;

            var Random = Data.Random;
            // Seeding from the block id, chunk id and chunk origin makes placement repeat for the
            // same chunk.
            Random.Reinitialise(Block.BlockId + ChunkId + ChunkWorldX + ChunkWorldZ);

            // The main saved points
            var res = Block.GetCustomData<SimpleTypeDatas>(DataName);

            Data.SimpleObjects.ClearFast();
            var temp = new BiomeData.SimpleTempObject();
            int i;
            int index = 0;
            GrassInfo info;
            float slope = 0;
            // index starts each row at the column (xx, ChunkWorldZ) and advances with zz as the
            // inner loop, so it follows the x-major order of the block's height map.
            for (int xx = ChunkWorldX; xx < ChunkWorldX+ VoxelPerChunk; xx++)
            {
                index = xx * Block.HeightMap.Size + ChunkWorldZ;
                for (int zz = ChunkWorldZ; zz < ChunkWorldZ + VoxelPerChunk; zz++, index++)
                {
                    // Local ground
                    var GroundLocal = (int)Block.HeightMap.GetHeight(index);

                    // Columns with ground at or below 0, or at or above VoxelsPerAxis, are
                    // skipped.
                    if (GroundLocal <= 0 || GroundLocal >= Block.Information.VoxelsPerAxis)
                        continue;
                    if (Random.Next(Density.y) < Density.x)
                    {

                        if (GroundType == 0 || Block.GetType(xx, GroundLocal, zz) == GroundType)
                        {
                            
                            // Weighted choice: with Chance values 3 and 1, ChanceMax is 4, so a
                            // roll of 0–2 picks the first entry and 3 picks the second. A total of
                            // 0 places nothing.
                            int ChanceMax = 0;
                            for (i = 0; i < GrassObjects.Count; i++)
                            {
                                ChanceMax += GrassObjects[i].Chance;

                            }
                            if (ChanceMax == 0)
                                continue;
                            var chance = Random.Next(ChanceMax);
                            int chanceCount = 0;
                            for (i = 0; i < GrassObjects.Count; i++)
                            {
                                info = GrassObjects[i];
                                if (chance >= chanceCount && chance < chanceCount + info.Chance)
                                {

                                    // Slope limits only apply when the two values differ. A slope
                                    // outside [x, y) leaves the column empty instead of trying
                                    // another kind.
                                    if (info.SlopeLimits.x != info.SlopeLimits.y)
                                    {
                                        slope = BlockServer.GetNormalY(xx, GroundLocal, zz);
                                        if (slope < info.SlopeLimits.x || slope >= info.SlopeLimits.y)
                                            break;
                                    }

                                    // Coordinates are narrowed to ushort and the id to byte, so
                                    // they have to fit those ranges.
                                    temp.x = (ushort)xx;
                                    temp.y = (ushort)GroundLocal;
                                    temp.z = (ushort)zz;
                                    temp.Id = (byte)(i + 1);
                                    {
                                        Data.SimpleObjects.Add(temp);
                                    }
                                    break;
                                }
                                chanceCount += info.Chance;
                            }
                        }
                    }
                }
            }
            res.SetObjects(Data.SimpleObjects, ChunkX, ChunkZ);
            return true;
        }

        /// <summary>
        /// Linear search that returns the first entry with that Name, or null.
        /// </summary>
        public GrassInfo GetInfo(string Name)
        {
            foreach (var info in GrassObjects)
            {
                if (info.Name == Name)
                    return info;
            }
            return null;

        }
        /// <summary>
        /// Writes zeros into this generator's data at the flushed voxel's coordinates.
        /// </summary>
        public override bool OnVoxelStartModification(ITerrainBlock Block, uint TObject, ref VoxelFlush Flush)
        {
            var res = Block.Voxels.GetCustomData<SimpleTypeDatas>(DataName);
            res.SetByteIntFloat(Flush.x, Flush.y, Flush.z, 0, 0, 0);

            return true;
        }
    }

}

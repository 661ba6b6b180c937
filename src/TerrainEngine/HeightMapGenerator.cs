/*
 * Builds the terrain height map for each chunk from a noise graph and picks a voxel type for every
 * column. OnServerStart uses GetMainNoises to build one noise graph and one voxel-type module per
 * worker thread. It can then shift them all along X through InitDesiredBiome so that a named biome
 * lands at DesiredPosition. OnGenerate samples heights over the chunk plus a border, runs the
 * optional post-process and normal generation, and picks voxel types. It then writes averaged
 * heights and types into the block's height map and can scatter types between neighbours. Graphs
 * are indexed by ThreadId, so OnServerStart must run before any OnGenerate.
 */
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
using Pathfinding.Poly2Tri;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// This class is responsible to create the terrain itself, it use LibNoise API in order to create Height Maps
    /// </summary>

    [Serializable]
    public class HeightMapGenerator : IWorldGenerator
    {
        
        /// <summary>
        /// Passed to BiomeData.SetResolution; OnGenerate reads it back as Data.Resolution, the
        /// world-space step between height samples.
        /// </summary>
        public int Resolution = 1;
        /// <summary>
        /// WorldOffset.x and .z translate the noise input, and WorldOffset.y is added to every
        /// sampled height; it is also the Y coordinate used in the desired-biome search.
        /// </summary>
        public VectorI3 WorldOffset = (VectorI3)new Vector3(0, 0, 0);

        /// <summary>
        /// This is the position where the generation should start from, if you want to be sure your biome will
        /// be created in a certain place (for debugging)
        /// </summary>
        public VectorI3 DesiredPosition;
        /// <summary>
        /// Name of the biome which should be generated at DesiredPosition
        /// </summary>
        public string DesiredBiomeName;

        /// <summary>
        /// The heightmap object, it contains the module (noise method to create heightmap)
        /// </summary>
        public HeightNoisesContainer HeightNoises;

        public NoisesContainer Container;

        public NoiseObjectsContainer NoiseTypes;

        /// <summary>
        /// Modules that can be used by other generator
        /// </summary>
        public List<NoisesContainer> ExternalContainers;

        /// <summary>
        /// Global noises used
        /// </summary>
        [XmlIgnore]
        public LibNoise.IModule[] GlobalNoises;
        [XmlIgnore]
        public VoxelTypeOuput[] VoxelModules;
        [XmlIgnore]
        public LibNoise.PostProcessOutput PostProcess;
        /// <summary>
        /// This is the position offset on X at which the biome reside
        /// </summary>
        public float OffsetX = 0;

        /// <summary>
        /// When set, OnGenerate spreads voxel types at random into neighbouring columns after the
        /// height map is written.
        /// </summary>
        public bool RandomizeVoxelType;
        public HeightMapGenerator() : base() { }

        /// <summary>
        /// Regenerates the height modules from the world seed and returns the main height module,
        /// wrapped in three input modifiers, together with the main voxel-type module. Each wrapper
        /// takes the previous module as its source, so the OffsetX translation is outermost. Every
        /// voxel module in the graph also gets GetVoxelID for its palette.
        /// </summary>
        public void GetMainNoises(ref LibNoise.IModule Noises, ref VoxelTypeOuput VoxelType)
        {
            HeightNoises.GenerateModules(Information.IntSeed);
            Noises = HeightNoises.GetMainModule() as LibNoise.IModule;
            VoxelType = HeightNoises.GetMainVoxelModule();
            Noises = new LibNoise.Modifiers.TranslateInput(Noises, WorldOffset.x, 0, WorldOffset.z);
            Noises = new LibNoise.Modifiers.ScaleInput(Noises, Information.Scale, Information.Scale, Information.Scale);
            Noises = new LibNoise.Modifiers.TranslateInput(Noises, OffsetX, 0, 0);
            if (HeightNoises != null && HeightNoises.Modules != null)
            {
                foreach (var pair in HeightNoises.Modules)
                {
                    if (pair.Value is IVoxelModule)
                    {
                        (pair.Value as IVoxelModule).InitPalette(GetVoxelID);
                    }
                }
            }
        }
        public override GeneratorTypes GetGeneratorType()
        {
            return GeneratorTypes.TERRAIN;
        }
        public override void OnServerStart(TerrainWorldServer Server)
        {
            if (HeightNoises != null)
            {
                GeneralLog.Log("[Server] Initing Noises, Threads:" + ThreadManager.Instance.Threads.Length);
                // One entry per worker thread, because OnGenerate picks its graph by
                // Thread.ThreadId; each entry comes from a separate GetMainNoises call.
                GlobalNoises = new LibNoise.IModule[ThreadManager.Instance.Threads.Length];
                VoxelModules = new VoxelTypeOuput[ThreadManager.Instance.Threads.Length];
                for (int i = 0; i < GlobalNoises.Length; i++)
                {
                    LibNoise.IModule t = null;
                    VoxelTypeOuput vt = null;
                    GetMainNoises(ref t, ref vt);
                    GlobalNoises[i] = t;
                    VoxelModules[i] = vt;
                }

                // OnGenerate treats a null PostProcess as no post-processing and then uses a
                // border of 2.
                PostProcess = HeightNoises.GetModule<LibNoise.PostProcessOutput>();
            }
            InitDesiredBiome();
        }



        /// <summary>
        /// Scans along X from DesiredPosition in steps of 500 for up to 1000 samples, using the
        /// first thread's graph, until the biome's name hash appears in the sampled BiomeData. The
        /// first hit only sets secondPass, and the next hit is taken: hits at i = 3 and i = 4 give
        /// OffsetX = 2000. Every thread's graph is then wrapped in an extra X translation by that
        /// amount. OffsetX is stored as well, so GetMainNoises applies the same shift to any graph
        /// it builds later. This relies on GlobalNoises being filled by OnServerStart.
        /// </summary>
        public void InitDesiredBiome()
        {
            if(DesiredBiomeName == null || DesiredBiomeName.Length== 0)
            {
                return;
            }
            GeneralLog.Log("Init Desired Biome at :" + DesiredPosition + " on biome: " + DesiredBiomeName + ",Hashcode:" + DesiredBiomeName.GetHashCode());



            // Divides the position by Information.Scale before sampling, because the graph applies
            // ScaleInput with that factor.
            DesiredPosition = (VectorI3)(DesiredPosition / Information.Scale);
            int hashcode = DesiredBiomeName.GetHashCode();
            float Offset = 500;
            BiomeData Data = new BiomeData();
            bool secondPass = false;
            LibNoise.IModule temp = GlobalNoises[0];
            for (int i = 0; i < 1000; i++)
            {
                Data.Start();
                temp.GetValue(DesiredPosition.x + i*Offset, WorldOffset.y, DesiredPosition.z, Data);
                Data.End();
                if (Data.Contains(hashcode))
                {
                    if (secondPass)
                    {
                        GeneralLog.Log(DesiredBiomeName + " Biome found at : " + i * Offset);
                        OffsetX = i * Offset;
                        for (int j = 0; j < GlobalNoises.Length; j++)
                        {
                            GlobalNoises[j] = new LibNoise.Modifiers.TranslateInput(GlobalNoises[j], i * Offset, 0, 0);

                        }
                        return;
                    }
                    else
                        secondPass = true;
                }
                Data.CleanNoises();
            }
            GeneralLog.LogError("Can not find desired biome. Modify OffsetCout to search more far from DesiredPosition");
        }
        /// <summary>
        /// This code is run on the chunk generation thread
        /// </summary>
        public override bool OnGenerate(ActionThread Thread, IWorldGenerator Parent, TerrainBlockServer BlockServer, TerrainDatas Block, BiomeData Data, int ChunkId, int ChunkX, int ChunkZ)
        {
            // Per-thread graph and voxel module built in OnServerStart.
            LibNoise.IModule Noise = GlobalNoises[Thread.ThreadId];
            VoxelTypeOuput Voxel = VoxelModules[Thread.ThreadId];
            int VoxelPerChunk = Information.VoxelPerChunk;
            Data.SetResolution(VoxelPerChunk, Resolution, PostProcess != null? PostProcess.SafeBorderSize : 2);
            int ChunkWorldX = ChunkX * VoxelPerChunk;
            int ChunkWorldZ = ChunkZ * VoxelPerChunk;

            int CurGlobalX;
            // GroundHeight is filled one entry per voxel column in the apply loop further down.
            int[] GroundHeight = Data.GetGrounds(VoxelPerChunk, VoxelPerChunk);
            Data.GetBiomes();
            int GlobalGroundLevel = Information.LocalGroundLevel;
            float GlobalGround = 0;

            Data.CleanNoises();
            int qx, qz;
            int hindex = 0;
            // Each stats stage pairs RecordTime with an AddStats of the elapsed Thread.Time()
            // under its own label.
            if(ThreadManager.EnableStats)
            {
                Thread.RecordTime();
            }

            // Sampling runs from -Offset up to VoxelPCResolution - Offset, so the grid includes a
            // margin of Offset samples before the chunk. hindex walks the samples in x-major
            // order, with z varying fastest.
            int VoxelMax = Data.VoxelPCResolution - Data.HeightMap.Offset;
            int VoxelMin = Data.HeightMap.Offset;
            for (qx = -VoxelMin; qx < VoxelMax; qx++)
            {
                // Sample world X is block origin plus chunk origin plus qx steps of
                // Data.Resolution, so negative qx reaches into the margin.
                CurGlobalX = (Block.WorldX + qx * Data.Resolution) + ChunkWorldX;
                for (qz = -VoxelMin; qz < VoxelMax; qz++, hindex++)
                {
                    Data.Start();
                    // Height = noise value + WorldOffset.y + LocalGroundLevel. Data.Start and
                    // Data.End bracket each sample, and End receives the sample index.
                    GlobalGround = (float)Noise.GetValue(CurGlobalX, (Block.WorldZ + qz * Data.Resolution) + ChunkWorldZ, Data) + WorldOffset.y + GlobalGroundLevel;
                    Data.HeightMap.Heights[hindex] = GlobalGround;
                    Data.End(hindex);
                }
            }

            if (ThreadManager.EnableStats)
            {
                Thread.AddStats("[Server][HeightMap][Noise]", Thread.Time());
            }
            if(ThreadManager.EnableStats)
            {
                Thread.RecordTime();
            }



            // Post-processing runs on the full sampled grid, margin included, and normals are
            // generated afterwards from the processed heights.
            if(PostProcess != null)
                PostProcess.Process(Data, Data.HeightMap);
            if (ThreadManager.EnableStats)
            {
                Thread.AddStats("[Server][HeightMap][PostProcess]", Thread.Time());
            }
            if(ThreadManager.EnableStats)
            {
                Thread.RecordTime();
            }
            Data.HeightMap.GenerateNormals();
            if (ThreadManager.EnableStats)
            {
                Thread.AddStats("[Server][HeightMap][Normals]", Thread.Time());
            }
            if(ThreadManager.EnableStats)
            {
                Thread.RecordTime();
            }
            hindex = 0;
            for (qx = -VoxelMin; qx < VoxelMax; qx++)
            {
                CurGlobalX = (Block.WorldX + qx * Data.Resolution) + ChunkWorldX;
                for (qz = -VoxelMin; qz < VoxelMax; qz++, hindex++)
                {
                    GlobalGround = Data.HeightMap.Heights[hindex];
                    // Restores the per-sample data recorded in the first loop, then sets the world
                    // position and the altitude that the voxel-type module reads. Altitude is the
                    // truncated height minus the ground level.
                    Data.LoadInfo(hindex);

                    Data.WorldX = CurGlobalX;
                    Data.WorldZ = (Block.WorldZ + qz * Data.Resolution) + ChunkWorldZ;
                    Data.WorldY = GlobalGround;
                    Data.Altitude = (int)GlobalGround - GlobalGroundLevel;

                    Data.HeightMap.Types[hindex] = Voxel.Input.GetVoxelId(Data);
                }
            }
            if (ThreadManager.EnableStats)
            {
                Thread.AddStats("[Server][HeightMap][VoxelType]", Thread.Time());
            }
            if(ThreadManager.EnableStats)
            {
                Thread.RecordTime();
            }

            // Set ground height and voxel type
            hindex = 0;
            // InitHeight runs before any SetHeight call on the block's height map.
            Block.InitHeight();
            for (int x = 0; x < VoxelPerChunk; x++)
            {
                int vx = ChunkWorldX + x;
                for (int z = 0; z < VoxelPerChunk; z++)
                {
                    // GroundHeight drops one extra level when the fractional part is below 0.5,
                    // and never goes below LocalGroundLevel: 12.3 gives 11 and 12.7 gives 12.
                    GlobalGround = Data.HeightMap.GetResolution(x, z); // Returns the average, selected in functions

                    // Setted in order to be more 3d positive
                    if (GlobalGround - (int)GlobalGround < 0.5f)
                        GroundHeight[hindex] = Mathf.Max(GlobalGroundLevel, (int)GlobalGround-1);
                    else
                        GroundHeight[hindex] = Mathf.Max(GlobalGroundLevel, (int)GlobalGround);

                    // The block height map gets the unrounded averaged height, not GroundHeight,
                    // together with the voxel type chosen for this column.
                    Block.HeightMap.SetHeight(vx, ChunkWorldZ + z, GlobalGround, Data.HeightMap.GetTypeResolution(x,z));
              
                    hindex++;
                }
            }

            if (ThreadManager.EnableStats)
            {
                Thread.AddStats("[Server][HeightMap][Apply]", Thread.Time());
            }
            // Other voxel shouldn't need to be randomized since they are always on surface
            if (RandomizeVoxelType)
            {
                if (ThreadManager.EnableStats)
                {
                    Thread.RecordTime();
                }
                // Seeding from the block id, chunk id and chunk origin makes the scattering repeat
                // identically whenever the same chunk is generated.
                Data.Random.Reinitialise(Block.BlockId + ChunkId + ChunkWorldX + ChunkWorldZ);
                int vz;
                int rand = 0;
                // Three passes over interior columns only (1 to VoxelPerChunk - 2), so every
                // neighbour written stays inside the chunk. Each column draws one of nine values
                // for a cell of its 3x3 neighbourhood and copies its own type there. Value 4 is
                // the column itself and changes nothing. Later columns can read types already
                // spread by earlier ones.
                for (int Pass = 0; Pass < 3; Pass++)
                {
                    for (int x = 1; x < VoxelPerChunk - 1; x++)
                    {
                        int vx = ChunkWorldX + x;
                        for (int z = 1; z < VoxelPerChunk - 1; z++)
                        {
                            vz = ChunkWorldZ + z;
                            rand = Data.Random.Next(9);

                            switch (rand)
                            {
                                case 0:
                                    Block.HeightMap.SetVoxelType(vx - 1, vz - 1, Block.HeightMap.GetVoxelType(vx, vz));
                                    break;
                                case 1:
                                    Block.HeightMap.SetVoxelType(vx - 1, vz, Block.HeightMap.GetVoxelType(vx, vz));
                                    break;
                                case 2:
                                    Block.HeightMap.SetVoxelType(vx - 1, vz + 1, Block.HeightMap.GetVoxelType(vx, vz));
                                    break;
                                case 3:
                                    Block.HeightMap.SetVoxelType(vx, vz - 1, Block.HeightMap.GetVoxelType(vx, vz));
                                    break;
                                case 5:
                                    Block.HeightMap.SetVoxelType(vx, vz + 1, Block.HeightMap.GetVoxelType(vx, vz));
                                    break;
                                case 6:
                                    Block.HeightMap.SetVoxelType(vx + 1, vz - 1, Block.HeightMap.GetVoxelType(vx, vz));
                                    break;
                                case 7:
                                    Block.HeightMap.SetVoxelType(vx + 1, vz, Block.HeightMap.GetVoxelType(vx, vz));
                                    break;
                                case 8:
                                    Block.HeightMap.SetVoxelType(vx + 1, vz + 1, Block.HeightMap.GetVoxelType(vx, vz));
                                    break;
                            }
                        }
                    }
                }
                if (ThreadManager.EnableStats)
                {
                    Thread.AddStats("[Server][HeightMap][Randomize]", Thread.Time());
                }
            }
            return true;
        }
        public override bool IsCallingCustomGenerators()
        {
            return true;
        }
    }
}

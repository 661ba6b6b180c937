/*
 * Places details through the shared noise-driven object selection rather than a plain random
 * column scan. Init links the requirement noises into ObjectsRequirements. Each OnGenerate fills a
 * selector cached on the biome and calls IWorldGenerator.GenerateObjects with the SIMPLE add type.
 * The resulting Biome.SimpleObjects list is then written into the block's SimpleTypeDatas and
 * emptied.
 */
using Pathfinding.Serialization.JsonFx;
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace TerrainEngine
{
    [Serializable]
    public class AdvancedDetailsGenerator : DetailsGenerator
    {
        public NoiseObjectsContainer ObjectsRequirements;
        public NoisesContainer RequirementNoises;
        /// <summary>
        /// Passed to GenerateObjects as the second density, next to the inherited Density.
        /// </summary>
        public VectorI2 TopDensity = new VectorI2(20, 100);
        public AdvancedDetailsGenerator() : base()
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
            // Container is assigned first so that both Init calls on ObjectsRequirements below see
            // these noises.
            ObjectsRequirements.Container = RequirementNoises;
            base.Init();
            ObjectsRequirements.Init(GetInfo);
            ObjectsRequirements.Init(this, null, Information.IntSeed);
        }

        public override bool OnGenerate(ActionThread Thread, IWorldGenerator Generator, TerrainBlockServer BlockServer, TerrainDatas Block, BiomeData Biome, int ChunkId, int ChunkX, int ChunkZ)
        {
            int WorldX = ChunkX * Information.VoxelPerChunk;
            int WorldZ = ChunkZ * Information.VoxelPerChunk;
            SimpleTypeDatas Data = Block.GetCustomData<SimpleTypeDatas>(DataName);
            // One selector per biome is reused across chunks; it is created on first use and all
            // its fields are refilled on each call.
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
            IWorldGenerator.GenerateObjects(Thread, SelectObject, ChunkId, WorldX, WorldZ, (Vector2)Density, (Vector2)TopDensity, IWorldGenerator.AddTypes.SIMPLE, null);
            SelectObject.Clear();
            // SetObjects runs even with an empty list, and the shared list is emptied afterwards
            // so the next chunk starts clean.
            Data.SetObjects(Biome.SimpleObjects, ChunkX, ChunkZ);
            Biome.SimpleObjects.ClearFast();
            return true;
        }
    }
}

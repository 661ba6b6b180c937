/*
 * Places small details, such as the meshes described by DetailInfo, on a block's ground surface.
 * Each OnGenerate walks every column of one chunk and keeps a share of them set by Density. For
 * each kept column it checks that the ground voxel is filled, then picks a detail by weighted
 * Chance and slope and collects it with its position in the biome's SimpleObjects list. That list
 * is written into the block's SimpleTypeDatas, which OnTerrainDataCreate registers under DataName.
 * A later voxel edit removes any detail stored at that voxel.
 */
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace TerrainEngine
{
    [Serializable]
    public class DetailsGenerator : IWorldGenerator
    {
        /// <summary>
        /// How much details will be created in each area. 100 = 100% of the details selected will be generate.
        /// Y Smaller = more density;
        /// Next = percentage x
        /// </summary>
        public VectorI2 Density;
        /// <summary>
        /// Details Objects to generate.
        /// </summary>
        public List<DetailInfo> DetailsObjects;

        public DetailsGenerator()
        {

        }

        public override IWorldGenerator.GeneratorTypes GetGeneratorType()
        {
            return IWorldGenerator.GeneratorTypes.TERRAIN;
        }

        public override void Init()
        {
            // ObjectId is the list index; placed entries store it plus one.
            for (int i = 0; i < DetailsObjects.Count; i++)
            {
                DetailsObjects[i].ObjectId = i;
                DetailsObjects[i].RandomScale.Init();
            }
        }

        public override bool OnGenerate(ActionThread Thread,IWorldGenerator Parent, TerrainBlockServer BlockServer, TerrainDatas Block, BiomeData Data, int ChunkId, int ChunkX, int ChunkZ)
        {
            int VoxelPerChunk = Block.Information.VoxelPerChunk;
            int WorldX = ChunkX * VoxelPerChunk;
            int WorldZ = ChunkZ * VoxelPerChunk;
            // The biome's shared random is reseeded from block id, chunk id and world offsets, so
            // a chunk's details repeat when it is regenerated.
            NetFastRandom Rand = Data.Random;

            Rand.Reinitialise(Block.BlockId + ChunkId + WorldX + WorldZ);

            SimpleTypeDatas Result = Block.GetCustomData<SimpleTypeDatas>(DataName);
            int[] Points = Data.GetGrounds(VoxelPerChunk, VoxelPerChunk);

            int x, z, y;
            int XZ = 0;
            byte Type = 0;
            float Volume = 0;
            DetailInfo Obj;
            int TotalChance = 0;
            int MaxChance = 0;
            int iChance = 0;
            int i = 0;
            int Count = DetailsObjects.Count;
            // The total weight is summed once per chunk. If it is 0 the scan is skipped, but an
            // empty list is still written.
            for (i = 0; i < Count; i++)
            {
                TotalChance += DetailsObjects[i].Chance;
            }
            // The shared list is emptied before the scan, not after SetObjects.
            Data.SimpleObjects.ClearFast();
            BiomeData.SimpleTempObject Tmp = new BiomeData.SimpleTempObject();
            float Norm = 0;
            if (TotalChance != 0)
            {
                for (x = WorldX; x < WorldX + VoxelPerChunk; x++)
                {
                    for (z = WorldZ; z < WorldZ + VoxelPerChunk; z++, XZ++)
                    {
                        // Columns with a negative ground height are skipped. Unlike
                        // GameObjectGenerator, y stays as read and is not shifted by the block's
                        // WorldY.
                        if ((y = Points[XZ]) < 0)
                            continue;
                        if (Rand.Next((int)(Density.y / Information.Scale)) < Density.x)
                        {
                            // Only a filled voxel (non-zero type, volume at least 0.5) gets a
                            // detail.
                            Block.GetTypeAndVolume(x, y, z, ref Type, ref Volume);
                            //Only create SimpleObjects  on File
                            if ((Type != 0 && Volume >= .5f))
                            {
                                // Weighted pick: with chances 5, 0 and 5, draws 0 to 4 choose the
                                // first detail and 5 to 9 the third, because a zero weight has an
                                // empty range.
                                MaxChance = Rand.Next(TotalChance);
                                iChance = 0;
                                for (i = 0; i < Count; i++)
                                {
                                    Obj = DetailsObjects[i];
                                    if (MaxChance >= iChance && MaxChance < iChance + Obj.Chance)
                                    {
                                        // Failing the slope range leaves this column without a
                                        // detail; no other detail is tried.
                                        if (Obj.SlopeLimits.x != Obj.SlopeLimits.y)
                                        {
                                            Norm = BlockServer.GetNormalY(x, y, z);
                                            if (Norm < Obj.SlopeLimits.x || Norm >= Obj.SlopeLimits.y)
                                            {
                                                break;
                                            }
                                        }
                                        Tmp.x = (ushort)x;
                                        Tmp.y = (ushort)y;
                                        Tmp.z = (ushort)z;
                                        // Details keep only position and id, whereas game objects
                                        // also carry scale and angle.
                                        Tmp.Id = (byte)(i + 1);
                                        Data.SimpleObjects.Add(Tmp);
                                        break;
                                    }
                                    iChance += Obj.Chance;
                                }
                            }
                        }
                    }
                }
            }
            Result.SetObjects(Data.SimpleObjects, ChunkX, ChunkZ);
            return true;
        }

        public override void OnTerrainDataCreate(TerrainDatas Data)
        {
            SimpleTypeDatas Type = Data.GetCustomData<SimpleTypeDatas>(DataName);
            if (Type == null)
            {
                Type = new SimpleTypeDatas();
                Data.RegisterCustomData(DataName, Type);
            }
            Type.UID = UID;
        }

        public override bool OnVoxelStartModification(ITerrainBlock Block, uint TObject, ref VoxelFlush Flush)
        {
            SimpleTypeDatas Data = Block.Voxels.GetCustomData<SimpleTypeDatas>(DataName);
            // Any modification of a voxel clears its detail, whatever the new volume or type.
            if (Data.GetByte(Flush.x, Flush.y, Flush.z) != 0)
            {
                Data.SetByte(Flush.x, Flush.y, Flush.z, 0);
            }
            return true;
        }

        public DetailInfo GetInfo(string Name)
        {
            // Unlike GameObjectGenerator.GetInfo there is no empty-name guard; the first match is
            // returned, or null if none.
            foreach (DetailInfo Obj in DetailsObjects)
            {
                if (Obj.Name == Name)
                {
                    return Obj;
                }
            }
            return null;
        }
    }
}

/*
 * Builds the per-type marching palette. It resets every entry, caches instance ids for each
 * entry's base and LOD materials, and hooks up each entry's color generator. It also groups
 * splat-mapped entries that share a material under one main entry. Lookups index VoxelBlocks
 * directly by the voxel type byte. GetLocalMaterial maps a rendered material back to an entry's
 * local replacement.
 */
using UnityEngine;
using System;
using TerrainEngine;

public class MarchingPalette : IVoxelPalette
{
    public MarchingInformation[] VoxelBlocks;

    public override void Init()
    {
        // Every entry is cleared in a separate first pass because InitSplatMap on an earlier entry
        // writes MainVoxelId into later entries. Clearing inside the second loop would wipe those
        // links again.
        int i = 0;
        for (i = 0; i < VoxelBlocks.Length; i++)
        {
            VoxelBlocks[i].Clear();
            if(VoxelBlocks[i].ColorGenerator != null)
                VoxelBlocks[i].ColorGenerator.Init(this);
        }

        for (i = 0; i < VoxelBlocks.Length; i++)
        {
            MarchingInformation MI = VoxelBlocks[i];

            // An entry without a material is recorded with InstanceId -1.
            MI.MaterialInfo = new MaterialIdInformation() { Mat = VoxelBlocks[i].Material, InstanceId = VoxelBlocks[i].Material != null ? VoxelBlocks[i].Material.GetInstanceID() : -1 };
            if (VoxelBlocks[i].MaterialsLOD != null)
            {
                VoxelBlocks[i].MaterialsLODInfo = new MaterialIdInformation[VoxelBlocks[i].MaterialsLOD.Length];
                for (int y = 0; y < VoxelBlocks[i].MaterialsLOD.Length; y++)
                    VoxelBlocks[i].MaterialsLODInfo[y] = new MaterialIdInformation() { InstanceId = VoxelBlocks[i].MaterialsLOD[y].GetInstanceID(), Mat = VoxelBlocks[i].MaterialsLOD[y] };
            }

            if(VoxelBlocks[i].ColorGenerator != null)
                VoxelBlocks[i].ColorFunction = VoxelBlocks[i].ColorGenerator.GenerateColor;

            // Only entries after i are scanned, so each group's main entry is the lowest index
            // that uses that material.
            InitSplatMap(VoxelBlocks[i], i, i + 1);
        }
    }

    public void InitSplatMap(MarchingInformation Info,int VoxelId, int Id)
    {
        // Entries that don't use splat, or that an earlier main entry has already claimed, are
        // skipped.
        if (!Info.UseSplat || Info.MainVoxelId != 0)
            return;

        Info.SplatColor = Info.GetSplatColor();
        Info.SplatVoxels.Add(VoxelId);

        int Count = 0;
        for (;Id < VoxelBlocks.Length;Id++)
        {
            if (VoxelBlocks[Id].UseSplat)
            {
                if(VoxelBlocks[Id].Material == Info.Material && VoxelBlocks[Id].MainVoxelId == 0)
                {
                    Debug.Log("Voxel:" + Info.Name + ",Use SplatMap with same material of voxel :" + VoxelBlocks[Id].Name+",SplatColor:"+ VoxelBlocks[Id].GetSplatColor());
                    // Without MegaSplat a group holds the main entry plus at most three followers.
                    // For example, with five matching entries 1 to 5, entries 2, 3 and 4 follow,
                    // and entry 5 logs an error and stops the scan. MegaSplat followers still pass
                    // once the count has reached three.
                    if (!VoxelBlocks[Id].UseMegaSplat && Count == 3)
                    {
                        Debug.LogError("Max SplatMap support reached : " + VoxelBlocks[Id].Name);
                        break;
                    }

                    VoxelBlocks[Id].SplatColor = VoxelBlocks[Id].GetSplatColor();
                    Info.SplatVoxels.Add(Id);

                    // Each follower records its main entry, and GetInterpolations later
                    // substitutes this id for the follower's voxel type.
                    VoxelBlocks[Id].MainVoxelId = (byte)VoxelId;
                    Count++;
                }
            }
        }
    }

    public override T GetVoxelData<T>(byte Type)
    {
        // The voxel type byte is the index, and the as-cast yields null if the entry isn't a T.
        return VoxelBlocks[Type] as T;
    }
    public override int GetDataCount()
    {
        return VoxelBlocks.Length;
    }
    public override UnityEngine.Material GetLocalMaterial(UnityEngine.Material Mat)
    {      
        // The scan runs from the last entry down, so a later entry wins when several share a
        // material. A base-material match needs a non-null LocalMaterial, otherwise the entry's
        // LOD materials are tried. A match there returns LocalMaterial as is, and with no match at
        // all the input material comes back unchanged.
        for (int i = VoxelBlocks.Length - 1; i >= 0; i--)
        {
            if (VoxelBlocks[i].Material == Mat && VoxelBlocks[i].LocalMaterial != null)
                return VoxelBlocks[i].LocalMaterial;
            else if (VoxelBlocks[i].MaterialsLODInfo != null)
            {
                for (int j = VoxelBlocks[i].MaterialsLODInfo.Length - 1; j >= 0; j--)
                {
                    if (VoxelBlocks[i].MaterialsLODInfo[j].Mat == Mat)
                        return VoxelBlocks[i].LocalMaterial;
                }
            }
        }
        return Mat;
    }
}

/*
 * A palette backed by an inspector-set BlockInformation array, indexed directly by the byte type,
 * with per-type UV rects filled by VoxelManager.InitTextures.
 */
using TerrainEngine;
using UnityEngine;

public class VoxelPalette : IVoxelPalette
{
    public BlockInformation[] VoxelBlocks;

    [HideInInspector]
    public BlockUVCoordinates[] BlockUvCoordinates;

    public override T GetVoxelData<T>(byte Type)
    {
        // The 'as T' cast gives null when the entry is not a T.
        return VoxelBlocks[Type] as T;
    }

    public override int GetDataCount()
    {
        return VoxelBlocks.Length;
    }

    public override Vector2 GetUv(int Type, int Face, int Vertex)
    {
        return BlockUvCoordinates[Type].BlockFaces[Face, Vertex];
    }
}

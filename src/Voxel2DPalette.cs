/*
 * Palette backed by one array: a type byte indexes VoxelBlocks, whose length is the type count.
 */
using System;
using TerrainEngine;
using UnityEngine;

public class Voxel2DPalette : IVoxelPalette
{
	public Voxel2DInformation[]						VoxelBlocks;

	public override T GetVoxelData<T>(byte Type)
	{
		return VoxelBlocks[Type] as T;
	}

	public override int GetDataCount()
	{
		return VoxelBlocks.Length;
	}
}

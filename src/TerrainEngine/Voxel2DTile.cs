/*
 * One tile rule of a decoder. It lists directions that must be empty, full, full with an affinity
 * type or full with the same type. GenerateFlags folds these into bitmasks and a constraint count
 * that Voxel2DTileDecoder.GetTile matches against, alongside the tile positions to draw.
 */
using UnityEngine;
using System;
namespace TerrainEngine
{
	[System.Serializable]
	public class Voxel2DTile
	{
		public Voxel2DTile()
		{}
		
		public string Name = "New Tile";
		public Voxel2DHelper.Directions[] EmptyAround = new Voxel2DHelper.Directions[0];
		public Voxel2DHelper.Directions[] FullAround = new Voxel2DHelper.Directions[0];
		public Voxel2DHelper.Directions[] AffinityFullAround = new Voxel2DHelper.Directions[0];
		public Voxel2DHelper.Directions[] EqualFullAround = new Voxel2DHelper.Directions[0];
		public Vector2[] Tiles = new Vector2[0];
		
		public Vector2 TileOffset = new Vector2(0,0);
		public int EmptyFlag;
		public int FullFlag;
		public int AffinityFullFlag;
		public int EqualFullFlag;
		public int ConstrainCount;
		
		public Vector2 GetTile(int RandomId)
		{
			// Picks a tile variant by RandomId modulo the count; a negative id falls back to the
			// first, and an empty list gives (-1,-1).
			if(Tiles.Length > 0)
			{
				if(RandomId >= 0 )
					return Tiles[RandomId%Tiles.Length];
				return Tiles[0];
			}
			return new Vector2(-1,-1);
		}		
		
		/// <summary>
		/// Flags are summed, not ORed, so a direction listed twice adds its bit twice and carries
		/// into the next bit.
		/// </summary>
		public void GenerateFlags()
		{
			EmptyFlag = 0;
			FullFlag = 0;
			AffinityFullFlag = 0;
			EqualFullFlag = 0;
			ConstrainCount = 0;
			ConstrainCount += EmptyAround.Length;
			for(int i = 0;i < EmptyAround.Length;i ++)
			{
				EmptyFlag += Voxel2DHelper.DirectionFlag(EmptyAround[i]);
			}
			ConstrainCount += FullAround.Length;
			for(int i = 0;i < FullAround.Length;i ++)
			{
				FullFlag += Voxel2DHelper.DirectionFlag(FullAround[i]);
			}	
			ConstrainCount += AffinityFullAround.Length;
			for(int i = 0;i < AffinityFullAround.Length;i ++)
			{
				AffinityFullFlag += Voxel2DHelper.DirectionFlag(AffinityFullAround[i]);
			}
			ConstrainCount += EqualFullAround.Length;
			for(int i = 0;i < EqualFullAround.Length;i ++)
			{
				EqualFullFlag += Voxel2DHelper.DirectionFlag(EqualFullAround[i]);
			}			
		}
	}
}

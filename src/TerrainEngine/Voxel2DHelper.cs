/*
 * Shared helpers for the 2D voxel grid: eight directions with matching neighbour offsets and bit
 * flags for tile matching, corner sets for a block's four sides, a bounds test, and passes that
 * fill the Light byte of a temporary cell grid.
 */
using UnityEngine;
using System;
namespace TerrainEngine
{
	public static class Voxel2DHelper
	{
		public enum Directions : int
		{
			Left 		= 0,
			TopLeft		= 1,
			Top			= 2,
			TopRight	= 3,
			Right		= 4,
			BottomRight	= 5,
			Bottom		= 6,
			BottomLeft	= 7,
		}
		
		/// <summary>
		/// Bit 0 is never used: Left maps to 1&lt;&lt;1 = 2 and BottomLeft to 1&lt;&lt;8 = 256.
		/// </summary>
		public static int DirectionFlag(Directions Dir)
		{
			return 1 << ((int)Dir+1);
		}
		
		/// <summary>
		/// Offsets are in the same order as Directions, so CheckDirections[(int)Dir] is the
		/// neighbour in that direction.
		/// </summary>
		public static VectorI2[] CheckDirections = new VectorI2[]{ new VectorI2(-1,0), new VectorI2(-1,1), new VectorI2(0,1), new VectorI2(1,1), new VectorI2(1,0), new VectorI2(1,-1), new VectorI2(0,-1), new VectorI2(-1,-1)};
		
		public static Vector3[] LeftBorder = new Vector3[]{new Vector3(0,1,1),new Vector3(0,0,1),new Vector3(0,1,0),new Vector3(0,0,0)};
		public static Vector3[] TopBorder = new Vector3[]{new Vector3(0,1,0),new Vector3(1,1,0),new Vector3(0,1,1),new Vector3(1,1,1)};
		public static Vector3[] RightBorder = new Vector3[]{new Vector3(1,1,0),new Vector3(1,0,0),new Vector3(1,1,1),new Vector3(1,0,1)};
		public static Vector3[] BottomBorder = new Vector3[]{new Vector3(0,0,1),new Vector3(1,0,1),new Vector3(0,0,0),new Vector3(1,0,0)};
		
		public static Vector3[][] BlockBorders = new Vector3[][]{LeftBorder,TopBorder,RightBorder,BottomBorder};
		
		public static bool IsValid(int x,int y,int SizeX,int SizeY)
		{
			if(x < 0 || y < 0 || x >= SizeX || y >= SizeY)
				return false;
			return true;
		}
		
		public static void GenerateLight(ref Voxel2DTempInformation[,] Data)
		{
			int SizeX = Data.GetLength(0);
			int SizeY = Data.GetLength(1);
			int x,y;
			// Pass 0 gives every empty cell and each of its non-empty neighbours full light; pass
			// 1 gives the other non-empty cells their brightest non-empty neighbour minus 60,
			// floored at 0. Both passes sweep rows top to bottom and skip the outer ring, so
			// neighbour reads stay in bounds. Values written earlier in pass 1 feed later cells,
			// so light can fall 255, 195, 135, 75, 15, 0 over successive cells.
			for(int j = 0;j < 2;j++)
			for(y = SizeY -2;y >= 1;y--)
			{
				for(x = 1;x < SizeX-1;x++)
				{
					//Draw Air
					if(j == 0 && Data[x,y].Type == (byte)VoxelTypes.EMPTY)
					{
						Data[x,y].Light = 255;
						foreach(Vector2 Dir in Voxel2DHelper.CheckDirections)
						{
							if(Data[(int)(x+Dir.x),(int)(y+Dir.y)].Type != 0)
								Data[(int)(x+Dir.x),(int)(y+Dir.y)].Light = 255;
						}
						continue;
					}
					if(j != 0 && Data[x,y].Type != (byte)VoxelTypes.EMPTY && Data[x,y].Light != 255)
					{
						byte Max = 0;
						foreach(Vector2 Dir in Voxel2DHelper.CheckDirections)
						{
							if(Data[(int)(x+Dir.x),(int)(y+Dir.y)].Type != 0 && Max < Data[(int)(x+Dir.x),(int)(y+Dir.y)].Light)
								Max = Data[(int)(x+Dir.x),(int)(y+Dir.y)].Light;
						}
						if(Max >= 60)
							Data[x,y].Light = (byte)(Max-60);
						else
							Data[x,y].Light = 0;	
					}
				}
			}
		}
		
		public static void GenerateWhiteLight(ref Voxel2DTempInformation[,] Data)
		{
			int SizeX = Data.GetLength(0);
			int SizeY = Data.GetLength(1);
			int x,y;
			for(y = SizeY-1;y >= 0;y--)
			{
				for(x = 0;x < SizeX;x++)
				{
					Data[x,y].Light = 255;
				}
			}
		}
	}
	
	public struct Voxel2DTempInformation
	{
		public Voxel2DTempInformation(byte Type, Voxel2DInformation Info)
		{
			this.Type = Type;
			this.Light = 0;
			this.Info = Info;
		}
		
		public byte Type;
		public byte Light;
		public Voxel2DInformation Info;
	}
}

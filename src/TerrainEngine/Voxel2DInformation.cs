/*
 * Per-type settings of a 2D voxel, mostly set in the inspector, plus values Generate derives from
 * the tile texture: tile counts, a half-texel inset, the UV sizes of a tile and a separator, and
 * the tile material.
 */
using UnityEngine;
using System;
namespace TerrainEngine
{
	[System.Serializable]
	public class Voxel2DInformation: VoxelInformation
	{
		public Voxel2DInformation()
		{
		}
		
		public Texture2D Tiles;
		public Vector2	TileSize = new Vector2(16,16);
		public int		TileSeparator = 2;
		public string 	TypeAffinity = string.Empty;
		public string	BackGroundTile = string.Empty;
		public Vector2 	BlockSize = new Vector2(1,1);
		public Voxel2DTileDecoder Decoder;
		
		[System.Xml.Serialization.XmlIgnore]
		public Material FluidMaterial;
		public Material TileMaterial;
		
		[HideInInspector]
		public byte		TypeAffinityId;
		[HideInInspector]
		public byte		BackgroundTileId;
		
		[HideInInspector]
		public Vector2	Epsilon;
		[HideInInspector]
		public int		TileCountX;
		[HideInInspector]
		public int		TileCountY;
		[HideInInspector]
		public Rect[,]	Uvs;
		[HideInInspector]
		public Vector2	UvSize;
		[HideInInspector]
		public Vector2	UvSeparatorSize;
		public void Generate(Shader TileShader)
		{
			if(Tiles == null)
				return;
			TileCountX = 0;
			TileCountY = 0;
			int Width = Tiles.width;
			int Height = Tiles.height;
			float TileWidth = Tiles.width;
			float TileHeight = Tiles.height;
			Epsilon = new Vector2((0.5f)/TileWidth,(0.5f)/TileHeight);
			// With a zero separator, UvSeparatorSize keeps whatever value it already had.
			if(TileSeparator != 0)
				UvSeparatorSize = new Vector2((TileSeparator)/TileWidth,(TileSeparator)/TileHeight);
			// Counts tiles by stepping tile plus separator until the width is used up, so a
			// partial tile still counts: 64 pixels with 16-pixel tiles and 2-pixel separators go
			// 64, 46, 28, 10, -8, giving 4.
			while(Width > 0)
			{
				TileCountX ++;
				Width -= (int)TileSize.x+TileSeparator;	
			}
			while(Height > 0)
			{
				TileCountY ++;
				Height -= (int)TileSize.y+TileSeparator;	
			}
			UvSize = new Vector2(TileSize.x/TileWidth,TileSize.y/TileHeight);

			if(TileShader == null && TileMaterial == null)
				return;
			if(TileMaterial == null)
				TileMaterial = new Material(TileShader);
			TileMaterial.mainTexture = Tiles;
		}
		
		public bool IsAffinity(Voxel2DInformation Info)
		{
			if(Info == null)
				return false;
			// True only when one side names an affinity and that affinity is the other's Type,
			// checked in both directions.
			if(TypeAffinityId != (byte)VoxelTypes.EMPTY || Info.TypeAffinityId != (byte)VoxelTypes.EMPTY)
			{
				if(TypeAffinityId == Info.Type || Info.TypeAffinityId == Type)
					return true;
			}
			return false;
		}
	}
}

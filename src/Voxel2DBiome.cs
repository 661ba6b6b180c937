/*
 * Generates the voxels of a 2D terrain block, writing only when called for chunk 0. A noise
 * heightmap fills layer 0 with dirt below the surface and air above, then optional passes run in a
 * fixed order, each reading what earlier ones wrote: background, copper, stone, ore, caves, grass,
 * trees, plants, lianas and spiders. The static fields set by OnInitManager and OnInitSeed feed
 * the static passes, so both must run before Generate. The grass, plant, liana and spider passes
 * append ComplexVoxelPoints to Modified instead of writing when it is non-null; Generate always
 * passes null.
 */
using System;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

public class Voxel2DBiome : IBlockProcessor
{
	/// <summary>
	/// Ground level in voxels: world ground level divided by scale, so 64 at scale 0.5 gives 128.
	/// </summary>
	public static int GroundLevel;
	public static int Seed;
	/// <summary>
	/// Used by the static passes for palette lookups; null until OnInitManager runs.
	/// </summary>
	public static Voxel2DManager StaticManager = null;

	/// <summary>
	/// Switches for the passes run by Generate.
	/// </summary>
	public bool CanGenerateBackGround = true;
	public bool CanGenerateCopper = true;
	public bool CanGenerateOre = true;
	public bool CanGenerateStone = true;
	public bool CanGenerateCaves = true;

	public bool CanGenerateSpiders = true;
	public bool CanGenerateLianas = true;
	public bool CanGenerateGrass = true;
	public bool CanGenerateFlore = true;
	public bool CanGenerateMineral = true;
	public bool CanGenerateTree = true;

	public Voxel2DBiome()
		: base()
	{
	}

	public override void OnInitManager(TerrainManager Manager)
	{
		base.OnInitManager(Manager);
		StaticManager = Manager as Voxel2DManager;

		GroundLevel = (int)(TerrainManager.Instance.Informations.WorldGroundLevel / TerrainManager.Instance.Informations.Scale);
	}

	public override void OnInitSeed(int Seed)
	{
		Voxel2DBiome.Seed = Seed;
	}

	/// <summary>
	/// Returns true in every case; other chunk ids exit at once so the block is filled a single
	/// time.
	/// </summary>
	public override bool Generate(ActionThread Thread, TerrainEngine.IWorldGenerator Parent, TerrainEngine.TerrainBlockServer BlockServer, TerrainEngine.TerrainDatas Block, BiomeData Data, int ChunkId, int ChunkX, int ChunkZ)
	{
		// one Chunk Max

		if (ChunkId != 0)
			return true;

		// Seeded only by the world seed, so every block starts from the same random sequence; the
		// passes share it, so one pass's draws shift with how many an earlier pass made.
		FastRandom FRandom	= new FastRandom(Seed);
		int WorldX			= 0;
		int WorldY			= 0;
		byte FillType		= BlockManager.None;
		float FillVolume	= 0;
		float Height = 0;

		// The height map is initialised before SetHeight stores each column's surface.
		Block.InitHeight();

		for (int x = 0; x < Block.Information.VoxelsPerAxis; x++)
		{
			WorldX = Block.WorldX + x;

			// Surface height depends only on world X, since depth 0 is passed.
			Height = GetBlockNoise(WorldX, 0) + GroundLevel;
			Block.HeightMap.SetHeight(x, 0, Height);

			for (int y = Block.Information.VoxelsPerAxis - 1; y >= 0; y--)
			{
				WorldY = Block.WorldY + y;

				FillType = BlockManager.None;
				FillVolume = 0f;

				// Cells at or below the surface become full-volume dirt and all others empty air,
				// so every layer-0 cell is written.
				if(WorldY <= Height)
				{
					FillType = BlockManager.Dirt;
					FillVolume = 1f;
				}

				Block.SetTypeAndVolume(x, y, 0, FillType, FillVolume);
			}
		}
		

		// Background runs first, copying from the plain dirt before minerals and caves change
		// layer 0, so carved caves keep a back wall.
		if (CanGenerateBackGround)
		{
			GenerateBackground(Block, null);
		}

		if (CanGenerateCopper)
		{
			// A copper vein seeds where the shared noise sum lies between 0.015 and 0.1 and
			// randomIntAbs(200) exceeds 198; ore uses 300 and 298.
			GenerateMineral(Block, null, FRandom, TerrainManager.Instance.Palette.GetVoxelId("Copper"), new Vector2(0.015f, 0.1f), new VectorI2(200, 198));
		}

		if (CanGenerateStone)
		{
			GenerateMineral(Block, null, FRandom, TerrainManager.Instance.Palette.GetVoxelId("Stone"), new Vector2(-0.1f, 0.015f), new VectorI2(200, 198));
		}

		if (CanGenerateMineral)
		{
			GenerateMineral(Block, null, FRandom, TerrainManager.Instance.Palette.GetVoxelId("Ore"), new Vector2(-0.2f, -0.1f), new VectorI2(300, 298));
		}

		// Caves run after minerals so they cut through veins, and before grass so cave walls next
		// to air also turn to grass.
		if (CanGenerateCaves)
		{
			GenerateCaves(Block, null, FRandom);
		}

		if (CanGenerateGrass)
		{
			GenerateGrass(Block, null, null);
		}

		if (CanGenerateTree)
		{
			GenerateTree(Block, null, FRandom);
		}

		if (CanGenerateFlore)
		{
			GenerateFlore(Block, null, FRandom, null);
		}

		if (CanGenerateLianas)
		{
			GenerateLianes(Block, null, FRandom, null);
		}

		if (CanGenerateSpiders)
		{
			GenerateSpider(Block, null, FRandom, null);
		}

		return true;
	}

	/// <summary>
	/// Turns type-2 cells that touch air into grass, checking only neighbours inside the block;
	/// cells in column 0 or row 0 are never changed.
	/// </summary>
	public static void GenerateGrass(TerrainDatas Block, List<ComplexVoxelPoint> Modified, TerrainBlock TBlock)
	{
		for (int px = 0; px < Block.Information.VoxelsPerAxis; px++)
		{
			for (int py = Block.Information.VoxelsPerAxis - 1; py >= 0; py--)
			{
				// Remove Dirt nearby Air
				if (Block.GetType(px, py, 0) == 2 && (px != 0 && py != 0))
				{
					bool Change = false;
					Vector2 Dire = Vector2.zero;
					foreach (VectorI2 iDire in Voxel2DHelper.CheckDirections)
					{
						Dire = iDire;

						if (!Block.IsValid(px + (int)Dire.x, py + (int)Dire.y, 0))
							continue;

						byte TypeC = Block.GetType(px + (int)Dire.x, py + (int)Dire.y, 0);
						if (TypeC == BlockManager.None)
						{
							Change = true;
							break;
						}
					}

					if (Change)
					{
						if(Modified == null)
							Block.SetType(px, py, 0, BlockManager.Grass);
						else
							Modified.Add(new ComplexVoxelPoint(TBlock.BlockId, px, py, 0, BlockManager.Grass));
					}
				}
			}
		}
	}

	/// <summary>
	/// In each column the topmost grass cell with air above gets a plant from Types in layer 1 once
	/// the random check passes, then the column is left; a failed check lets the scan continue
	/// downward. Starting one row below the top keeps py + 1 in range.
	/// </summary>
	public static void GenerateFlore(TerrainDatas Block, List<ComplexVoxelPoint> Modified, FastRandom FRandom, TerrainBlock TBlock)
	{
		byte[] Types = new byte[3];
		Types[0] = BlockManager.Flore;
		Types[1] = StaticManager.Palette.GetVoxelId("BigPlant01");
		Types[2] = StaticManager.Palette.GetVoxelId("BigPlant02");

		for (int px = 0; px < Block.Information.VoxelsPerAxis; px++)
		{
			for (int py = Block.Information.VoxelsPerAxis - 2; py >= 0; py--)
			{
				if (Block.GetType(px, py, 0) != BlockManager.Grass)
					continue;

				if (Block.GetType(px, py + 1, 0) == BlockManager.None)
				{
					if (FRandom.randomInt(100) > -25)
					{
						if(Modified == null)
							Block.SetType(px, py + 1, 1, Types[FRandom.randomIntAbs(3)] );
						else
							Modified.Add(new ComplexVoxelPoint(TBlock.BlockId, px, py + 1, 1, Types[FRandom.randomIntAbs(3)]));
						break;
					}

					
				}
			}
		}
	}
	/// <summary>
	/// Where dirt or grass has air below, hangs lianas under columns at offsets -2..1, stopping at
	/// the first offset that is not ground over air; each strand is randomIntAbs(10) + 2 cells long
	/// and ends early at a non-empty cell.
	/// </summary>
	public static void GenerateLianes(TerrainDatas Block, List<ComplexVoxelPoint> Modified, FastRandom FRandom, TerrainBlock TBlock)
	{
		byte type = StaticManager.Palette.GetVoxelId("Lianes");

		for (int px = 0; px < Block.Information.VoxelsPerAxis; px++)
		{
			for (int py = Block.Information.VoxelsPerAxis - 2; py >= 0; py--)
			{
				if (Block.GetType(px, py, 0) != BlockManager.Dirt && Block.GetType(px, py, 0) != BlockManager.Grass)
					continue;

				if (Block.GetTypeU(px, py - 1, 0) != BlockManager.None)
					continue;

				if (FRandom.randomInt(100) < -50)
					continue; 

				for (int x = -2; x < 2; x++)
				{
					if (Block.GetTypeU(px + x, py, 0) != BlockManager.Dirt && Block.GetTypeU(px + x, py, 0) != BlockManager.Grass)
						break;
					if (Block.GetTypeU(px + x, py - 1, 0) != BlockManager.None)
						break;

					int h = FRandom.randomIntAbs(10) + 2;
					for (int y = 0; y < h; y++)
					{
						if (Block.GetTypeU(px + x, py - 1 - y, 0) != BlockManager.None)
							break;

						if (Modified == null)
							Block.SetTypeU(px + x, py - 1 - y, 0, type);
						else
							Modified.Add(new ComplexVoxelPoint(TBlock.BlockId, px + x, py - 1 - y, 0, type));
					}
				}
			}
		}
	}

	/// <summary>
	/// Same pattern as GenerateLianes, with Spider voxels and a threshold of -75 instead of -50.
	/// </summary>
	public static void GenerateSpider(TerrainDatas Block, List<ComplexVoxelPoint> Modified, FastRandom FRandom, TerrainBlock TBlock)
	{
		byte type = StaticManager.Palette.GetVoxelId("Spider");

		for (int px = 0; px < Block.Information.VoxelsPerAxis; px++)
		{
			for (int py = Block.Information.VoxelsPerAxis - 2; py >= 0; py--)
			{
				if (Block.GetType(px, py, 0) != BlockManager.Dirt && Block.GetType(px, py, 0) != BlockManager.Grass)
					continue;

				if (Block.GetTypeU(px, py - 1, 0) != BlockManager.None)
					continue;

				if (FRandom.randomInt(100) < -75) 
					continue;

				for (int x = -2; x < 2; x++)
				{
					if (Block.GetTypeU(px + x, py, 0) != BlockManager.Dirt && Block.GetTypeU(px + x, py, 0) != BlockManager.Grass)
						break;
					if (Block.GetTypeU(px + x, py - 1, 0) != BlockManager.None)
						break;

					int h = FRandom.randomIntAbs(10) + 2;
					for (int y = 0; y < h; y++)
					{
						if (Block.GetTypeU(px + x, py - 1 - y, 0) != BlockManager.None)
							break;

						if (Modified == null)
							Block.SetTypeU(px + x, py - 1 - y, 0, type);
						else
							Modified.Add(new ComplexVoxelPoint(TBlock.BlockId, px + x, py - 1 - y, 0, type));
					}
				}
			}
		}
	}

	/// <summary>
	/// Grows trees in layer 2 on grass with air above, keeping px two cells from each side so the
	/// offset-2 checks stay inside the block; every tree voxel is written directly with SetType.
	/// </summary>
	public static void GenerateTree(TerrainDatas Block, List<ComplexVoxelPoint> Modified, FastRandom FRandom)
	{
		byte TreeType		= StaticManager.Palette.GetVoxelId("Tree");
		byte TreeBranche	= StaticManager.Palette.GetVoxelId("TreeBranche");
		byte TreeTop		= StaticManager.Palette.GetVoxelId("TreeTop");
		int depth			= 2;
		int WorldX			= 0;

		for (int py = Block.Information.VoxelsPerAxis - 6; py >= 0; py--)
		{
			for (int px = 2; px < Block.Information.VoxelsPerAxis - 2; px++)
			{
				if (Block.GetType(px, py, 0) != BlockManager.Grass)
					continue;

				if (Block.GetType(px, py+1, 0) != BlockManager.None)
					continue;

				if (FRandom.randomIntAbs(100) < 40) // 40 %
					continue;

				// Clamps the top inside the block: with 32 voxels, py 20 and h 15, 35 is at least
				// 32 so h becomes 11; trees of height 4 or less are dropped.
				int h = FRandom.randomIntAbs(20) + 4;
				if (h + py >= Block.Information.VoxelsPerAxis)
					h = Block.Information.VoxelsPerAxis - py - 1;

				if (h <= 4)
					continue;

				WorldX = Block.WorldX + px;

				float Height = GetBlockNoise(WorldX, 0) + GroundLevel;
				// Grass more than 5 cells below the surface height, such as on cave floors, gets
				// no tree.
				if(Block.WorldY + py < Height - 5)
					continue;

				for (int y = 1; y <= h; y++)
				{
					// Rejects the tree if another trunk lies within two columns on any of its
					// rows, or layer 0 above the grass is filled.
					if (  Block.GetType(px - 1, py + y, depth) == TreeType
						||Block.GetType(px - 2, py + y, depth) == TreeType
						||Block.GetType(px + 1, py + y, depth) == TreeType
						||Block.GetType(px + 2, py + y, depth) == TreeType
						||Block.GetType(px, py + y, 0) != BlockManager.None
						)
					{
						h = 0;
						break;
					}
				}

				if (h == 0)
					continue;

				for (int y = 1; y <= h; y++)
				{
					if(y == 1)
					{
						// On the first row, roots spread sideways where the cell below is filled.
						if (Block.GetType(px + 1, py + y, depth) == BlockManager.None && Block.GetType(px + 1, py + y - 1, depth) != BlockManager.None)
							Block.SetType(px + 1, py + y, depth, TreeType);

						if (Block.GetType(px - 1, py + y, depth) == BlockManager.None && Block.GetType(px - 1, py + y - 1, depth) != BlockManager.None)
							Block.SetType(px - 1, py + y, depth, TreeType);
					}

					// Rows 2 to h - 2 may sprout a side piece with chance one in three, unless one
					// sits directly below or a trunk lies two columns out.
					if (y < h - 1 && y != 1)
					{
						if (Block.GetType(px + 2, py + y, depth) != TreeType
							&& Block.GetType(px + 1, py + y - 1, depth) != TreeType
							&& Block.GetType(px + 1, py + y - 1, depth) != TreeBranche
							&& FRandom.randomIntAbs(3) == 0)
						{
							Block.SetType(px + 1, py + y, depth, FRandom.randomIntAbs(2) == 0 ? TreeBranche : TreeType);
						}

						if (Block.GetType(px - 2, py + y, depth) != TreeType
							&& Block.GetType(px - 1, py + y - 1, depth) != TreeType
							&& Block.GetType(px - 1, py + y - 1, depth) != TreeBranche
							&& FRandom.randomIntAbs(3) == 0)
						{
							Block.SetType(px - 1, py + y, depth, FRandom.randomIntAbs(2) == 0 ? TreeBranche : TreeType);
						}
					}

					if(y != h)
						Block.SetType(px, py + y, depth, TreeType);
					else
					{
						// The top cell is TreeTop or plain trunk with equal chance.
						if (FRandom.randomIntAbs(2) == 0)
							Block.SetType(px, py + y, depth, TreeTop);
						else
							Block.SetType(px, py + y, depth, TreeType);
					}
				}
			}
		}
	}

	public static void GenerateCaves(TerrainDatas Block, List<ComplexVoxelPoint> Modified, FastRandom FRandom)
	{
		int WorldX;
		int WorldY;

		// Cave
		for (int px = 0; px < Block.Information.VoxelsPerAxis; px++)
		{
			WorldX = Block.WorldX + px;

			for (int py = Block.Information.VoxelsPerAxis - 1; py >= 0; py--)
			{
				if (Block.GetType(px, py, 0) == BlockManager.None)
					continue;

				WorldY = Block.WorldY + py;

				int xx = WorldX;
				// Three octaves weighted 0.25, 0.15 and 0.05; cells whose sum exceeds 0.05 are
				// cleared in layer 0 only, so background in layer 2 remains.
				float f1 = PerlinSimplexNoise.noise(xx * 0.009f, WorldY * 0.009f, 0.009f) * 0.25f;

				float ff = f1
					+ PerlinSimplexNoise.noise(xx * 0.040f, WorldY * 0.040f, 0.040f) * 0.15f
					+ PerlinSimplexNoise.noise(xx * 0.080f, WorldY * 0.080f, 0.080f) * 0.05f
				;

				if (ff > 0.05f)
				{
					Block.SetType(px, py, 0, BlockManager.None);
				}
			}
		}
	}

	/// <summary>
	/// Uses the same noise sum as GenerateCaves, so Noise selects a fixed band of it; seeds in the
	/// part of a band above 0.05 are later carved away when caves run.
	/// </summary>
	public static void GenerateMineral(TerrainDatas Block, List<ComplexVoxelPoint> Modified, FastRandom FRandom, byte Type, Vector2 Noise, VectorI2 Chances)
	{
		int WorldX;
		int WorldY;

		for (int px = 0; px < Block.Information.VoxelsPerAxis; px++)
		{
			WorldX = Block.WorldX + px;

			for (int py = Block.Information.VoxelsPerAxis - 1; py >= 0; py--)
			{
				if (Block.GetType(px, py, 0) == BlockManager.None)
					continue;

				WorldY = Block.WorldY + py;

				int xx = WorldX;
				float f1 = PerlinSimplexNoise.noise(xx * 0.009f, WorldY * 0.009f, 0.009f) * 0.25f;
				float ff = f1
					+ PerlinSimplexNoise.noise(xx * 0.040f, WorldY * 0.040f, 0.040f) * 0.15f
					+ PerlinSimplexNoise.noise(xx * 0.080f, WorldY * 0.080f, 0.080f) * 0.05f
					;

				// Drawn for every solid cell, inside the band or not.
				int random = FRandom.randomIntAbs(Chances.x);

				if (ff > Noise.x && ff < Noise.y && random > Chances.y)
				{
					// A vein is four rectangles of randomIntAbs(8) by randomIntAbs(8) around the
					// seed, each cell jittered by randomInt(3); width 5 gives nx -2..1 and widths
					// below 2 add nothing. Cells are overwritten whatever they held, air included.
					for (int x = 0; x < 4; x++)
					{
						int w = FRandom.randomIntAbs(8);
						int h = FRandom.randomIntAbs(8);

						for (int nx = -w / 2; nx < w / 2; nx++)
						{
							for (int ny = -h / 2; ny < h / 2; ny++)
							{
								Block.SetTypeU(px + nx + FRandom.randomInt(3), py + ny + FRandom.randomInt(3), 0, Type);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Copies each solid layer-0 cell's BackgroundTileId into layer 2, skipping types with no
	/// palette data or an id of None.
	/// </summary>
	public static void GenerateBackground(TerrainDatas Block, List<ComplexVoxelPoint> Modified)
	{
		byte Type = 0;

		Voxel2DInformation Voxel = null;

		for (int x = 0; x < Block.Information.VoxelsPerAxis; x++)
		{
			for (int y = Block.Information.VoxelsPerAxis - 1; y >= 0; y--)
			{
				Type = Block.GetType(x, y, 0);

				if (Type == BlockManager.None)
					continue;

				Voxel = StaticManager.Palette.GetVoxelData<Voxel2DInformation>(Type);

				if (Voxel != null && Voxel.BackgroundTileId != BlockManager.None)
				{
					Block.SetType(x, y, 2, Voxel.BackgroundTileId);
				}
			}
		}
	}

	// '======================================================================================================================
	// ' BlockNoise
	// '======================================================================================================================
	private static float GetBlockNoise(int width, int depth)
	{
		// Returns (16 times noise plus 8 times noise2) times 3, plus 16; noise 0.5 and noise2
		// -0.25 give (8 - 2) times 3 + 16 = 34.
		float noise = PerlinSimplexNoise.noise(width / 300.0f, depth / 300.0f, 20.0f);
		float noise2 = PerlinSimplexNoise.noise(width / 80.0f, depth / 80.0f, 30.0f);
		float noise3 = PerlinSimplexNoise.noise(width / 800.0f, depth / 800.0f);

		float Ceil = noise * 16.0f + noise2 * 8.0f;
		return (Ceil * 3) + 16;
	}
}

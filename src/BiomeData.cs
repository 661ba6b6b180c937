/*
 * Per-chunk scratch state for terrain generation, reused through the pool and reset by Clear.
 * Noise ids live in one flat Noises list. Each cell owns a slice of it, described by a
 * NoiseBuilderInfo. Start opens a slice, ids are appended, and End closes it while reserving
 * MaxCustomNoises spare slots so AddCustom can extend it later. LoadInfo and SaveInfo move slices
 * between Biomes and the working Info, which the Contains queries read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TerrainEngine;

public class BiomeData : IPoolable
{
	#region public - fields
	public int[] Grounds;
	public int GeneratorId;
	public int InternalState;

	public FList<VectorU2> SelectedObjects = new FList<VectorU2>(10);
	public FList<TempObject> Objects = new FList<TempObject>(1024);
	public FList<SimpleTempObject> SimpleObjects = new FList<SimpleTempObject>(1024);

	public FList<GroundPoint>[] GroundPoints = new FList<GroundPoint>[] {
		new FList<GroundPoint>(1024),
		new FList<GroundPoint>(1024),
		new FList<GroundPoint>(1024)
	};

	public NetFastRandom Random = new NetFastRandom();
	public FastDictionary<string, object> CustomData = new FastDictionary<string, object>();

	//main
	public int ChunkIndex; public int ChunkId; public int ChunkX; public int ChunkZ;
	public double WorldX; public double WorldY; public double WorldZ;
	public int Altitude;

	public TerrainEngine.TerrainDatas.ChunkTerrainData[] HasChunks;
	public NoiseBuilderInfo[] Biomes;
	public TerrainEngine.HeightMapTypeNormalContainer HeightMap;

	public NoiseBuilderInfo Info;
	public byte CustomIndex = 0;

	public int InfoIndex = 0;

	public int Resolution = 1;
	public int VoxelPCResolution = 16;
	public int VoxelPerChunk = 16;

	public SList<int> Noises = new SList<int>(1024);

	#endregion


	#region public - structs
	/// <summary>
	/// StartIndex is a ushort and Count a byte, so offsets past 65535 and slices longer than 255
	/// ids wrap.
	/// </summary>
	public struct NoiseBuilderInfo
	{
		public ushort StartIndex;
		public byte Count;
	}
	public struct TempObject
	{
		public byte Id;
		public ushort x, y, z;
		public float Scale, Orientation;
	}
	public struct SimpleTempObject
	{
		public byte Id;
		public ushort x, y, z;
	}
	#endregion

	#region public - manipulating

	/// <summary>
	/// Keeps Grounds, Biomes and HeightMap allocated for reuse, and clears HasNormals so old
	/// normals are not taken as valid. CustomData and Random are left as they are.
	/// </summary>
	public override void Clear()
	{
		CleanNoises();
		ChunkId = ChunkX = ChunkZ = 0;
		if (HeightMap != null)
			HeightMap.HasNormals = false;
		GeneratorId = InternalState = 0;

		Objects.ClearFast();
		SimpleObjects.ClearFast();
		for (int a = 0; a < GroundPoints.Length; a++)
		{
			GroundPoints[a].ClearFast();
		}
		CustomNoisesData.ClearFast();
		SelectedObjects.ClearFast();
	}

	/// <summary>
	/// Allocates on the first call only; later calls return that array whatever sizes they pass.
	/// </summary>
	public int[] GetGrounds(int SizeX, int SizeZ)
	{
		if (Grounds == null)
			Grounds = new int[SizeX * SizeZ];
		return Grounds;
	}

	public void SetCustomData(string Name, object Data)
	{
		if (CustomData.ContainsKey(Name) == false)
			CustomData.Add(Name, Data);
		else
			CustomData[Name] = Data;
	}

	public object GetCustomData(string Name)
	{
		object Data = null;
		CustomData.TryGetValue(Name, out Data);
		return Data;
	}

	/// <summary>
	/// Example: Size 16, Resolution 2, ShiftCount 2 gives VoxelPCResolution 8 + 2 = 10 and
	/// HeightMap.Offset 1. The heightmap is built only on the first call, so later calls do not
	/// resize it.
	/// </summary>
	public void SetResolution(int Size, int Resolution, int ShiftCount)
	{
		this.Resolution = Resolution;
		this.VoxelPerChunk = Size;
		VoxelPCResolution = Size / Resolution;
		VoxelPCResolution += ShiftCount;
		if (HeightMap == null)
		{
			this.HeightMap = new TerrainEngine.HeightMapTypeNormalContainer();
			HeightMap.Init(VoxelPCResolution);
			HeightMap.Offset = ShiftCount / 2;
			HeightMap.Resolution = Resolution;
		}
	}

	public int GetBiomeIndex(int px, int pz)
	{
		return px * VoxelPerChunk + pz;
	}

	/// <summary>
	/// Maps a voxel to its cell in the reduced, padded grid; with Resolution 2, VoxelPCResolution
	/// 10 and Offset 1, px 3 and pz 5 give (4 / 2) * 10 + 6 / 2 = 23. HeightMap must already exist.
	/// </summary>
	public int GetBiomeIndexReso(int px, int pz)
	{
		return (px + HeightMap.Offset) / Resolution * VoxelPCResolution + (pz + HeightMap.Offset) / Resolution;
	}


	#region Custom
	public struct CustomNoiseData
	{
		public int Name;
		public double Value;
	}
	public static int MaxCustomNoises = 2;

	public SList<CustomNoiseData> CustomNoisesData = new SList<CustomNoiseData>(1);

	public void SetCustomNoiseData(int Name, double Value)
	{
		for (int a = CustomNoisesData.Count - 1; a >= 0; a--)
		{
			if (CustomNoisesData.array[a].Name == Name)
			{
				CustomNoisesData.array[a].Value = Value;
				return;
			}
		}
		CustomNoisesData.Add(new CustomNoiseData() { Name = Name, Value = Value });
	}

	/// <summary>
	/// Returns 0 for an unknown Name, which looks the same as a stored 0.
	/// </summary>
	public double GetCustomNoiseData(int Name)
	{
		for (int a = CustomNoisesData.Count - 1; a >= 0; a--)
		{
			if (CustomNoisesData.array[a].Name == Name)
			{
				return CustomNoisesData.array[a].Value;
			}
		}
		return 0;
	}

	/// <summary>
	/// Allocates Biomes and a fresh Noises list on first use only, so call it after SetResolution
	/// has fixed VoxelPCResolution.
	/// </summary>
	public NoiseBuilderInfo[] GetBiomes()
	{
		if (Biomes == null)
		{
			Noises = new SList<int>(VoxelPCResolution * VoxelPCResolution * 2);
			Biomes = new NoiseBuilderInfo[VoxelPCResolution * VoxelPCResolution];
		}
		return Biomes;
	}

	public void Start()
	{
		Info.StartIndex = (ushort)Noises.Count;
		CustomIndex = 0;
	}

	/// <summary>
	/// If Start set StartIndex 10 and three ids were appended, Count becomes 3 and Noises.Count
	/// moves from 13 to 15, leaving slots 13 and 14 for AddCustom.
	/// </summary>
	public void End()
	{
		Info.Count = (byte)(Noises.Count - Info.StartIndex);
		Noises.CheckArray(MaxCustomNoises);
		Noises.Count += MaxCustomNoises;
	}

	/// <summary>
	/// Biomes must already be allocated by GetBiomes.
	/// </summary>
	public void End(int f)
	{
		Info.Count = (byte)(Noises.Count - Info.StartIndex);
		Noises.CheckArray(MaxCustomNoises);
		Noises.Count += MaxCustomNoises;
		CustomIndex = 0;
		Biomes[f] = Info;
	}

	public void CleanNoises()
	{
		Noises.ClearFast();
		Info.StartIndex = 0;
		Info.Count = 0;
		CustomIndex = 0;
	}

	public void LoadInfo(int f)
	{
		CustomIndex = 0;
		Info = Biomes[f];
		InfoIndex = f;
	}

	public void SaveInfo(int f)
	{
		CustomIndex = 0;
		Biomes[f] = Info;
	}

	/// <summary>
	/// Writes into the spare slots End reserved right after the working slice. Further calls only
	/// log once CustomIndex reaches MaxCustomNoises, until Start, LoadInfo, SaveInfo or End(int)
	/// resets it.
	/// </summary>
	public void AddCustom(int Id)
	{
		if (CustomIndex >= MaxCustomNoises)
		{
			GeneralLog.LogError("NoiseBuilder.cs : Can not AddCustom noise. MaxCustomNoises limit reached. Please change MaxCustomNoises value if your generators use more than 3 custom noises");
			return;
		}
		Noises.array[Info.StartIndex + Info.Count] = Id;
		Info.Count++;
		CustomIndex++;
	}

	public void SetIndex(int Index)
	{
		Noises.Count = Index;
	}

	/// <summary>
	/// Shifts the tail down: Count 10, Start 2, Size 3 copies ids 5 to 9 into 2 to 6 and sets Count
	/// 7. Slices stored in Biomes are not adjusted.
	/// </summary>
	public void RemoveIndex(int Start, int Size)
	{
		int Tmp = Noises.Count - (Start + Size);
		for (int a = 0; a < Tmp; a++)
			Noises.array[a + Start] = Noises.array[a + Start + Size];
		Noises.Count = Tmp + Start;
	}

	/// <summary>
	/// Id 0 always counts as present; the scan covers every cell's ids, not only the working slice.
	/// </summary>
	public bool ContainsInAnyVoxel(int Id)
	{
		if (Id == 0) return true;
		for (int a = Noises.Count - 1; a >= 0; a--)
			if (Noises.array[a] == Id)
				return true;

		return false;
	}

	public bool ContainsListInAnyVoxel(List<int> Names)
	{
		for (int b = Names.Count - 1; b >= 0; b--)
		{
			for (int a = Noises.Count - 1; a >= 0; a--)
			{
				if (Noises.array[a] == Names[b])
					return true;
			}
		}
		return false;
	}


	public bool Contains(int Id)
	{

		for (int a = Info.Count - 1; a >= 0; a--)
		{
			if (Noises.array[a + Info.StartIndex] == Id)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Each found id is set to 0, so an id passed as 0 counts as already found.
	/// </summary>
	public bool Contains(int IdA, int IdB)
	{
		{
			int a;
			for (int b = Info.Count - 1; b >= 0; b--)
			{
				a = Noises.array[b + Info.StartIndex];
				if (IdA != 0 && a == IdA) IdA = 0;
				if (IdB != 0 && a == IdB) IdB = 0;
			}
		}
		return IdA == 0 && IdB == 0;
	}

	public bool ContainsList(List<int> Names)
	{
		int AtTheEnd = Info.Count + Info.StartIndex;
		int h = 0;
		for (int a = Names.Count - 1; a >= 0; a--)
		{
			h = Info.StartIndex;
			for (; h < AtTheEnd; h++)
			{
				if (Noises.array[h] == Names[a])
					return true;
			}
		}
		return false;
	}

	public override string ToString()
	{
		StringBuilder Builder = new StringBuilder();
		for (int h = Info.StartIndex; h < Info.Count + Info.StartIndex; h++)
		{
			Builder.Append(Noises.array[h]);
			Builder.Append("+");
		}
		return Builder.ToString();
	}
	#endregion

	#endregion
}

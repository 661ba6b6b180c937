using System;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// An Advanced BlockProcessor for generate height map applyed to a voxel terrain
/// </summary>
public class AdvancedHeightMap : IBlockProcessor
{
    /// <summary>
    /// NameHashCode must match Name. GetBiomeColor(BiomeData) looks biomes up by the hash.
    /// </summary>
    [Serializable]
    public struct BiomeColor
    {
        public string Name;
        public int NameHashCode;
        public Color Color;
        public int Power;
    }

    /// <summary>
    /// Resolutions of the generated height map object.
    /// Resolution is appyed to the Block Size / X and Block Size /Z
    /// </summary>
    public enum HeightMapResolutions
	{
		SIZE_1 = 1,
		SIZE_2 = 2,
		SIZE_4 = 4,
		SIZE_8 = 8,
	}

	public static int IntSeed = 0;

    public HeightMapResolutions Resolution = HeightMapResolutions.SIZE_1;
    /// <summary>
    /// A offset position on the generator, Used for differef biome departement.
    /// </summary>
    public Vector3 WorldOffset = new Vector3(0, 0, 0);

	/// <summary>
	/// A Transform objet that is used to get a biome adapted from position
	/// Use with DesiredBiomeName too
	/// </summary>
	public Transform DesiredPosition;
	/// <summary>
	/// A biome name that is used and failed to be get if DesiredPosition is used too
	/// </summary>
	public string DesiredBiomeName;
	/// <summary>
	/// A BiomeContainer object used and get on Editor for serialize BiomeData on Scene instead of another asset file
	/// </summary>
	public BiomeNoisesContainer Container;
	/// <summary>
	/// Are the VoxelType will be randomized ?
	/// </summary>
	public bool RandomizeVoxelType;
    /// <summary>
    /// Biome datas for preview Only
    /// </summary>
    public List<BiomeColor> BiomeColors = new List<BiomeColor>();
	/// <summary>
	/// The Generator object
	/// </summary>
	[HideInInspector]
	public HeightMapGenerator Gen;

    #region Internal Process

    /// <summary>
    /// Resolves each noise object's block by name before base start. Container must not be null.
    /// </summary>
    public override void OnStart()
    {
        foreach (var noises in this.Container.NoiseTypes.NoisesObjects)
        {
            foreach (var obj in noises.Objects)
                obj.GroundType = BlockManager.getBlock(obj.Name);
        }
        base.OnStart();
    }
    #endregion
    #region IBlockProcessor Implementation

    /// <summary>
    /// Builds a new generator on each call and keeps it in Gen, which the preview reads.
    /// </summary>
    public override IWorldGenerator GetGenerator()
    {
		this.Gen = new HeightMapGenerator();
        this.Gen.Priority = this.Priority;
        this.Gen.Name = this.InternalName;
        this.Gen.DataName = this.DataName;
        // The enum value is used directly as the resolution divisor: 1, 2, 4 or 8.
        this.Gen.Resolution = (int)this.Resolution;
        this.Gen.WorldOffset = (VectorI3)this.WorldOffset;
        this.Gen.Container = this.Container.Container;
        this.Gen.NoiseTypes = this.Container.NoiseTypes;
        this.Gen.ExternalContainers = this.Container.ExternalContainers;
        this.Gen.RandomizeVoxelType = this.RandomizeVoxelType;
        // A desired biome is set only with both a position and a non-empty name. Otherwise it is
        // cleared.
        if (this.DesiredPosition != null && this.DesiredBiomeName != null && this.DesiredBiomeName.Length > 0)
        {
            this.Gen.DesiredPosition = (VectorI3)this.DesiredPosition.transform.position;
            this.Gen.DesiredBiomeName = this.DesiredBiomeName;
        }
        else
        {
            this.Gen.DesiredPosition = (VectorI3)default(Vector3);
            this.Gen.DesiredBiomeName = null;
        }

        this.Gen.HeightNoises = this.Container.Noises;
        return this.Gen;
    }

    #endregion
    #region Editor Methods
    public bool ContainBiome(string Name)
    {
        for (int i = this.BiomeColors.Count - 1; i >= 0; i--)
        {
            if (this.BiomeColors[i].Name == Name)
                return true;
        }
        return false;
    }

    public void SetBiomes(List<string> Biomes)
    {
        // Names still listed keep their colours, missing ones are removed, and new ones get the
        // default colour.
        this.BiomeColors.RemoveAll(info => !Biomes.Contains(info.Name));
        for (int i = 0; i < Biomes.Count; i++)
        {
            if (!ContainBiome(Biomes[i]))
                this.BiomeColors.Add(new BiomeColor() { Name = Biomes[i], NameHashCode = Biomes[i].GetHashCode() });
        }
    }

    public Color GetBiomeColor(string Name)
    {
        for (int i = this.BiomeColors.Count - 1; i >= 0; i--)
        {
            if (this.BiomeColors[i].Name == Name)
                return this.BiomeColors[i].Color;
        }
        // Black when no entry has this name.
        return Color.black;
    }

    /// <summary>
    /// Averages the colours of every biome the data contains. For example, red and blue give (0.5,
    /// 0, 0.5). Returns white when none match.
    /// </summary>
    public Color GetBiomeColor(BiomeData Data)
    {
        Color clr = Color.black;
        int c = 0;
        for (int i = BiomeColors.Count - 1; i >= 0; i--)
        {
            if (Data.Contains(this.BiomeColors[i].NameHashCode))
            {
                clr += this.BiomeColors[i].Color;
                c++;
            }
        }
        if (c == 0)
            return Color.white;
        return clr / c;
    }
    public void SetBiomeColor(string Name, Color Color)
    {
        for (int i = this.BiomeColors.Count - 1; i >= 0; i--)
        {
            if (this.BiomeColors[i].Name == Name)
            {
                // The list returns a struct copy, so the edited copy must be stored back.
                var info = this.BiomeColors[i];
                info.Color = Color;
                // Refreshes the hash so hash lookups keep matching the name.
                info.NameHashCode = Name.GetHashCode();
                this.BiomeColors[i] = info;
                break;
            }
        }
    }
    #endregion

}

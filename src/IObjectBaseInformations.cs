/*
 * Abstract base for the settings of one placeable object kind: spawn chance, height side, terrain
 * alignment, slope limits and random orientation and scale. The virtual hooks return neutral
 * defaults (unit scale, zero orientation, null texture and object) until a subclass overrides
 * them. Name is filled lazily from GetName, and CopyFrom copies most placement settings from
 * another instance.
 */
using UnityEngine;
using LibNoise.Modifiers;
using LibNoise;
using System.Xml.Serialization;
using System;

[System.Serializable]
public abstract class IObjectBaseInformations
{
	public string _Name;
	/// <summary>
	/// Marked NonSerialized, so Unity and binary serialization skip it and it reads 0 after such a
	/// load.
	/// </summary>
	[NonSerialized]
	public int ObjectId;
	public int LODLevel;
	public HeightSides HeightSide;
	public bool IsClimbingPlant;

	[XmlIgnore]
	public LibNoise.IModule NoiseScaleModule; 
	public int Chance = 1;
	public bool AlignToTerrain = true;
	public float AlignmentClamp = 0.3f;
	public Vector2 SlopeLimits = new Vector2(0, 0);

	[XmlIgnore]
	public string NoiseNameScale = string.Empty; 

	public RandomInfo RandomOrientation = new RandomInfo();
	public RandomInfo RandomScale = new RandomInfo();
	public string Name
	{
		get
		{
			// A null or empty name is replaced by GetName(); the base GetName returns empty, so
			// without an override this branch runs again on every read.
			if (string.IsNullOrEmpty(_Name))
				_Name = GetName();
			return _Name;
		}
		set
		{
			_Name = value;
		}
	}
	public float AlignementClampGetSet
	{
		get
		{
			return AlignmentClamp;
		}
		set
		{
			// Values outside 0..1 are clamped, so 1.4 is stored as 1 and -0.2 as 0; writing
			// AlignmentClamp directly skips this clamp.
			AlignmentClamp = Mathf.Clamp(value, 0, 1);
		}
	}
	public virtual string GetName()
	{
		return string.Empty;
	}

	/// <summary>
	/// Not copied: _Name, ObjectId, LODLevel, NoiseScaleModule and RandomOrientation. RandomScale
	/// is copied member by member.
	/// </summary>
	public virtual void CopyFrom(IObjectBaseInformations Info)
	{
		Chance = Info.Chance;
		HeightSide = Info.HeightSide;

		RandomScale.Min = Info.RandomScale.Min;
		RandomScale.Max = Info.RandomScale.Max;
		RandomScale.Enabled = Info.RandomScale.Enabled;
		RandomScale.UseXOnly = Info.RandomScale.UseXOnly;
		NoiseNameScale = Info.NoiseNameScale; 
		AlignmentClamp = Info.AlignmentClamp;
		AlignToTerrain = Info.AlignToTerrain;
		SlopeLimits = Info.SlopeLimits;
		IsClimbingPlant = Info.IsClimbingPlant;
	}
	/// <summary>
	/// The base ignores the random source and coordinates and always returns (1,1,1).
	/// </summary>
	public virtual Vector3 GetScale(ref SFastRandom FRandom, int x, int y, int z)
	{
		return new Vector3(1, 1, 1); 
	}
	public virtual float GetScaleF(ref SFastRandom FRandom, int x, int y, int z)
	{
		return 1; 
	}
	public virtual float GetScaleF(float Random)
	{
		return 1; 
	}
	public virtual Vector3 GetOrientation(int x, int y, int z)
	{
		return new Vector3();
	}

	public virtual Texture2D GetTexture(int x, int y, int z)
	{
		return null;
	}

	public virtual GameObject GetObject(int x, int y, int z)
	{
		return null;
	}
}

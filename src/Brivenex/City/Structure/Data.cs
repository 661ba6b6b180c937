/*
 * Holds the saved form of one placed structure: its type, economics, position, mesh, roof and item
 * data, the door path, and its resident and visitor pedestrians. Initialize fills it from a live
 * construction Structure. After loading, OnDeserialized calls CreateStructure to rebuild a scene
 * object from these fields and to give a house its residents the first time. Assign_ResidentTasks
 * then moves residents between home and the street according to the weather system's hour counter,
 * using the stored Path for their routes. The revenue methods scale Revenue by the summed item
 * Influence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivenex.City;
using Brivenex.City.Construction.Structure;
using Brivenex.Items;
using Brivenex.Data;
using Brivenex.City.Jobs;

namespace Brivenex.City.Structure
{
	[Serializable]
	public class Data
	{
	#region VARIABLES
		[UnityEngine.SerializeField]
		public int Key;
		[UnityEngine.SerializeField]
		public StructureType StructureType;
		[UnityEngine.SerializeField]
		public int Value;
		[UnityEngine.SerializeField]
		public int Revenue;
		[UnityEngine.SerializeField]
		public int Influence;
		[UnityEngine.SerializeField]
		public float Area;
		[UnityEngine.SerializeField]
		public int Stories;
		[UnityEngine.SerializeField]
		public SerializableVector3 Position;
		[UnityEngine.SerializeField]
		public DesignData[] Items;
		[UnityEngine.SerializeField]
		public Brivenex.Mesh.Data[] MeshData;
		[UnityEngine.SerializeField]
		public Roof[] RoofMeshData;
		/// <summary>
		/// The scene object built from this data. It is not saved; CreateStructure recreates it.
		/// </summary>
		[DoNotSerialize]
		public Structure Structure;
		#region PATHS
		[UnityEngine.SerializeField]
		public SerializableVector3[] Path;
		#endregion PATHS
		#region RESIDENTS
		[UnityEngine.SerializeField]
		public List<Brivenex.Pedestrian.Data> Residents = new List<Brivenex.Pedestrian.Data>();
		#endregion RESIDENT
		#region VISITORS
		[UnityEngine.SerializeField]
		public List<Brivenex.Pedestrian.Data> Visitors = new List<Brivenex.Pedestrian.Data>();
		#endregion VISITORS
	#endregion VARIABLES

	#region MONOBEHAVIOR
		/// <summary>
		/// Copies values from the construction structure. Stories is one less than the level count,
		/// and Influence is the sum of the items' Influence values, so an empty items array gives
		/// 0.
		/// </summary>
		public void Initialize(int key, Brivenex.City.Construction.Structure.Structure structure, UnityEngine.Vector3[] path, UnityEngine.Vector3 position, Brivenex.Mesh.Data[] meshData, DesignData[] items, Brivenex.City.Construction.Structure.Roof[] roofMeshData)
		{
			Key = key;
			StructureType = structure.StructureType;
			Value = structure.Value;
			Revenue = structure.Revenue;
			Stories = structure.Levels.Count - 1;
			
			Influence = 0;
			for (int i = 0; i < items.Length; i++)
			{
				Influence += items[i].Influence;
			}
			// Rounds the area times this factor to a whole number, then scales it by 0.1, leaving
			// one decimal place. For example, an area of 2 gives 201.53, which rounds to 202 and
			// is stored as 20.2.
			Area = UnityEngine.Mathf.Round(structure.get_Area(false) * 100.76391f) * 0.1f;

			Path = SerializableVector3.ToSerializableVector3Array(path);
			Position = position;
			MeshData = meshData;
			Items = items;

			// Each roof is converted into a new serializable Roof rather than stored as it is.
			RoofMeshData = new Roof[roofMeshData.Length];
			for (int r = 0; r < roofMeshData.Length; r++)
			{
				Roof data = new Roof();
				data.Initialize(roofMeshData[r]);
				RoofMeshData[r] = data;
			}
		}
	#endregion MONOBEHAVIOR

		public void OnDeserialized()
		{
			CreateStructure();
		}

		/// <summary>
		/// Destroys any previous scene object first, so calling this again replaces the structure
		/// instead of duplicating it. The new object is parented to the structure container,
		/// initialised with this data and drawn.
		/// </summary>
		public void CreateStructure()
		{
			if (Structure != null)
			{
				UnityEngine.Object.Destroy(Structure.gameObject);
			}
			UnityEngine.GameObject structureObject = new UnityEngine.GameObject("Structure_" + StructureType + "-(" + Key + ")");
			Structure = structureObject.AddComponent(typeof (Structure)) as Structure;
			Structure.transform.position = Position;
			Structure.transform.rotation = UnityEngine.Quaternion.identity;
			Structure.transform.parent = CityControl.Instance.StructureControl.Container;
			Structure.Initialize(Key, this, StructureType);

			Structure.DrawStructure();
			// Residents are generated only for a house that has none, so loaded houses keep their
			// saved residents.
			if (StructureType == StructureType.HOUSE)
			{
				if (Residents == null || Residents.Count <= 0)
				{
					CreateResidents();
				}
			}
		}

		#region RESIDENTS
		public void CreateResidents()
		{
			// Gives one resident per 500 units of area, rounded and held between 1 and 5. Area
			// 1800 gives 3.6, rounded to 4; Area 100 gives 0, raised to 1.
			int residents = UnityEngine.Mathf.Clamp(UnityEngine.Mathf.RoundToInt(Area/500.0f), 1, 5);

			for (int i = 0; i < residents; i++)
			{
				Brivenex.Pedestrian.Data resident = new Brivenex.Pedestrian.Data();
				if (i == 0) // First resident is always a homeowner
				{
					resident.Initialize(i, Key, true);
				}
				else if (i == 1)
				{
					// Based on residents generated, we want to increase likelihood that the second resident isn't always a homeowner
					if (residents <= 3)
					{
						// Range(0, 10) returns 0 to 9, so the flag is false one time in ten. In
						// the larger-household branch, Range(0, 2) makes it false half the time.
						resident.Initialize(i, Key, UnityEngine.Random.Range(0, 10) == 0 ? false : true);
					}
					else
					{
						resident.Initialize(i, Key, UnityEngine.Random.Range(0, 2) == 0 ? false : true);
					}
				}
				else
				{
					resident.Initialize(i, Key, UnityEngine.Random.Range(0, 10) == 0 ? false : true);
				}
				
				Residents.Add(resident);
				// Each new resident counts as one population job action, and the city totals
				// update once after the loop.
				CityControl.Instance.Jobs.JobAction(Brivenex.City.Jobs.Type.POPULATION, Brivenex.City.Jobs.Component.POPULATION_COUNT, 1);
			}
			CityControl.Instance.StructureControl.UpdateCityData();
		}

		/// <summary>
		/// Active residents are sent home to the path end once the hour reaches their ReturnTime,
		/// unless they are already heading there. Residents at home spawn and leave along the
		/// reversed door path only while the hour is at least WakeTime and below ReturnTime.
		/// </summary>
		public void Assign_ResidentTasks()
		{
			for (int i = 0; i < Residents.Count; i++)
			{
				if (Residents[i].IsActive)
				{
					if (CityControl.Instance.WeatherSystem.HourCounter >= Residents[i].Personality.ReturnTime)
					{
						if (Residents[i].Pedestrian.MotionState != Brivenex.Pedestrian.MotionState.GO_HOME)
						{
							Residents[i].Pedestrian.UpdatingAction = true;
							Residents[i].Pedestrian.SetPath_Home(GetPathEnd());
						}
					}
				}
				else
				{
					if (Residents[i].IsHome)
					{
						if (CityControl.Instance.WeatherSystem.HourCounter >= Residents[i].Personality.WakeTime && CityControl.Instance.WeatherSystem.HourCounter < Residents[i].Personality.ReturnTime)
						{
							Residents[i].Spawn(this.GetPathStart(), this.GetPathEnd());
							Residents[i].IsHome = false;
							Residents[i].Pedestrian.UpdatingAction = true;
							Residents[i].Pedestrian.ExitStructure(GetPathFromDoor());
						}
					}
				}
			}
		}

		/// <summary>
		/// Searches Residents linearly by Key and returns null when none matches; Visitors are not
		/// searched.
		/// </summary>
		public Brivenex.Pedestrian.Data GetData(int key)
		{
			if (Residents.Count > 0)
			{
				for (int i = 0; i < Residents.Count; i++)
				{
					if (Residents[i].Key == key)
					{
						return Residents[i];
					}
				}
			}
			return null;
		}
		#endregion RESIDENTS

		#region PATHS
		public UnityEngine.Vector3[] GetPathToDoor()
		{
			return SerializableVector3.ToVector3Array(Path);
		}

		public UnityEngine.Vector3[] GetPathFromDoor()
		{
			return SerializableVector3.ToVector3Array(GetReverse(Path));
		}

		/// <summary>
		/// Path must be non-empty. The start is its last point and the end its first, which matches
		/// GetPathFromDoor running the path backwards.
		/// </summary>
		public UnityEngine.Vector3 GetPathStart()
		{
			return Path[Path.Length - 1];
		}

		public UnityEngine.Vector3 GetPathEnd()
		{
			return Path[0];
		}
		#endregion PATHS

	#region METHODS
		/// <summary>
		/// Returns the sum, not the average, of the residents' happiness; the result is 0 when
		/// there are no residents.
		/// </summary>
		public float GetHappiness()
		{
			float totalHappy = 0.0f;
			for (int r = 0; r < Residents.Count; r++)
			{
				totalHappy += Residents[r].Personality.Happiness;
			}
			return totalHappy;
		}

		/// <summary>
		/// Positive revenue is raised by the multiplier: Revenue 40 with Influence 50 gives 40 + 20
		/// = 60. Zero or negative revenue shrinks in size by half the multiplier: Revenue -40 with
		/// Influence 50 gives -40 + 10 = -30.
		/// </summary>
		public int GetDailyRevenue()
		{
			if (Revenue > 0.0f)
			{
				return UnityEngine.Mathf.CeilToInt(Revenue + (Revenue * GetInfluenceMultiplyer()));
			}
			return UnityEngine.Mathf.CeilToInt(Revenue - (Revenue * (GetInfluenceMultiplyer() * 0.5f)));
		}

		/// <summary>
		/// Influence of 100 or more gives the full 1.0, and negative influence gives 0.
		/// </summary>
		public float GetInfluenceMultiplyer()
		{
			return UnityEngine.Mathf.Clamp(Influence/100.0f, 0.0f, 1.0f);
		}

		/// <summary>
		/// Both overloads copy the array before reversing it, so the stored Path keeps its original
		/// order.
		/// </summary>
		UnityEngine.Vector3[] GetReverse(UnityEngine.Vector3[] path)
		{
			int count = path.Length;
			UnityEngine.Vector3[] mirrored = new UnityEngine.Vector3[count];
			for (int i = 0; i < count; i++)
			{
				mirrored[i] = path[i];
			}
			Array.Reverse(mirrored);
			return mirrored;
		}

		SerializableVector3[] GetReverse(SerializableVector3[] path)
		{
			int count = path.Length;
			SerializableVector3[] mirrored = new SerializableVector3[count];
			for (int i = 0; i < count; i++)
			{
				mirrored[i] = path[i];
			}
			Array.Reverse(mirrored);
			return mirrored;
		}
	#endregion METHODS
	}
}

/*
 * Keeps the city's structures in twelve per-type lists of Data records and drives their daily
 * simulation from Unity's per-frame Update. Each frame it does three things. Once per in-game day,
 * near hour 0, it sums every structure's daily revenue into the wallet. It assigns resident tasks
 * to one house, cycling through the houses. It releases at most one queued visitor whose exit time
 * has come. New structures enter through Create or Add and leave through Remove, usually by way of
 * Demolish; lookups search the lists by key, type or distance. It also handles the hover outline:
 * Select builds an outlined copy of the targeted building, and Deselect destroys that copy.
 */
using Brivenex.City;
using Brivenex.City.Construction.Structure;
using Brivenex.City.Jobs;
using Brivenex.Items;
using Brivenex.Mesh;
using Brivenex.Pedestrian;
using Brivenex.Player;
using Brivenex.Steam;
using System.Collections.Generic;
using UnityEngine;

namespace Brivenex.City.Structure
{
	public class StructureControl : MonoBehaviour
	{
		/// <summary>
		/// Each list holds the Data records of one StructureType; Add, Remove and the typed lookups
		/// all pick a list by switching on that type.
		/// </summary>
		[UnityEngine.SerializeField]
		public List<Data> List_HOUSE = new List<Data>();
		
		[UnityEngine.SerializeField]
		public List<Data> List_GROCERY_STORE = new List<Data>();
		
		[UnityEngine.SerializeField]
		public List<Data> List_DEPARTMENT_STORE = new List<Data>();
		
		[UnityEngine.SerializeField]
		public List<Data> List_POLICE_STATION = new List<Data>();
		
		[UnityEngine.SerializeField]
		public List<Data> List_FIRE_STATION = new List<Data>();
		
		[UnityEngine.SerializeField]
		public List<Data> List_HOSPITAL = new List<Data>();
		
		[UnityEngine.SerializeField]
		public List<Data> List_RECYCLING = new List<Data>();
		
		[UnityEngine.SerializeField]
		public List<Data> List_RESTAURANT = new List<Data>();
		
		[UnityEngine.SerializeField]
		public List<Data> List_ENTERTAINMENT = new List<Data>();
		
		[UnityEngine.SerializeField]
		public List<Data> List_SALON = new List<Data>();
		
		[UnityEngine.SerializeField]
		public List<Data> List_SCHOOL = new List<Data>();
		
		[UnityEngine.SerializeField]
		public List<Data> List_PARK = new List<Data>();
		
		/// <summary>
		/// Pending visitor departures queued by Assign_ExitTime; Update scans this list and removes
		/// an entry only after Exit has run for it.
		/// </summary>
		[UnityEngine.SerializeField]
		public List<ExitData> ExitData = new List<ExitData>();
		
		[DoNotSerialize]
		public Transform Container;
		
		/// <summary>
		/// The structure currently hovered or selected; Select and Deselect(Structure) compare
		/// against it, and the parameterless Demolish acts on it.
		/// </summary>
		[DoNotSerialize]
		public Structure Target;
		
		/// <summary>
		/// Written only by UpdateCityData: the total resident count across houses and the happiness
		/// sum divided by that count.
		/// </summary>
		[UnityEngine.SerializeField]
		public int stats_Population;
		
		[UnityEngine.SerializeField]
		public float stats_Happiness_Average;
		
		[UnityEngine.SerializeField]
		public int stats_DemolishedCount;
		
		/// <summary>
		/// Shared outline material, loaded lazily by SetOutline. Its colour is changed in place, so
		/// every clone using it changes colour together.
		/// </summary>
		[UnityEngine.SerializeField]
		public Material Outline;
		
		/// <summary>
		/// Daily latch: set by CollectRevenue and cleared by Update in the last hour, so revenue is
		/// paid once per day rather than on every frame of hour 0.
		/// </summary>
		[UnityEngine.SerializeField]
		public bool RevenueCollected;
		
		/// <summary>
		/// The outline copy built by Select; it is a separate GameObject, so Deselect must destroy
		/// it or it stays in the scene.
		/// </summary>
		[DoNotSerialize]
		public GameObject Duplicate;
		
		/// <summary>
		/// Round-robin cursor into List_HOUSE. Update advances it by one each frame and wraps it to
		/// 0 once it reaches the list's count.
		/// </summary>
		[UnityEngine.SerializeField]
		public int HouseIndex;
		
		/// <summary>
		/// Passes deserialization on to every stored record, one list after another, and skips null
		/// slots that may appear in a loaded list.
		/// </summary>
		private void OnDeserialized()
		{
			for(int i=0; i<List_HOUSE.Count; i++)
			{
				if(List_HOUSE[i] != null)
				{
					List_HOUSE[i].OnDeserialized();
				}
			}
			for(int i=0; i<List_GROCERY_STORE.Count; i++)
			{
				if(List_GROCERY_STORE[i] != null)
				{
					List_GROCERY_STORE[i].OnDeserialized();
				}
			}
			for(int i=0; i<List_DEPARTMENT_STORE.Count; i++)
			{
				if(List_DEPARTMENT_STORE[i] != null)
				{
					List_DEPARTMENT_STORE[i].OnDeserialized();
				}
			}
			for(int i=0; i<List_POLICE_STATION.Count; i++)
			{
				if(List_POLICE_STATION[i] != null)
				{
					List_POLICE_STATION[i].OnDeserialized();
				}
			}
			for(int i=0; i<List_FIRE_STATION.Count; i++)
			{
				if(List_FIRE_STATION[i] != null)
				{
					List_FIRE_STATION[i].OnDeserialized();
				}
			}
			for(int i=0; i<List_HOSPITAL.Count; i++)
			{
				if(List_HOSPITAL[i] != null)
				{
					List_HOSPITAL[i].OnDeserialized();
				}
			}
			for(int i=0; i<List_RECYCLING.Count; i++)
			{
				if(List_RECYCLING[i] != null)
				{
					List_RECYCLING[i].OnDeserialized();
				}
			}
			for(int i=0; i<List_RESTAURANT.Count; i++)
			{
				if(List_RESTAURANT[i] != null)
				{
					List_RESTAURANT[i].OnDeserialized();
				}
			}
			for(int i=0; i<List_ENTERTAINMENT.Count; i++)
			{
				if(List_ENTERTAINMENT[i] != null)
				{
					List_ENTERTAINMENT[i].OnDeserialized();
				}
			}
			for(int i=0; i<List_SALON.Count; i++)
			{
				if(List_SALON[i] != null)
				{
					List_SALON[i].OnDeserialized();
				}
			}
			for(int i=0; i<List_SCHOOL.Count; i++)
			{
				if(List_SCHOOL[i] != null)
				{
					List_SCHOOL[i].OnDeserialized();
				}
			}
			for(int i=0; i<List_PARK.Count; i++)
			{
				if(List_PARK[i] != null)
				{
					List_PARK[i].OnDeserialized();
				}
			}
		}
		
		/* Get List
		*/
		public Data GetStructure(int key)
		{
			// Searches the lists in a fixed order (houses first, parks last) and returns the first
			// record whose Key matches, or null if no list has it. Keys are meant to be unique
			// through GetKey, so the order only matters if a duplicate exists.
			for(int i=0; i<List_HOUSE.Count; i++)
			{
				if(List_HOUSE[i].Key == key) return List_HOUSE[i];
			}
			for(int i=0; i<List_GROCERY_STORE.Count; i++)
			{
				if(List_GROCERY_STORE[i].Key == key) return List_GROCERY_STORE[i];
			}
			for(int i=0; i<List_DEPARTMENT_STORE.Count; i++)
			{
				if(List_DEPARTMENT_STORE[i].Key == key) return List_DEPARTMENT_STORE[i];
			}
			for(int i=0; i<List_POLICE_STATION.Count; i++)
			{
				if(List_POLICE_STATION[i].Key == key) return List_POLICE_STATION[i];
			}
			for(int i=0; i<List_FIRE_STATION.Count; i++)
			{
				if(List_FIRE_STATION[i].Key == key) return List_FIRE_STATION[i];
			}
			for(int i=0; i<List_HOSPITAL.Count; i++)
			{
				if(List_HOSPITAL[i].Key == key) return List_HOSPITAL[i];
			}
			for(int i=0; i<List_RECYCLING.Count; i++)
			{
				if(List_RECYCLING[i].Key == key) return List_RECYCLING[i];
			}
			for(int i=0; i<List_RESTAURANT.Count; i++)
			{
				if(List_RESTAURANT[i].Key == key) return List_RESTAURANT[i];
			}
			for(int i=0; i<List_ENTERTAINMENT.Count; i++)
			{
				if(List_ENTERTAINMENT[i].Key == key) return List_ENTERTAINMENT[i];
			}
			for(int i=0; i<List_SALON.Count; i++)
			{
				if(List_SALON[i].Key == key) return List_SALON[i];
			}
			for(int i=0; i<List_SCHOOL.Count; i++)
			{
				if(List_SCHOOL[i].Key == key) return List_SCHOOL[i];
			}
			for(int i=0; i<List_PARK.Count; i++)
			{
				if(List_PARK[i].Key == key) return List_PARK[i];
			}
			return null;
		}
		/// <summary>
		/// Searches only the one list that matches structureType, which is cheaper than the untyped
		/// overload. RECYCLING_PLANT maps to List_RECYCLING, and a type with no case falls through
		/// to null.
		/// </summary>
		public Data GetStructure(int key, StructureType structureType)
		{
			switch(structureType)
			{
				case StructureType.HOUSE:
					for(int i=0; i<List_HOUSE.Count; i++)
					{
						if(List_HOUSE[i].Key == key) return List_HOUSE[i];
					}
					break;
				case StructureType.GROCERY_STORE:
					for(int i=0; i<List_GROCERY_STORE.Count; i++)
					{
						if(List_GROCERY_STORE[i].Key == key) return List_GROCERY_STORE[i];
					}
					break;
				case StructureType.DEPARTMENT_STORE:
					for(int i=0; i<List_DEPARTMENT_STORE.Count; i++)
					{
						if(List_DEPARTMENT_STORE[i].Key == key) return List_DEPARTMENT_STORE[i];
					}
					break;
				case StructureType.POLICE_STATION:
					for(int i=0; i<List_POLICE_STATION.Count; i++)
					{
						if(List_POLICE_STATION[i].Key == key) return List_POLICE_STATION[i];
					}
					break;
				case StructureType.FIRE_STATION:
					for(int i=0; i<List_FIRE_STATION.Count; i++)
					{
						if(List_FIRE_STATION[i].Key == key) return List_FIRE_STATION[i];
					}
					break;
				case StructureType.HOSPITAL:
					for(int i=0; i<List_HOSPITAL.Count; i++)
					{
						if(List_HOSPITAL[i].Key == key) return List_HOSPITAL[i];
					}
					break;
				case StructureType.RECYCLING_PLANT:
					for(int i=0; i<List_RECYCLING.Count; i++)
					{
						if(List_RECYCLING[i].Key == key) return List_RECYCLING[i];
					}
					break;
				case StructureType.RESTAURANT:
					for(int i=0; i<List_RESTAURANT.Count; i++)
					{
						if(List_RESTAURANT[i].Key == key) return List_RESTAURANT[i];
					}
					break;
				case StructureType.ENTERTAINMENT:
					for(int i=0; i<List_ENTERTAINMENT.Count; i++)
					{
						if(List_ENTERTAINMENT[i].Key == key) return List_ENTERTAINMENT[i];
					}
					break;
				case StructureType.SALON:
					for(int i=0; i<List_SALON.Count; i++)
					{
						if(List_SALON[i].Key == key) return List_SALON[i];
					}
					break;
				case StructureType.SCHOOL:
					for(int i=0; i<List_SCHOOL.Count; i++)
					{
						if(List_SCHOOL[i].Key == key) return List_SCHOOL[i];
					}
					break;
				case StructureType.PARK:
					for(int i=0; i<List_PARK.Count; i++)
					{
						if(List_PARK[i].Key == key) return List_PARK[i];
					}
					break;
			}
			return null;
		}
		/// <summary>
		/// Returns the record whose path start is closest to position, or null if that list is
		/// empty. The comparison is strictly greater-than, so a tie keeps the earlier index. For
		/// example, with distances 5, 3, 3 the result is index 1.
		/// </summary>
		public Data GetNearest(Vector3 position, StructureType structureType)
		{
			// Shared by every case; it stays 0 unless a closer entry is found, so the first entry
			// is the default answer.
			int index = 0;
			switch(structureType)
			{
				case StructureType.HOUSE:
					if(List_HOUSE.Count <= 0) return null;
					if(List_HOUSE.Count == 1) return List_HOUSE[0];
					float dist_HOUSE = Vector3.Distance(position, List_HOUSE[0].GetPathStart());
					// Declared in the HOUSE case but in scope for the whole switch block, so every
					// later case reuses it.
					float dist_Check;
					for(int i=0; i<List_HOUSE.Count; i++)
					{
						dist_Check = Vector3.Distance(position, List_HOUSE[i].GetPathStart());
						if(dist_HOUSE > dist_Check)
						{
							dist_HOUSE = dist_Check;
							index = i;
						}
					}
					return List_HOUSE[index];
				case StructureType.GROCERY_STORE:
					if(List_GROCERY_STORE.Count <= 0) return null;
					if(List_GROCERY_STORE.Count == 1) return List_GROCERY_STORE[0];
					float dist_GROCERY_STORE = Vector3.Distance(position, List_GROCERY_STORE[0].GetPathStart());
					for(int i=0; i<List_GROCERY_STORE.Count; i++)
					{
						dist_Check = Vector3.Distance(position, List_GROCERY_STORE[i].GetPathStart());
						if(dist_GROCERY_STORE > dist_Check)
						{
							dist_GROCERY_STORE = dist_Check;
							index = i;
						}
					}
					return List_GROCERY_STORE[index];
				case StructureType.DEPARTMENT_STORE:
					if(List_DEPARTMENT_STORE.Count <= 0) return null;
					if(List_DEPARTMENT_STORE.Count == 1) return List_DEPARTMENT_STORE[0];
					float dist_DEPARTMENT_STORE = Vector3.Distance(position, List_DEPARTMENT_STORE[0].GetPathStart());
					for(int i=0; i<List_DEPARTMENT_STORE.Count; i++)
					{
						dist_Check = Vector3.Distance(position, List_DEPARTMENT_STORE[i].GetPathStart());
						if(dist_DEPARTMENT_STORE > dist_Check)
						{
							dist_DEPARTMENT_STORE = dist_Check;
							index = i;
						}
					}
					return List_DEPARTMENT_STORE[index];
				case StructureType.POLICE_STATION:
					if(List_POLICE_STATION.Count <= 0) return null;
					if(List_POLICE_STATION.Count == 1) return List_POLICE_STATION[0];
					float dist_POLICE_STATION = Vector3.Distance(position, List_POLICE_STATION[0].GetPathStart());
					for(int i=0; i<List_POLICE_STATION.Count; i++)
					{
						dist_Check = Vector3.Distance(position, List_POLICE_STATION[i].GetPathStart());
						if(dist_POLICE_STATION > dist_Check)
						{
							dist_POLICE_STATION = dist_Check;
							index = i;
						}
					}
					return List_POLICE_STATION[index];
				case StructureType.FIRE_STATION:
					if(List_FIRE_STATION.Count <= 0) return null;
					if(List_FIRE_STATION.Count == 1) return List_FIRE_STATION[0];
					float dist_FIRE_STATION = Vector3.Distance(position, List_FIRE_STATION[0].GetPathStart());
					for(int i=0; i<List_FIRE_STATION.Count; i++)
					{
						dist_Check = Vector3.Distance(position, List_FIRE_STATION[i].GetPathStart());
						if(dist_FIRE_STATION > dist_Check)
						{
							dist_FIRE_STATION = dist_Check;
							index = i;
						}
					}
					return List_FIRE_STATION[index];
				case StructureType.HOSPITAL:
					if(List_HOSPITAL.Count <= 0) return null;
					if(List_HOSPITAL.Count == 1) return List_HOSPITAL[0];
					float dist_HOSPITAL = Vector3.Distance(position, List_HOSPITAL[0].GetPathStart());
					for(int i=0; i<List_HOSPITAL.Count; i++)
					{
						dist_Check = Vector3.Distance(position, List_HOSPITAL[i].GetPathStart());
						if(dist_HOSPITAL > dist_Check)
						{
							dist_HOSPITAL = dist_Check;
							index = i;
						}
					}
					return List_HOSPITAL[index];
				case StructureType.RECYCLING_PLANT:
					if(List_RECYCLING.Count <= 0) return null;
					if(List_RECYCLING.Count == 1) return List_RECYCLING[0];
					float dist_RECYCLING = Vector3.Distance(position, List_RECYCLING[0].GetPathStart());
					for(int i=0; i<List_RECYCLING.Count; i++)
					{
						dist_Check = Vector3.Distance(position, List_RECYCLING[i].GetPathStart());
						if(dist_RECYCLING > dist_Check)
						{
							dist_RECYCLING = dist_Check;
							index = i;
						}
					}
					return List_RECYCLING[index];
				case StructureType.RESTAURANT:
					if(List_RESTAURANT.Count <= 0) return null;
					if(List_RESTAURANT.Count == 1) return List_RESTAURANT[0];
					float dist_RESTAURANT = Vector3.Distance(position, List_RESTAURANT[0].GetPathStart());
					for(int i=0; i<List_RESTAURANT.Count; i++)
					{
						dist_Check = Vector3.Distance(position, List_RESTAURANT[i].GetPathStart());
						if(dist_RESTAURANT > dist_Check)
						{
							dist_RESTAURANT = dist_Check;
							index = i;
						}
					}
					return List_RESTAURANT[index];
				case StructureType.ENTERTAINMENT:
					if(List_ENTERTAINMENT.Count <= 0) return null;
					if(List_ENTERTAINMENT.Count == 1) return List_ENTERTAINMENT[0];
					float dist_ENTERTAINMENT = Vector3.Distance(position, List_ENTERTAINMENT[0].GetPathStart());
					for(int i=0; i<List_ENTERTAINMENT.Count; i++)
					{
						dist_Check = Vector3.Distance(position, List_ENTERTAINMENT[i].GetPathStart());
						if(dist_ENTERTAINMENT > dist_Check)
						{
							dist_ENTERTAINMENT = dist_Check;
							index = i;
						}
					}
					return List_ENTERTAINMENT[index];
				case StructureType.SALON:
					if(List_SALON.Count <= 0) return null;
					if(List_SALON.Count == 1) return List_SALON[0];
					float dist_SALON = Vector3.Distance(position, List_SALON[0].GetPathStart());
					for(int i=0; i<List_SALON.Count; i++)
					{
						dist_Check = Vector3.Distance(position, List_SALON[i].GetPathStart());
						if(dist_SALON > dist_Check)
						{
							dist_SALON = dist_Check;
							index = i;
						}
					}
					return List_SALON[index];
				case StructureType.SCHOOL:
					if(List_SCHOOL.Count <= 0) return null;
					if(List_SCHOOL.Count == 1) return List_SCHOOL[0];
					float dist_SCHOOL = Vector3.Distance(position, List_SCHOOL[0].GetPathStart());
					for(int i=0; i<List_SCHOOL.Count; i++)
					{
						dist_Check = Vector3.Distance(position, List_SCHOOL[i].GetPathStart());
						if(dist_SCHOOL > dist_Check)
						{
							dist_SCHOOL = dist_Check;
							index = i;
						}
					}
					return List_SCHOOL[index];
				case StructureType.PARK:
					if(List_PARK.Count <= 0) return null;
					if(List_PARK.Count == 1) return List_PARK[0];
					float dist_PARK = Vector3.Distance(position, List_PARK[0].GetPathStart());
					for(int i=0; i<List_PARK.Count; i++)
					{
						dist_Check = Vector3.Distance(position, List_PARK[i].GetPathStart());
						if(dist_PARK > dist_Check)
						{
							dist_PARK = dist_Check;
							index = i;
						}
					}
					return List_PARK[index];
			}
			return null;
		}
		/// <summary>
		/// Returns key unchanged if no record in any list uses it. Otherwise it draws a new random
		/// key and calls itself again, repeating until an unused value turns up. Unity's integer
		/// Random.Range excludes its upper bound, so int.MaxValue itself is never drawn.
		/// </summary>
		public int GetKey(int key)
		{
			for(int i=0; i<List_HOUSE.Count; i++)
			{
				if(List_HOUSE[i].Key == key) return GetKey(Random.Range(int.MinValue, int.MaxValue));
			}
			for(int i=0; i<List_GROCERY_STORE.Count; i++)
			{
				if(List_GROCERY_STORE[i].Key == key) return GetKey(Random.Range(int.MinValue, int.MaxValue));
			}
			for(int i=0; i<List_DEPARTMENT_STORE.Count; i++)
			{
				if(List_DEPARTMENT_STORE[i].Key == key) return GetKey(Random.Range(int.MinValue, int.MaxValue));
			}
			for(int i=0; i<List_POLICE_STATION.Count; i++)
			{
				if(List_POLICE_STATION[i].Key == key) return GetKey(Random.Range(int.MinValue, int.MaxValue));
			}
			for(int i=0; i<List_FIRE_STATION.Count; i++)
			{
				if(List_FIRE_STATION[i].Key == key) return GetKey(Random.Range(int.MinValue, int.MaxValue));
			}
			for(int i=0; i<List_HOSPITAL.Count; i++)
			{
				if(List_HOSPITAL[i].Key == key) return GetKey(Random.Range(int.MinValue, int.MaxValue));
			}
			for(int i=0; i<List_RECYCLING.Count; i++)
			{
				if(List_RECYCLING[i].Key == key) return GetKey(Random.Range(int.MinValue, int.MaxValue));
			}
			for(int i=0; i<List_RESTAURANT.Count; i++)
			{
				if(List_RESTAURANT[i].Key == key) return GetKey(Random.Range(int.MinValue, int.MaxValue));
			}
			for(int i=0; i<List_ENTERTAINMENT.Count; i++)
			{
				if(List_ENTERTAINMENT[i].Key == key) return GetKey(Random.Range(int.MinValue, int.MaxValue));
			}
			for(int i=0; i<List_SALON.Count; i++)
			{
				if(List_SALON[i].Key == key) return GetKey(Random.Range(int.MinValue, int.MaxValue));
			}
			for(int i=0; i<List_SCHOOL.Count; i++)
			{
				if(List_SCHOOL[i].Key == key) return GetKey(Random.Range(int.MinValue, int.MaxValue));
			}
			for(int i=0; i<List_PARK.Count; i++)
			{
				if(List_PARK[i].Key == key) return GetKey(Random.Range(int.MinValue, int.MaxValue));
			}
			return key;
		}
		
		/// <summary>
		/// Runs once per frame; the revenue latch, house tasks and exit release below each do a
		/// bounded amount of work per call.
		/// </summary>
		private void Update()
		{
			if(!RevenueCollected)
			{
				// Collection fires on the first frame with HourCounter below 1 while the latch is
				// clear, and CollectRevenue sets the latch right away.
				if(CityControl.Instance.WeatherSystem.HourCounter < 1)
				{
					CollectRevenue();
				}
			}
			
			if(RevenueCollected)
			{
				// The latch only re-arms in the day's last hour (23). The next day's collection
				// at hour 0 is then allowed again.
				if(CityControl.Instance.WeatherSystem.HourCounter >= 23)
				{
					RevenueCollected = false;
				}
			}
			
			// Only one house is processed per frame, which spreads task assignment over frames.
			// With 3 houses, frames handle index 0, 1, 2 and then wrap back to 0.
			if(List_HOUSE != null && List_HOUSE.Count > 0)
			{
				// Guards against the list having shrunk through Remove since the last frame, which
				// could leave the cursor past the end.
				if(HouseIndex >= List_HOUSE.Count) HouseIndex = 0;
				Assign_Tasks(HouseIndex);
				HouseIndex++;
			}
			
			if(ExitData != null && ExitData.Count > 0)
			{
				// A snapshot is iterated so that data[i] and ExitData[i] refer to the same entry.
				// Going from the end, RemoveAt(i) is taken from the live list at that same index.
				ExitData[] data = ExitData.ToArray();
				for(int i=data.Length-1; i>=0; i--)
				{
					if(data[i].check_Exit())
					{
						Exit(data[i].StructureData, data[i].PedestrianData);
						ExitData.RemoveAt(i);
						
						// Returning after the first due exit limits the work to one release per
						// frame; any other due entries wait for later frames.
						return;
					}
				}
			}
		}
		
		#region Create, Initialize & Destroy
		
		/* Create
		*/
		public void Create(
							Brivenex.City.Construction.Structure.Structure structure,
							Vector3[] path,
							Vector3 position,
							Mesh.Data[] meshData,
							DesignData[] items,
							Construction.Structure.Roof[] roofMeshData)
		{
			// Builds a new record with a fresh key from GetKey, so the key cannot clash with any
			// record already in the lists, then registers it through Add.
			Data data = new Data();
			data.Initialize(GetKey(Random.Range(int.MinValue, int.MaxValue)),
							structure,
							path,
							position,
							meshData,
							items,
							roofMeshData);
			Add(data);
		}
		
		/* Tasks
		*/
		private void Assign_Tasks(int index)
		{
			// Bounds and null check, since the index comes from HouseIndex, which may be stale if
			// the list changed.
			if(index < List_HOUSE.Count && List_HOUSE[index] != null)
			{
				Assign_Tasks(List_HOUSE[index]);
			}
		}
		private void Assign_Tasks(Data data)
		{
			if(data != null)
			{
				// The scene Structure is created lazily here, because the Destroying check below
				// reads it and would fail on a record that has no Structure yet.
				if(data.Structure == null)
				{
					data.CreateStructure();
				}
				
				// A house that is being torn down gets no new resident tasks.
				if(!data.Structure.Destroying)
				{
					data.Assign_ResidentTasks();
				}
			}
		}
		
		/* Exit
		*/
		public void Assign_ExitTime(Data structureData, Brivenex.Pedestrian.Data pedestrianData, int hour, int minute)
		{
			// Null input is ignored, so no half-registered visitor is left behind.
			if(structureData == null || pedestrianData == null)
			{
				return;
			}
			
			// Records the visitor inside the structure and queues its release. Exit later undoes
			// both by removing it from Visitors, and Update removes the queue entry.
			structureData.Visitors.Add(pedestrianData);
			ExitData.Add(new ExitData(structureData, pedestrianData, hour, minute));
		}
		private void Exit(Data structureData, Brivenex.Pedestrian.Data pedestrianData)
		{
			if(structureData == null || pedestrianData == null)
			{
				return;
			}
			
			// The pedestrian is spawned between the path's start and end first, then sent out
			// along the path from the door. ExitStructure is called on the Pedestrian that Spawn
			// is expected to set up.
			pedestrianData.Spawn(pedestrianData, structureData.GetPathStart(), structureData.GetPathEnd());
			pedestrianData.Pedestrian.ExitStructure(structureData.GetPathFromDoor());
			
			structureData.Visitors.Remove(pedestrianData);
			
			// Only client-type buildings pay per visit. Most pay 5% of their daily revenue,
			// rounded with Mathf.RoundToInt, so 250 gives 12.5, which rounds to 12 (halves round
			// to even). Parks pay half of that: 250 × 0.05 × 0.5 = 6.25, which becomes 6.
			// Department stores and salons also change the visitor's clothes or hair.
			switch(structureData.StructureType)
			{
				case StructureType.HOUSE:
					// Resident
					break;
				case StructureType.GROCERY_STORE:
					// Client
					CityControl.Instance.Wallet.AdjustWallet(Mathf.RoundToInt(structureData.GetDailyRevenue() * 0.05f)); // Store Take 5%
					break;
				case StructureType.DEPARTMENT_STORE:
					// Client
					CityControl.Instance.Wallet.AdjustWallet(Mathf.RoundToInt(structureData.GetDailyRevenue() * 0.05f)); // Store Take 5%
					pedestrianData.Change_Clothes();
					break;
				case StructureType.POLICE_STATION:
					// Resident
					break;
				case StructureType.FIRE_STATION:
					// Resident
					break;
				case StructureType.HOSPITAL:
					// Resident
					break;
				case StructureType.RECYCLING_PLANT:
					// Resident
					break;
				case StructureType.RESTAURANT:
					// Client
					CityControl.Instance.Wallet.AdjustWallet(Mathf.RoundToInt(structureData.GetDailyRevenue() * 0.05f)); // Store Take 5%
					break;
				case StructureType.ENTERTAINMENT:
					// Client
					CityControl.Instance.Wallet.AdjustWallet(Mathf.RoundToInt(structureData.GetDailyRevenue() * 0.05f)); // Store Take 5%
					break;
				case StructureType.SALON:
					// Client
					CityControl.Instance.Wallet.AdjustWallet(Mathf.RoundToInt(structureData.GetDailyRevenue() * 0.05f)); // Store Take 5%
					pedestrianData.Change_Hair();
					break;
				case StructureType.SCHOOL:
					// Resident
					break;
				case StructureType.PARK:
					// Client
					CityControl.Instance.Wallet.AdjustWallet(Mathf.RoundToInt((structureData.GetDailyRevenue() * 0.05f) * 0.5f)); // Owner Take 2.5%
					break;
			}
		}
		
		#endregion
		
		#region List & City Methods
		
		/* Add To List
		*/
		public void Add(Data data)
		{
			// Job progress is reported before the list insert: one CONSTRUCTION count for the
			// structure type, plus the story count under STRUCTURE_STORIES.
			CityControl.Instance.Jobs.JobAction(Brivenex.City.Jobs.Type.CONSTRUCTION, data.StructureType, 1);
			CityControl.Instance.Jobs.JobAction(Brivenex.City.Jobs.Type.CONSTRUCTION, Brivenex.City.Jobs.Component.STRUCTURE_STORIES, data.Stories);
			
			// Each type goes into its own list; a type with no case is not stored in any list but
			// still gets a Structure below.
			switch(data.StructureType)
			{
				case StructureType.HOUSE:
					List_HOUSE.Add(data);
					// SteamManager.Instance is checked on every call, so the game still runs when
					// the Steam manager is not present.
					if(SteamManager.Instance != null) SteamManager.Instance.update_House_Count(1);
					break;
				case StructureType.GROCERY_STORE:
					List_GROCERY_STORE.Add(data);
					if(SteamManager.Instance != null) SteamManager.Instance.update_GroceryStore_Count(1);
					break;
				case StructureType.DEPARTMENT_STORE:
					List_DEPARTMENT_STORE.Add(data);
					if(SteamManager.Instance != null) SteamManager.Instance.update_DepartmentStore_Count(1);
					break;
				case StructureType.POLICE_STATION:
					List_POLICE_STATION.Add(data);
					if(SteamManager.Instance != null) SteamManager.Instance.update_PoliceStation_Count(1);
					break;
				case StructureType.FIRE_STATION:
					List_FIRE_STATION.Add(data);
					if(SteamManager.Instance != null) SteamManager.Instance.update_FireStation_Count(1);
					break;
				case StructureType.HOSPITAL:
					List_HOSPITAL.Add(data);
					if(SteamManager.Instance != null) SteamManager.Instance.update_Hospital_Count(1);
					break;
				case StructureType.RECYCLING_PLANT:
					List_RECYCLING.Add(data);
					if(SteamManager.Instance != null) SteamManager.Instance.update_RecyclingPlant_Count(1);
					break;
				case StructureType.RESTAURANT:
					List_RESTAURANT.Add(data);
					if(SteamManager.Instance != null) SteamManager.Instance.update_Restaurant_Count(1);
					break;
				case StructureType.ENTERTAINMENT:
					List_ENTERTAINMENT.Add(data);
					if(SteamManager.Instance != null) SteamManager.Instance.update_Entertainment_Count(1);
					break;
				case StructureType.SALON:
					List_SALON.Add(data);
					if(SteamManager.Instance != null) SteamManager.Instance.update_Salon_Count(1);
					break;
				case StructureType.SCHOOL:
					List_SCHOOL.Add(data);
					if(SteamManager.Instance != null) SteamManager.Instance.update_School_Count(1);
					break;
				case StructureType.PARK:
					List_PARK.Add(data);
					if(SteamManager.Instance != null) SteamManager.Instance.update_Park_Count(1);
					break;
			}
			// Records restored from saved data may lack a scene object, so one is created here on
			// insert.
			if(data.Structure == null)
			{
				data.CreateStructure();
			}
			
			if(SteamManager.Instance != null)
			{
				SteamManager.Instance.CheckAchievement(Achievement.ACHIEVEMENT_VARIETY);
			}
		}
		
		/* Hover
		*/
		public void Select(Structure structure, bool state)
		{
			// Re-hovering the current target or hovering a building that is being destroyed
			// changes nothing, which avoids rebuilding the copy every frame.
			if(structure == Target || structure.Destroying) return;
			
			// The outline colour is set before any clone exists; since the material is shared,
			// existing and future clones all show the new colour.
			SetOutlineColour(state);
			Target = structure;
			// Target is assigned before Deselect, which only destroys the previous Duplicate and
			// does not clear Target.
			Deselect();
			
			// The empty parent is given the target's world position, rotation and scale, so the
			// clones placed under it with the source's local values line up with the building.
			Duplicate = new GameObject("Duplicate_" + Target.gameObject.name);
			Duplicate.transform.position = Target.transform.position;
			Duplicate.transform.rotation = Target.transform.rotation;
			Duplicate.transform.localScale = Target.transform.localScale;
			
			Renderer[] rendererArray = Target.gameObject.GetComponentsInChildren<Renderer>();
			for(int i=0; i<rendererArray.Length; i++)
			{
				// Only renderers on layer 22 are cloned into the outline copy; those on any other
				// layer are left out.
				if(rendererArray[i].gameObject.layer == 22)
				{
					GameObject clone = (GameObject)GameObject.Instantiate(rendererArray[i].gameObject);
					if(clone != null)
					{
						clone.transform.parent = Duplicate.transform;
						clone.transform.localPosition = rendererArray[i].transform.localPosition;
						clone.transform.localRotation = rendererArray[i].transform.localRotation;
						clone.transform.localScale = rendererArray[i].transform.localScale;
						// Every material slot of the clone is replaced with the shared outline.
						ApplyMaterial(clone.GetComponent(typeof(Renderer)) as Renderer);
					}
				} 
			}
		}
		private void ApplyMaterial(Renderer renderer)
		{
			SetOutline();
			
			// Renderer.materials returns a copy of the array, so the edited array has to be
			// assigned back for the change to take effect.
			Material[] mats = renderer.materials;
			for(int i=0; i<mats.Length; i++)
			{
				mats[i] = Outline;
			}
			renderer.materials = mats;
		}
		private void SetOutlineColour(bool state)
		{
			SetOutline();
			
			// state true gives a blue outline and false a red one; the colour is written into the
			// shader property _OutlineColor of the shared material.
			if(state) Outline.SetColor("_OutlineColor", new Color(0.2f, 0.6f, 1.0f, 1.0f));
			else Outline.SetColor("_OutlineColor", new Color(0.9f, 0.1f, 0.1f, 1.0f));
		}
		
		public void Deselect()
		{
			// Destroys only the visual copy; Target stays set.
			if(Duplicate != null) Destroy(Duplicate);
		}
		public void Deselect(Structure structure)
		{
			// Only clears the selection if the given structure is the current target, so a stale
			// deselect from another building does nothing.
			if(structure == Target)
			{
				Target = null;
				Deselect();
			}
		}
		
		/* Demolish
		*/
		public void Demolish()
		{
			// A building already being destroyed is skipped, so it is not refunded or counted a
			// second time.
			if(Target.Destroying)
			{
				return;
			}
			
			Deselect();
			
			// The record is looked up by the scene object's key and type. If none is found, the
			// building is still demolished but no refund, job action or count change happens.
			Data data = GetStructure(Target.Key, Target.StructureType);
			if(data != null)
			{
				CityControl.Instance.Jobs.JobAction(Brivenex.City.Jobs.Type.DESTRUCTION, data.StructureType, 1);
				
				Target.Demolish();
				
				// The refund is half the record's Value, so a Value of 1000 returns 500. The same
				// amount is passed to both wallet overloads, the second one with the player's
				// position and a 1.75 upward offset.
				int value = Mathf.RoundToInt(data.Value / 2);
				CityControl.Instance.Wallet.AdjustWallet(value);
				CityControl.Instance.Wallet.AdjustWallet(Player.Player.Instance.transform.position, new Vector3(0, 1.75f, 0), value, true);
				stats_DemolishedCount ++;
				// Removal from the list comes last, after the refund and counters have used the
				// record.
				Remove(data);
			}
			else
			{
				Target.Demolish();
			}
		}
		/// <summary>
		/// Demolishes a specific structure without it being selected; the outline copy is only
		/// cleared when this structure is the current target.
		/// </summary>
		public void Demolish(Structure target)
		{
			if(target == null || target.Destroying)
			{
				return;
			}
			
			if(target == Target)
			{
				Deselect();
			}
			
			Data data = GetStructure(target.Key, target.StructureType);
			if(data != null)
			{
				CityControl.Instance.Jobs.JobAction(Brivenex.City.Jobs.Type.DESTRUCTION, data.StructureType, 1);
				
				target.Demolish();
				
				int value = Mathf.RoundToInt(data.Value / 2);
				CityControl.Instance.Wallet.AdjustWallet(value);
				CityControl.Instance.Wallet.AdjustWallet(Player.Player.Instance.transform.position, new Vector3(0, 1.75f, 0), value, true);
				stats_DemolishedCount ++;
				Remove(data);
				
				// This overload also reports the demolition to the Steam demolished count.
				if(SteamManager.Instance != null) SteamManager.Instance.update_Demolished_Count(1);
			}
			else
			{
				target.Demolish();
			}
		}
		
		/* Set Material
		*/
		public void SetOutline()
		{
			// Loads the outline material from Resources on first use only; later calls keep the
			// cached reference.
			if(Outline == null) Outline = Resources.Load("Tools/Materials/OutlineMaterial", typeof(Material)) as Material;
		}
		
		/* Revenue
		*/
		public void CollectRevenue()
		{
			// The latch is set before summing, so even a day with no structures counts as
			// collected until the re-arm hour.
			RevenueCollected = true;
			
			int value = 0;
			
			// Every record in every list adds its daily revenue, and null slots are skipped. For
			// example, three houses at 100 and one grocery at 40 add up to 340.
			for(int i=0; i<List_HOUSE.Count; i++)
			{
				if(List_HOUSE[i] != null) value += List_HOUSE[i].GetDailyRevenue();
			}
			
			for(int i=0; i<List_GROCERY_STORE.Count; i++)
			{
				if(List_GROCERY_STORE[i] != null) value += List_GROCERY_STORE[i].GetDailyRevenue();
			}
			
			for(int i=0; i<List_DEPARTMENT_STORE.Count; i++)
			{
				if(List_DEPARTMENT_STORE[i] != null) value += List_DEPARTMENT_STORE[i].GetDailyRevenue();
			}
			
			for(int i=0; i<List_POLICE_STATION.Count; i++)
			{
				if(List_POLICE_STATION[i] != null) value += List_POLICE_STATION[i].GetDailyRevenue();
			}
			
			for(int i=0; i<List_FIRE_STATION.Count; i++)
			{
				if(List_FIRE_STATION[i] != null) value += List_FIRE_STATION[i].GetDailyRevenue();
			}
			
			for(int i=0; i<List_HOSPITAL.Count; i++)
			{
				if(List_HOSPITAL[i] != null) value += List_HOSPITAL[i].GetDailyRevenue();
			}
			
			for(int i=0; i<List_RECYCLING.Count; i++)
			{
				if(List_RECYCLING[i] != null) value += List_RECYCLING[i].GetDailyRevenue();
			}
			
			for(int i=0; i<List_RESTAURANT.Count; i++)
			{
				if(List_RESTAURANT[i] != null) value += List_RESTAURANT[i].GetDailyRevenue();
			}
			
			for(int i=0; i<List_ENTERTAINMENT.Count; i++)
			{
				if(List_ENTERTAINMENT[i] != null) value += List_ENTERTAINMENT[i].GetDailyRevenue();
			}
			
			for(int i=0; i<List_SALON.Count; i++)
			{
				if(List_SALON[i] != null) value += List_SALON[i].GetDailyRevenue();
			}
			
			for(int i=0; i<List_SCHOOL.Count; i++)
			{
				if(List_SCHOOL[i] != null) value += List_SCHOOL[i].GetDailyRevenue();
			}
			
			for(int i=0; i<List_PARK.Count; i++)
			{
				if(List_PARK[i] != null) value += List_PARK[i].GetDailyRevenue();
			}
			
			// The sum is already an integer, so CeilToInt passes it through unchanged.
			CityControl.Instance.Wallet.AdjustWallet(Mathf.CeilToInt(value));
		}
		
		public void UpdateCityData()
		{
			int population = 0;
			float averageHappiness = 0;
			
			// Only houses count toward population. Happiness is summed per house and divided by
			// the total number of residents, not by the number of houses: houses with 2 and 3
			// residents and happiness values of 120 and 180 give 300 / 5 = 60.
			for(int i=0; i<List_HOUSE.Count; i++)
			{
				if(List_HOUSE[i] != null)
				{
					population += List_HOUSE[i].Residents.Count;
					averageHappiness += List_HOUSE[i].GetHappiness();
				}
			}
			
			stats_Population = population;
			// With no residents the average is set to 0, which avoids dividing by zero.
			if(population > 0)
			{
				stats_Happiness_Average = averageHappiness / population;
			}
			else
			{
				stats_Happiness_Average = 0;
			}
			
			CityControl.Instance.Jobs.JobAction(Brivenex.City.Jobs.Type.POPULATION, Brivenex.City.Jobs.Component.POPULATION_TOTAL, stats_Population);
			// The happiness sent to jobs is rounded and clamped to the range 0 to 100, while the
			// stored average itself is left unclamped.
			CityControl.Instance.Jobs.JobAction(Brivenex.City.Jobs.Type.POPULATION, Brivenex.City.Jobs.Component.POPULATION_HAPPINESS, Mathf.Clamp(Mathf.RoundToInt(stats_Happiness_Average), 0, 100));
			
			if(SteamManager.Instance != null)
			{
				SteamManager.Instance.CheckAchievement(Achievement.ACHIEVEMENT_HAPPYCAMPERS);
				SteamManager.Instance.CheckAchievement(Achievement.ACHIEVEMENT_THEYREMULTIPLYING);
			}
		}
		
		public void Remove(Data data)
		{
			// List.Remove takes out the first matching entry in the list for the record's type; if
			// the record is not there, the list is left unchanged.
			switch(data.StructureType)
			{
				case StructureType.HOUSE:
					List_HOUSE.Remove(data);
					break;
				case StructureType.GROCERY_STORE:
					List_GROCERY_STORE.Remove(data);
					break;
				case StructureType.DEPARTMENT_STORE:
					List_DEPARTMENT_STORE.Remove(data);
					break;
				case StructureType.POLICE_STATION:
					List_POLICE_STATION.Remove(data);
					break;
				case StructureType.FIRE_STATION:
					List_FIRE_STATION.Remove(data);
					break;
				case StructureType.HOSPITAL:
					List_HOSPITAL.Remove(data);
					break;
				case StructureType.RECYCLING_PLANT:
					List_RECYCLING.Remove(data);
					break;
				case StructureType.RESTAURANT:
					List_RESTAURANT.Remove(data);
					break;
				case StructureType.ENTERTAINMENT:
					List_ENTERTAINMENT.Remove(data);
					break;
				case StructureType.SALON:
					List_SALON.Remove(data);
					break;
				case StructureType.SCHOOL:
					List_SCHOOL.Remove(data);
					break;
				case StructureType.PARK:
					List_PARK.Remove(data);
					break;
			}
		}
		#endregion
	}
}

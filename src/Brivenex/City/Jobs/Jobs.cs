/*
 * Keeps the player's job progress: a rank, the keys of completed and tracked jobs that get saved,
 * and a runtime dictionary of job Data loaded from DataManager. The Status values in that
 * dictionary (1 tracked, 2 complete) are the working state. Game code reports actions through the
 * JobAction overloads, which fan a road, sidewalk, structure or item out into one or more
 * Component values and pass each one to JobComplete. JobComplete checks every unfinished job, pays
 * out and marks the matches, and raises the rank once no required job at or below the current rank
 * is left. Repopulate then rebuilds the saved key lists from the statuses, and static events let
 * other code react.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivenex.Items;
using Brivenex.Data;
using Brivenex.City;
using Brivenex.City.Structure;
using Brivenex.City.Traffic;
using DarkTonic.MasterAudio;

namespace Brivenex.City.Jobs
{
	[Serializable]
	public class Jobs
	{
	#region VARIABLES
		/// <summary>
		/// Current rank. JobComplete compares each required job's Rank against it, and RaiseRank
		/// increments it by one.
		/// </summary>
		[UnityEngine.SerializeField]
		public int Rank;
		/// <summary>
		/// Keys of jobs whose Status is complete. Repopulate rebuilds this list, and
		/// PopulateJobData reads it back to restore Status 2 after loading.
		/// </summary>
		[UnityEngine.SerializeField]
		public List<int> JobsComplete = new List<int>();
		/// <summary>
		/// Keys of jobs with Status 1, rebuilt by Repopulate. On load, PopulateJobData applies them
		/// after the completed keys, so a key found in both lists stays complete.
		/// </summary>
		[UnityEngine.SerializeField]
		public List<int> JobsTracked = new List<int>();

		/// <summary>
		/// Built from DataManager instead of being saved. JobComplete, TrackNewJobs and the two
		/// getters reload it when it is null or empty, and the two key lists above carry progress
		/// between sessions.
		/// </summary>
		[DoNotSerialize]
		public Dictionary<int, Data> JobsDictionary = new Dictionary<int, Data>();
	#endregion VARIABLES

		/// <summary>
		/// Static, so subscribers hear actions from every Jobs instance. It is raised only by
		/// JobAction(Type, Component, int), after the jobs have been checked.
		/// </summary>
		public delegate void JobActionEvent(Type type, Component component, int value);
		public static event JobActionEvent OnJobAction;

		public delegate void JobEvent(Data data);
		public static event JobEvent OnJobActionEvent;
		public static event JobEvent OnJobComplete;
		public static event JobEvent OnJobTrack;
		public static event JobEvent OnJobUntrack;

		public delegate void JobRankEvent();
		public static event JobRankEvent OnRankUp;
		/// <summary>
		/// OnJobTrackChange fires from Repopulate only when the size of either key list has
		/// changed.
		/// </summary>
		public static event JobRankEvent OnJobTrackChange;

	#region EVENTS
		/// <summary>
		/// Loads the dictionary only when it is empty, so an existing dictionary keeps its
		/// statuses. Saved keys that are missing from the dictionary are skipped.
		/// </summary>
		public void PopulateJobData()
		{
			if (JobsDictionary == null || JobsDictionary.Count <= 0)
			{
				JobsDictionary = DataManager.PopulateJobData();
			}
			for (int i = 0; i < JobsComplete.Count; i++)
			{
				Data data;
				if (JobsDictionary.TryGetValue(JobsComplete[i], out data))
				{
					data.Status = 2;
				}
			}
			for (int i = 0; i < JobsTracked.Count; i++)
			{
				Data data;
				if (JobsDictionary.TryGetValue(JobsTracked[i], out data))
				{
					// Completed keys were applied first, and this check stops a tracked key from
					// turning a completed job back to Status 1.
					if (data.Status != 2)
					{
						data.Status = 1;
					}
				}
			}
		}

		/// <summary>
		/// Reports a road piece. One action counts toward the any-infrastructure component, the
		/// road component, and either the intersection or the piece component, so a single
		/// placement can finish jobs of all three kinds. A null piece reports nothing.
		/// </summary>
		public void JobAction(Type type, Brivenex.City.Infrastructure.Road.Piece piece, int value = 1)
		{
			if (piece == null)
			{
				return;
			}

			JobComplete(type, Component.INFRASTRUCTURE_ANY, value);
			JobComplete(type, Component.INFRASTRUCTURE_ROAD, value);
			if (piece.Intersection)
			{
				JobComplete(type, Component.INFRASTRUCTURE_ROAD_INTERSECTION, value);
			}
			else
			{
				JobComplete(type, Component.INFRASTRUCTURE_ROAD_PIECE, value);
			}
		}

		/// <summary>
		/// Counts one action toward both the any-infrastructure and the sidewalk components; a null
		/// piece reports nothing.
		/// </summary>
		public void JobAction(Type type, Brivenex.City.Infrastructure.Sidewalk.Piece piece, int value = 1)
		{
			if (piece == null)
			{
				return;
			}

			JobComplete(type, Component.INFRASTRUCTURE_ANY, value);
			JobComplete(type, Component.INFRASTRUCTURE_SIDEWALK, value);
		}

		/// <summary>
		/// STRUCTURE_ANY goes straight to JobComplete, while the specific type goes through
		/// JobAction(Type, Component), so only the specific component raises OnJobAction. Structure
		/// types without a case report only STRUCTURE_ANY.
		/// </summary>
		public void JobAction(Type type, Brivenex.City.Structure.StructureType structureType, int value = 1)
		{
			JobComplete(type, Component.STRUCTURE_ANY, value);
			switch (structureType)
			{
				case Brivenex.City.Structure.StructureType.HOUSE:
					JobAction(type, Component.STRUCTURE_HOUSE, value);
					break;
				case Brivenex.City.Structure.StructureType.GROCERY_STORE:
					JobAction(type, Component.STRUCTURE_GROCERY_STORE, value);
					break;
				case Brivenex.City.Structure.StructureType.DEPARTMENT_STORE:
					JobAction(type, Component.STRUCTURE_DEPARTMENT_STORE, value);
					break;
				case Brivenex.City.Structure.StructureType.POLICE_STATION:
					JobAction(type, Component.STRUCTURE_POLICE_STATION, value);
					// Constructing one of these four service buildings also adds the matching
					// vehicle type to the traffic spawn list; other action types do not.
					if (type == Type.CONSTRUCTION)
					{
						CityControl.Instance.Traffic.AddToSpawnList(VehicleType.POLICE);
					}
					break;
				case Brivenex.City.Structure.StructureType.FIRE_STATION:
					JobAction(type, Component.STRUCTURE_FIRE_STATION, value);
					if (type == Type.CONSTRUCTION)
					{
						CityControl.Instance.Traffic.AddToSpawnList(VehicleType.FIRETRUCK);
					}
					break;
				case Brivenex.City.Structure.StructureType.HOSPITAL:
					JobAction(type, Component.STRUCTURE_HOSPITAL, value);
					if (type == Type.CONSTRUCTION)
					{
						CityControl.Instance.Traffic.AddToSpawnList(VehicleType.AMBULANCE);
					}
					break;
				case Brivenex.City.Structure.StructureType.RECYCLING_PLANT:
					JobAction(type, Component.STRUCTURE_RECYCLING_PLANT, value);
					if (type == Type.CONSTRUCTION)
					{
						CityControl.Instance.Traffic.AddToSpawnList(VehicleType.GARBAGE);
					}
					break;
				case Brivenex.City.Structure.StructureType.RESTAURANT:
					JobAction(type, Component.STRUCTURE_RESTAURANT, value);
					break;
				case Brivenex.City.Structure.StructureType.ENTERTAINMENT:
					JobAction(type, Component.STRUCTURE_ENTERTAINMENT, value);
					break;
				case Brivenex.City.Structure.StructureType.SALON:
					JobAction(type, Component.STRUCTURE_SALON, value);
					break;
				case Brivenex.City.Structure.StructureType.SCHOOL:
					JobAction(type, Component.STRUCTURE_SCHOOL, value);
					break;
				case Brivenex.City.Structure.StructureType.PARK:
					JobAction(type, Component.STRUCTURE_PARK, value);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Reports an item: DECORATION_ANY always, then a component chosen by ItemType.
		/// Building-part types such as doors, walls or roofing stop after DECORATION_ANY, and a
		/// null item reports nothing.
		/// </summary>
		public void JobAction(Type type, Brivenex.Items.Data data, int value = 1)
		{
			if (data == null)
			{
				return;
			}

			JobComplete(type, Component.DECORATION_ANY, value);
			switch (data.ItemType)
			{
				case Brivenex.Items.ItemType.NATURE:
					JobComplete(type, Component.DECORATION_NATURE, value);
					// Nature items add a second, narrower component when Removal is 2 or 3; any
					// other Removal value adds none.
					if (data.Removal == 2)
					{
						JobComplete(type, Component.DECORATION_NATURE_AXE, value);
					}
					else if (data.Removal == 3)
					{
						JobComplete(type, Component.DECORATION_NATURE_PICKAXE, value);
					}
					break;
				case Brivenex.Items.ItemType.TOWN_ITEM:
					JobComplete(type, Component.DECORATION_TOWN_ITEM, value);
					// Only the item with this exact key, when constructed, adds mail vehicles to
					// the traffic spawn list.
					if (type == Type.CONSTRUCTION && data.Key == 200010)
					{
						CityControl.Instance.Traffic.AddToSpawnList(VehicleType.MAIL);
					}
					break;
				case Brivenex.Items.ItemType.LIGHT:
					JobComplete(type, Component.DECORATION_TOWN_LIGHT, value);
					break;
				case Brivenex.Items.ItemType.TRAFFIC:
					JobComplete(type, Component.DECORATION_TRAFFIC_CONTROL, value);
					break;
				case Brivenex.Items.ItemType.DOORS:
					break;
				case Brivenex.Items.ItemType.WINDOWS:
					break;
				case Brivenex.Items.ItemType.STAIRS:
					break;
				case Brivenex.Items.ItemType.WALL_LIGHT:
					break;
				case Brivenex.Items.ItemType.WALL_ITEM:
					break;
				case Brivenex.Items.ItemType.FLOORING:
					break;
				case Brivenex.Items.ItemType.WALLS:
					break;
				case Brivenex.Items.ItemType.ROOFING:
					break;
				case Brivenex.Items.ItemType.DORMERS:
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Jobs are updated before the event is raised, so OnJobAction listeners already see any
		/// completion or rank change this action caused.
		/// </summary>
		public void JobAction(Type type, Component component, int value = 1)
		{
		 	JobComplete(type, component, value);
			if (OnJobAction != null)
				OnJobAction.Invoke(type, component, value);
		}

		/// <summary>
		/// Raises OnJobActionEvent only; it neither checks nor changes any job.
		/// </summary>
		public void JobAction(Data data)
		{
			if (OnJobActionEvent != null)
				OnJobActionEvent.Invoke(data);
		}

		/// <summary>
		/// Pays the job's Reward_Funds; the second wallet call also passes the player's position
		/// with a 1.75-unit offset on y. It then plays the notification sound, raises OnJobComplete
		/// and calls Repopulate so the key lists include this job. The caller must set Status
		/// first, because Repopulate reads it.
		/// </summary>
		public void JobComplete(Data data)
		{
			CityControl.Instance.Wallet.AdjustWallet(data.Reward_Funds);
			CityControl.Instance.Wallet.AdjustWallet(Player.Player.Instance.transform.position, new UnityEngine.Vector3(0.0f, 1.75f, 0.0f), data.Reward_Funds, true);
			MasterAudio.PlaySoundAndForget("Notification");
			if (OnJobComplete != null)
				OnJobComplete.Invoke(data);
			Repopulate();
		}

		/// <summary>
		/// Walks every job once. Each unfinished job whose Check accepts the action is marked 2 and
		/// paid through JobComplete(Data). In the same pass, any required, unfinished job with Rank
		/// at or below the current Rank blocks promotion. Example: at Rank 2, with the required
		/// rank 1 and 2 jobs done and a required rank 3 job open, the rank 3 job does not block, so
		/// Rank becomes 3.
		/// </summary>
		public void JobComplete(Type type, Component component, int value)
		{
			if (JobsDictionary == null || JobsDictionary.Count <= 0)
			{
				PopulateJobData();
			}
			// Starts true, so even an action that matches no job promotes when nothing blocks.
			// RaiseRank runs at most once per call.
			bool success = true;
			foreach (KeyValuePair<int, Brivenex.City.Jobs.Data> job in JobsDictionary)
			{
				if (!job.Value.IsComplete() && job.Value.Check(type, component, value))
				{
					job.Value.Status = 2;
					JobComplete(job.Value);
				}
				// Checked after the completion step, so a job finished by this very action no
				// longer blocks.
				if (job.Value.Required && !job.Value.IsComplete())
				{
					if (job.Value.Rank <= Rank)
					{
						success = false;
					}
				}
			}

			if (success)
			{
				RaiseRank();
			}
		}

		/// <summary>
		/// Rebuilds both key lists from the statuses. Complete jobs go to JobsComplete, jobs with
		/// Status 1 go to JobsTracked, and all others go to neither. The event compares only
		/// counts, so untracking one job and tracking another between calls leaves it silent.
		/// </summary>
		public void Repopulate()
		{
			int initalTracked = JobsTracked.Count;
			int initalComplete = JobsComplete.Count;
			JobsTracked.Clear();
			JobsComplete.Clear();
			foreach (KeyValuePair<int, Brivenex.City.Jobs.Data> job in JobsDictionary)
			{
				if (job.Value.IsComplete())
				{
					JobsComplete.Add(job.Key);
				}
				else if (job.Value.Status == 1)
				{
					JobsTracked.Add(job.Key);
				}
			}
			if (OnJobTrackChange != null)
			{
				if (initalTracked != JobsTracked.Count || initalComplete != JobsComplete.Count)
				{
					OnJobTrackChange.Invoke();
				}
			}
		}

		/// <summary>
		/// Marks every unfinished job of exactly this rank as tracked and leaves jobs of other
		/// ranks alone, then refreshes the key lists.
		/// </summary>
		public void TrackNewJobs(int rank)
		{
			if (JobsDictionary == null || JobsDictionary.Count <= 0)
			{
				PopulateJobData();
			}

			foreach (KeyValuePair<int, Brivenex.City.Jobs.Data> job in JobsDictionary)
			{
				if (!job.Value.IsComplete() && job.Value.Rank == rank)
				{
					job.Value.Status = 1;
				}
			}
			Repopulate();
		}

		/// <summary>
		/// Changes no Status itself. The lists that Repopulate builds reflect whatever Status the
		/// job has after the OnJobTrack handlers return.
		/// </summary>
		public void Track(Data data)
		{
			if (OnJobTrack != null)
				OnJobTrack.Invoke(data);
			Repopulate();
		}

		/// <summary>
		/// Follows the same pattern as Track, but raises OnJobUntrack.
		/// </summary>
		public void Untrack(Data data)
		{
			if (OnJobUntrack != null)
				OnJobUntrack.Invoke(data);
			Repopulate();
		}

		/// <summary>
		/// Increments Rank and tracks the new rank's jobs when the game setting asks for it. It
		/// then spawns the rank-up particle at the player when the resource loads, plays the sound
		/// and raises OnRankUp. Game data is saved last, so the save includes the new rank and the
		/// updated key lists.
		/// </summary>
		public void RaiseRank()
		{
			Rank++;
			if (DataManager.GameSettings.TrackNewJobs)
			{
				TrackNewJobs(Rank);
			}

			UnityEngine.GameObject particleObject = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Spawning/Particles/Particle_RankUp", typeof(UnityEngine.GameObject))) as UnityEngine.GameObject;
			if (particleObject != null) {
				particleObject.transform.position = Player.Player.Instance.transform.position;
			}

			MasterAudio.PlaySoundAndForget("RankUp");
			if (OnRankUp != null)
				OnRankUp.Invoke();
			DataManager.GameData.SetData();
		}
	#endregion EVENTS

	#region METHODS
		/// <summary>
		/// Returns the display label for a component; any component without a case gets the error
		/// string.
		/// </summary>
		public string translate_Component(Component component)
		{
			switch (component)
			{
				case Component.STRUCTURE_ANY: 						return "Any Structure";
				case Component.STRUCTURE_HOUSE: 					return "House";
				case Component.STRUCTURE_GROCERY_STORE: 			return "Grocery Store";
				case Component.STRUCTURE_DEPARTMENT_STORE: 			return "Department Store";
				case Component.STRUCTURE_POLICE_STATION: 			return "Police Station";
				case Component.STRUCTURE_FIRE_STATION: 				return "Fire Station";
				case Component.STRUCTURE_HOSPITAL: 					return "Hospital";
				case Component.STRUCTURE_RECYCLING_PLANT: 			return "Recycling Plant";
				case Component.STRUCTURE_RESTAURANT: 				return "Restaurant";
				case Component.STRUCTURE_ENTERTAINMENT: 			return "Entertainment Structure";
				case Component.STRUCTURE_SALON: 					return "Salon";
				case Component.STRUCTURE_SCHOOL: 					return "School House";
				case Component.STRUCTURE_PARK: 						return "Park";
				case Component.STRUCTURE_STORIES: 					return "Any Structure with";
				case Component.STRUCTURE_VALUE: 					return "Any Structure of value";

				case Component.INFRASTRUCTURE_ANY: 					return "Road or Sidewalk";
				case Component.INFRASTRUCTURE_SIDEWALK: 			return "Sidewalk";
				case Component.INFRASTRUCTURE_ROAD: 				return "Road";
				case Component.INFRASTRUCTURE_ROAD_PIECE: 			return "Road - Piece";
				case Component.INFRASTRUCTURE_ROAD_INTERSECTION: 	return "Road - Intersection/Turn";

				case Component.DECORATION_ANY:						return "Any Item";
				case Component.DECORATION_NATURE: 					return "Nature Item";
				case Component.DECORATION_NATURE_AXE: 				return "Foliage Items";
				case Component.DECORATION_NATURE_PICKAXE: 			return "Stone Items";
				case Component.DECORATION_TOWN_ITEM: 				return "Town Item";
				case Component.DECORATION_TOWN_LIGHT: 				return "Town Light Item";
				case Component.DECORATION_TRAFFIC_CONTROL: 			return "Traffic Control Item";

				case Component.POPULATION_COUNT: 					return "Population Count";
				case Component.POPULATION_TOTAL: 					return "Population Total";
				case Component.POPULATION_HAPPINESS: 				return "Population Happiness";

				case Component.CUSTOMIZATION_BUILDTEAM_LEVEL_INCREASE:	return "Increase a BuildTeam Member's level";
				case Component.CUSTOMIZATION_BUILDTEAM_LEVEL_VALUE:	return "Level a BuildTeam Member to";
				case Component.CUSTOMIZATION_CHARACTER: 			return "Customize your Character";

				case Component.TERRAFORM_DIG: 						return "Dig";
				case Component.TERRAFORM_RAISE: 					return "Raise";
				case Component.TERRAFORM_REPLACE: 					return "Replace";

				case Component.SUMMON_TRAILER: 						return "Summon the Trailer";
			}
			return "ERROR: Unkown Component";
		}

		/// <summary>
		/// Returns the verb shown for an action type. NONE, POPULATION, CUSTOMIZATION and
		/// MISCELLANEOUS return an empty string, and unlisted values get the error string.
		/// </summary>
		public string translate_Type(Type type)
		{
			switch (type)
			{
				case Type.NONE: 		return string.Empty;
				case Type.CONSTRUCTION: return "Construct";
				case Type.DESTRUCTION:	return "Destroy";
				case Type.TERRAFORM: 	return "Terraform";
				case Type.POPULATION:	return string.Empty;
				case Type.CUSTOMIZATION:return string.Empty;
				case Type.MISCELLANEOUS:return string.Empty;
			}
			return "ERROR: Unkown Type";
		}
		
		/// <summary>
		/// Loads the jobs if needed and returns a new array in dictionary enumeration order.
		/// </summary>
		public Data[] GetJobsData()
		{
			if (JobsDictionary == null || JobsDictionary.Count <= 0)
			{
				PopulateJobData();
			}
			return JobsDictionary.Values.ToArray();
		}

		/// <summary>
		/// Selects Status 1 jobs straight from the dictionary rather than from JobsTracked, so the
		/// result reflects a status change even before Repopulate runs.
		/// </summary>
		public Data[] GetTrackedJobs()
		{
			if (JobsDictionary == null || JobsDictionary.Count <= 0)
			{
				PopulateJobData();
			}
			List<Data> jobs = new List<Data>();
			foreach (KeyValuePair<int, Brivenex.City.Jobs.Data> job in JobsDictionary)
			{
				if (job.Value.Status == 1)
				{
					jobs.Add(job.Value);
				}
			}
			return jobs.ToArray();
		}
	#endregion METHODS
	}
}

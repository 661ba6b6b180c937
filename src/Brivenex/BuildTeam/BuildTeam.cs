using System;
using System.Collections.Generic;

using UnityEngine;

using Brivenex.City;


namespace Brivenex.BuildTeam
{
	/// <summary>
	/// Holds one serialized list of Data per builder type. Initialize numbers keys from 0 within
	/// each list, so a lookup needs both type and key.
	/// </summary>
	[Serializable]
	public class BuildTeam
	{
		[SerializeField]
		public Transform Container;

		[SerializeField]
		public List<Data> StructureBuilders 		= new List<Data>();

		[SerializeField]
		public List<Data> RoadBuilders 				= new List<Data>();

		[SerializeField]
		public List<Data> SidewalkBuilders 			= new List<Data>();

		[SerializeField]
		public List<Data> InfrastructureBuilders 	= new List<Data>();

		[SerializeField]
		public List<Data> BuildanautBuilders 		= new List<Data>();

		public BuildTeam() { }



		/////////////////////////////////////////////////////////////////////////
		// Initialize( ) - Parse all the builder and store in their lists
		////////////////////////////////////////////////////////////////////////
		public void Initialize()
		{
			// Each list is filled only when empty, so crews already in the serialized lists are
			// kept. Defaults are 4 structure and 2 road builders, plus 1 each of sidewalk,
			// infrastructure and buildanaut.
			Data newData;

			//BUILDERS

			//STRUCTURES
			if(StructureBuilders.Count <= 0)
			{
				newData = new Data();
				newData.Initialize(BuilderType.STRUCTURE,0, "Structure Builder 0");
				StructureBuilders.Add(newData);

				newData = new Data();
				newData.Initialize(BuilderType.STRUCTURE,1, "Structure Builder 1");
				StructureBuilders.Add(newData);

				newData = new Data();
				newData.Initialize(BuilderType.STRUCTURE,2, "Structure Builder 2");
				StructureBuilders.Add(newData);

				newData = new Data();
				newData.Initialize(BuilderType.STRUCTURE,3, "Structure Builder 3");
				StructureBuilders.Add(newData);
			}

			//ROADS
			if(RoadBuilders.Count <= 0)
			{
				newData = new Data();
				newData.Initialize(BuilderType.ROAD, 0, "Road Builder 0");
				RoadBuilders.Add(newData);

				newData = new Data();
				newData.Initialize(BuilderType.ROAD, 1, "Road Builder 1");
				RoadBuilders.Add(newData);
			}

			//SIDEWALKS
			if(SidewalkBuilders.Count <= 0)
			{
				newData = new Data();
				newData.Initialize(BuilderType.SIDEWALK, 0, "Sidewalk Builder 0");
				SidewalkBuilders.Add(newData);
			}

			//INFRASTRUCTURES
			if(InfrastructureBuilders.Count <= 0)
			{
				newData = new Data();
				newData.Initialize(BuilderType.INFRASTRUCTURE, 0, "Infrastructure Builder 0");
				InfrastructureBuilders.Add(newData);
			}

			//BRIVENEX
			if(BuildanautBuilders.Count <= 0)
			{
				newData = new Data();
				newData.Initialize(BuilderType.BUILDANAUT, 0, "Buildanaut Builder 0");
				BuildanautBuilders.Add(newData);
			}
		}


		/////////////////////////////////////////////////////////////////////////
		// Construct ( ) - Start Constructing New Data
		/////////////////////////////////////////////////////////////////////////
		public void Construct(BuilderType type, int length)
		{
			// Only idle builders are gathered (state 1), in priority order: the job's own crew
			// first, then infrastructure for roads and sidewalks, then brivenex. Any other type
			// leaves the pool empty and nothing is built.
			List<Data> temp = new List<Data>();

			//Get and Spawn Builder if not already
			if(type == BuilderType.STRUCTURE)
			{
				temp.AddRange(GetType(BuilderType.STRUCTURE, 1));
				temp.AddRange(GetType(BuilderType.BUILDANAUT, 1));
			}
			else if(type == BuilderType.ROAD)
			{
				//Grab builder and make active
				temp.AddRange(GetType(BuilderType.ROAD, 1));
				temp.AddRange(GetType(BuilderType.INFRASTRUCTURE, 1));
				temp.AddRange(GetType(BuilderType.BUILDANAUT, 1));
			}
			else if(type == BuilderType.SIDEWALK)
			{
				//Grab builder and make active
				temp.AddRange(GetType(BuilderType.SIDEWALK, 1));
				temp.AddRange(GetType(BuilderType.INFRASTRUCTURE, 1));
				temp.AddRange(GetType(BuilderType.BUILDANAUT, 1));
			}


			//Give the Action to each container
			if(temp.Count > 0)
			{
				Data data;
				// Example: ROAD with length 2 and both road builders idle sends those two and
				// returns before infrastructure or brivenex are reached. With fewer idle
				// builders than length, every one is sent and the loop ends when the pool runs
				// out.
				while(temp.Count > 0)
				{
					//Grab the top one
					data = temp[0];
						temp.RemoveAt(0);

					//Make Sure exists and not active already
					if(data != null && !data.IsActive)
					{
						//Activate
						data.Spawn();

						//Assign build in Construction System in City
						CityControl.Instance.Construction.SetNextAction( data );

						//Lower the amount left to build
						length--;
					}

					//Check if end of amount to build
					if(length <= 0)
						return;
				}
			}
		}


		////////////////////////////////////////////////////////////////////////
		// GetType( ) - get all types of builders, state is 1 to only get deactive, 2 get only active, 0 deactive and active.
		///////////////////////////////////////////////////////////////////////
		private Data[] GetType(BuilderType type, byte state)
		{
			// Any state other than 1 or 2, including 0, returns every builder and also spawns the
			// inactive ones, so this is not a read-only query. A type outside the switch gives an
			// empty array.
			List<Data> list = new List<Data>();

			switch(type)
			{
				case BuilderType.STRUCTURE:
					for(int i=0; i < this.StructureBuilders.Count; i++)
					{
						if(state == 1)//Get only deactive
						{
							if(!this.StructureBuilders[i].IsActive)
							{
								list.Add(this.StructureBuilders[i]);
							}
						}
						else if(state == 2)//Get only Active
						{
							if(this.StructureBuilders[i].IsActive)
							{
								list.Add(this.StructureBuilders[i]);
							}
						}
						else //Get Both
						{
							//Spawn if deactive
							if(!this.StructureBuilders[i].IsActive)
								this.StructureBuilders[i].Spawn();

							list.Add(this.StructureBuilders[i]);
						}
					}
					break;

				case BuilderType.ROAD:
					for(int i=0; i < this.RoadBuilders.Count; i++)
					{
						if(state == 1)//Get only deactive
						{
							if(!this.RoadBuilders[i].IsActive)
							{
								list.Add(this.RoadBuilders[i]);
							}
						}
						else if(state == 2)//Get only Active
						{
							if(this.RoadBuilders[i].IsActive)
							{
								list.Add(this.RoadBuilders[i]);
							}
						}
						else //Get Both
						{
							//Spawn if deactive
							if(!this.RoadBuilders[i].IsActive)
								this.RoadBuilders[i].Spawn();

							list.Add(this.RoadBuilders[i]);
						}
					}
					break;

				case BuilderType.SIDEWALK:
					for(int i=0; i < this.SidewalkBuilders.Count; i++)
					{
						if(state == 1)//Get only deactive
						{
							if(!this.SidewalkBuilders[i].IsActive)
							{
								list.Add(this.SidewalkBuilders[i]);
							}
						}
						else if(state == 2)//Get only Active
						{
							if(this.SidewalkBuilders[i].IsActive)
							{
								list.Add(this.SidewalkBuilders[i]);
							}
						}
						else //Get Both
						{
							//Spawn if deactive
							if(!this.SidewalkBuilders[i].IsActive)
								this.SidewalkBuilders[i].Spawn();

							list.Add(this.SidewalkBuilders[i]);
						}
					}
					break;

				case BuilderType.INFRASTRUCTURE:
					for(int i=0; i < this.InfrastructureBuilders.Count; i++)
					{
						if(state == 1)//Get only deactive
						{
							if(!this.InfrastructureBuilders[i].IsActive)
							{
								list.Add(this.InfrastructureBuilders[i]);
							}
						}
						else if(state == 2)//Get only Active
						{
							if(this.InfrastructureBuilders[i].IsActive)
							{
								list.Add(this.InfrastructureBuilders[i]);
							}
						}
						else //Get Both
						{
							//Spawn if deactive
							if(!this.InfrastructureBuilders[i].IsActive)
								this.InfrastructureBuilders[i].Spawn();

							list.Add(this.InfrastructureBuilders[i]);
						}
					}
					break;

				case BuilderType.BUILDANAUT:
					for(int i=0; i < this.BuildanautBuilders.Count; i++)
					{
						if(state == 1)//Get only deactive
						{
							if(!this.BuildanautBuilders[i].IsActive)
							{
								list.Add(this.BuildanautBuilders[i]);
							}
						}
						else if(state == 2)//Get only Active
						{
							if(this.BuildanautBuilders[i].IsActive)
							{
								list.Add(this.BuildanautBuilders[i]);
							}
						}
						else //Get Both
						{
							//Spawn if deactive
							if(!this.BuildanautBuilders[i].IsActive)
								this.BuildanautBuilders[i].Spawn();

							list.Add(this.BuildanautBuilders[i]);
						}
					}
					break;
			}

			return list.ToArray();
		}

		//////////////////////////////////////////////////////////////////////////
		// GetData( ) - Get data struct by type and key
		/////////////////////////////////////////////////////////////////////////
		public Data GetData(BuilderType type, int key)
		{
			// Returns the first entry with a matching Key, so a later duplicate is never found.
			// Returns null when nothing matches or the type is not handled.
			switch(type)
			{
				case BuilderType.STRUCTURE:
					for(int i =0; i < this.StructureBuilders.Count; i++)
						if(this.StructureBuilders[i].Key == key)
							return this.StructureBuilders[i];
					break;

				case BuilderType.ROAD:
					for(int i =0; i < this.RoadBuilders.Count; i++)
						if(this.RoadBuilders[i].Key == key)
							return this.RoadBuilders[i];
					break;

				case BuilderType.SIDEWALK:
					for(int i =0; i < this.SidewalkBuilders.Count; i++)
						if(this.SidewalkBuilders[i].Key == key)
							return this.SidewalkBuilders[i];
					break;

				case BuilderType.INFRASTRUCTURE:
					for(int i =0; i < this.InfrastructureBuilders.Count; i++)
						if(this.InfrastructureBuilders[i].Key == key)
							return this.InfrastructureBuilders[i];
					break;

				case BuilderType.BUILDANAUT:
					for(int i =0; i < this.BuildanautBuilders.Count; i++)
						if(this.BuildanautBuilders[i].Key == key)
							return this.BuildanautBuilders[i];
					break;
			}

			return null;
		}
		public Data[] GetData()
		{
		// Flattened in sidewalk, road, infrastructure, structure, buildanaut order, not field
		// order. The array is new, but its entries are the same Data references as in the lists.
		List<Data> data = new List<Data>();

		for(int i =0; i < this.SidewalkBuilders.Count; i++)
			data.Add(this.SidewalkBuilders[i]);

		for(int i =0; i < this.RoadBuilders.Count; i++)
				data.Add(this.RoadBuilders[i]);

		for(int i =0; i < this.InfrastructureBuilders.Count; i++)
				data.Add(this.InfrastructureBuilders[i]);

		for(int i =0; i < this.StructureBuilders.Count; i++)
				data.Add(this.StructureBuilders[i]);

		for(int i =0; i < this.BuildanautBuilders.Count; i++)
			data.Add(this.BuildanautBuilders[i]);

			return data.ToArray();
		}


		/////////////////////////////////////////////////////////////////////////
		// HasFrame_Road / Sidewalk - check if any of th builders have those sections
		/////////////////////////////////////////////////////////////////////////
		public bool HasFrame_Road(int sectionKey, int pieceKey)
		{
			// Only the crews that Construct sends to road jobs are searched: road, infrastructure
			// and buildanaut. Structure and sidewalk builders are never checked.
			for(int i=0; i < this.RoadBuilders.Count; i++)
				if(this.RoadBuilders[i].HasFrame_Road(sectionKey, pieceKey))
					return true;

			for(int i=0; i < this.InfrastructureBuilders.Count; i++)
				if(this.InfrastructureBuilders[i].HasFrame_Road(sectionKey, pieceKey))
					return true;

			for(int i=0; i < this.BuildanautBuilders.Count; i++)
				if(this.BuildanautBuilders[i].HasFrame_Road(sectionKey, pieceKey))
					return true;

			return false;
		}
		public bool HasFrame_Sidewalk(int sectionKey, int pieceKey)
		{
			// Searches the crews Construct sends to sidewalk jobs: sidewalk, infrastructure and
			// buildanaut. Road and structure builders are skipped.
			for(int i=0; i < this.SidewalkBuilders.Count; i++)
				if(this.SidewalkBuilders[i].HasFrame_Sidewalk(sectionKey, pieceKey))
					return true;

			for(int i=0; i < this.InfrastructureBuilders.Count; i++)
				if(this.InfrastructureBuilders[i].HasFrame_Sidewalk(sectionKey, pieceKey))
					return true;

			for(int i=0; i < this.BuildanautBuilders.Count; i++)
				if(this.BuildanautBuilders[i].HasFrame_Sidewalk(sectionKey, pieceKey))
					return true;

			return false;
		}


		////////////////////////////////////////////////////////////////////////
		// CountActive / Inactive - count the number of builder either active or iactive.
		///////////////////////////////////////////////////////////////////////
		private int CountActive(BuilderType type)
		{
			// The entry's own Type must also match, so a Data put in the wrong list is counted
			// neither here nor under its own type.
			int total = 0;

			switch(type)
			{
				case BuilderType.STRUCTURE:
					for(int i=0; i < this.StructureBuilders.Count; i++)
						if(this.StructureBuilders[i].Type == type && this.StructureBuilders[i].IsActive)
							total++;
					break;
				case BuilderType.ROAD:
					for(int i=0; i < this.RoadBuilders.Count; i++)
						if(this.RoadBuilders[i].Type == type && this.RoadBuilders[i].IsActive)
							total++;
					break;
				case BuilderType.SIDEWALK:
					for(int i=0; i < this.SidewalkBuilders.Count; i++)
						if(this.SidewalkBuilders[i].Type == type && this.SidewalkBuilders[i].IsActive)
							total++;
					break;
				case BuilderType.INFRASTRUCTURE:
					for(int i=0; i < this.InfrastructureBuilders.Count; i++)
						if(this.InfrastructureBuilders[i].Type == type && this.InfrastructureBuilders[i].IsActive)
							total++;
					break;
				case BuilderType.BUILDANAUT:
					for(int i=0; i < this.BuildanautBuilders.Count; i++)
						if(this.BuildanautBuilders[i].Type == type && this.BuildanautBuilders[i].IsActive)
							total++;
					break;
			}

			return total;
		}
		private int CountInactive(BuilderType type)
		{
			// Same rule as CountActive, counting inactive entries whose own Type matches.
			int total = 0;

			switch(type)
			{
				case BuilderType.STRUCTURE:
					for(int i=0; i < this.StructureBuilders.Count; i++)
						if(this.StructureBuilders[i].Type == type && !this.StructureBuilders[i].IsActive)
							total++;
					break;
				case BuilderType.ROAD:
					for(int i=0; i < this.RoadBuilders.Count; i++)
						if(this.RoadBuilders[i].Type == type && !this.RoadBuilders[i].IsActive)
							total++;
					break;
				case BuilderType.SIDEWALK:
					for(int i=0; i < this.SidewalkBuilders.Count; i++)
						if(this.SidewalkBuilders[i].Type == type && !this.SidewalkBuilders[i].IsActive)
							total++;
					break;
				case BuilderType.INFRASTRUCTURE:
					for(int i=0; i < this.InfrastructureBuilders.Count; i++)
						if(this.InfrastructureBuilders[i].Type == type && !this.InfrastructureBuilders[i].IsActive)
							total++;
					break;
				case BuilderType.BUILDANAUT:
					for(int i=0; i < this.BuildanautBuilders.Count; i++)
						if(this.BuildanautBuilders[i].Type == type && !this.BuildanautBuilders[i].IsActive)
							total++;
					break;
			}

			return total;
		}
	}

}

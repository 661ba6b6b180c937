/*
 * Builds and manages one placed city structure from its saved Data: DrawStructure instantiates its
 * items, staircases, wall meshes and roof meshes as children, and DrawItems and DrawRoof redo the
 * item and roof parts on their own. Demolish deactivates active residents, then walks any visitors
 * out one at a time before the object is destroyed and the city data is refreshed. Select and
 * SetDeselected work as a timed pair, so a structure stays selected only while Select keeps being
 * called. Selection and deselection are passed on to CityControl's StructureControl.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Brivenex.Mesh;
using Brivenex.Items;
using Brivenex.Items.Staircase;


namespace Brivenex.City.Structure
{
	public class Structure : MonoBehaviour 
	{
		[SerializeField] public int Key;
		
		/// <summary>
		/// Source for every draw and demolish step; DrawStructure logs and returns when it is null.
		/// </summary>
		[SerializeField] public Data Data;
		/// <summary>
		/// Filled by DrawStructure, one entry per Data.MeshData element.
		/// </summary>
		[DoNotSerialize] public List<Brivenex.Mesh.Mesh> StructureMeshes = new List<Mesh.Mesh>();

		[DoNotSerialize] public List<GameObject> RoofMesh = new List<GameObject>();
		
		[SerializeField] public StructureType StructureType;
		
		/// <summary>
		/// Guard set on the first Demolish call so later calls do nothing while an evacuation is
		/// running.
		/// </summary>
		[SerializeField] public bool Destroying;
		[SerializeField] public bool Selected;
		
		/// <summary>
		/// Only stores the values; nothing is drawn until DrawStructure is called.
		/// </summary>
		public void Initialize(int key, Data data, StructureType structureType)
		{
			Key = key;
			Data = data;
			StructureType = structureType;
		}
		
		public void Demolish()
		{
			if(!Destroying)
			{
				Destroying = true;
				
				foreach(var resident in Data.Residents)
				{
					if(resident.IsActive && resident.Pedestrian != null)
                    {
						resident.Pedestrian.Deactivate(false);
					}
				}

				// With visitors inside, destruction waits for the Evacuate coroutine; otherwise it
				// happens at once.
				if(Data.Visitors.Count > 0)
                {
					RadicalRoutineExtensions.StartExtendedCoroutine(gameObject, Evacuate());
				}
                else
                {
					Destroy();
				}
			}
		}

		/// <summary>
		/// Saving stays blocked for the whole evacuation and is allowed again just before Destroy.
		/// With three inactive visitors, the structure waits 4.5 seconds in total, 1.5 seconds
		/// after each one leaves.
		/// </summary>
		IEnumerator Evacuate()
        {
			GameManager.Instance.BlockSave();
			while(Data.Visitors.Count > 0)
            {
				// Inactive visitors are spawned at the path start and sent out through the door
				// path. Active ones are dropped from the list with no delay and no spawn.
				if(!Data.Visitors[0].IsActive)
                {
					Data.Visitors[0].Spawn(Data.Visitors[0], Data.GetPathStart(), Data.GetPathEnd());
					Data.Visitors[0].Pedestrian.ExitStructure(Data.GetPathFromDoor());
					Data.Visitors.RemoveAt(0);
					yield return new WaitForSeconds(1.5f);
				}
				else
				{
					Data.Visitors.RemoveAt(0);
				}
			}
			Data.Visitors.Clear();
			GameManager.Instance.AllowSave();
			Destroy();
		}



        public void Destroy()
        {
			CityControl.Instance.StructureControl.UpdateCityData();
			// Unity defers this destruction to the end of the frame, so the structure is still in
			// the scene while UpdateCityData runs.
			Destroy(gameObject);		
		}




        public void DrawStructure()
		{
			if(Data == null) { Debug.Log("<color=red>ERROR</coloDrawStructure () -> Data == null"); return; }

			gameObject.layer = 29;
			// Stairs need their own builder; every other item is a plain prefab load.
			for(int i = 0; i < Data.Items.Length; i++)
			{
				if(Data.Items[i].ItemType == Items.ItemType.STAIRS)
				{
					AddStaircase(Data.Items[i]);
				}
				else
				{
					AddItem(Data.Items[i]);
				}
			}
			
			for(int m = 0; m < Data.MeshData.Length; m++)
			{
				Brivenex.Mesh.Mesh mesh = Instantiate(Resources.Load("Structures/MeshObject", typeof(Brivenex.Mesh.Mesh))) as Brivenex.Mesh.Mesh;
				
				// Set the correct gameObject layer
				mesh.gameObject.layer = 22;
				// Parent the mesh
				mesh.transform.parent = transform;
				// Hard reset the mesh transform
				mesh.transform.localPosition = Vector3.zero;
				mesh.transform.localRotation = Quaternion.identity;
				
				// Add the mesh data
				mesh.AddData(Data.MeshData[m]);
				// Initialize mesh
				mesh.Initialize(Data.MeshData[m].MaterialPath, true, true);
				// Draw the mesh
				mesh.DrawMesh();
				
				// Add Mesh to the correct object script, to allow select.
				StructureMesh structureMesh = mesh.gameObject.GetComponent<StructureMesh>();
				if(structureMesh != null)
				{
					structureMesh.Initialize(this);
				}
				
				StructureMeshes.Add(mesh);
				// The mesh at index m is the one added just above, so DrawMesh runs on it a second
				// time.
				StructureMeshes[m].DrawMesh();
			}

			for(int m = 0; m < Data.RoofMeshData.Length; m++)
			{
				// Load Mesh prefab
				GameObject mesh = Instantiate(Resources.Load("Structures/RoofObject", typeof(GameObject))) as GameObject;
				mesh.gameObject.layer = 22;
				mesh.transform.parent = transform;
				mesh.transform.localPosition = Vector3.zero;
				mesh.transform.localRotation = Quaternion.identity;
				
				// Get the mesh filter
				var meshfilter = mesh.GetComponent(typeof(MeshFilter)) as MeshFilter;
				UnityEngine.Mesh msh;
				if (meshfilter != null)
				{
					// MeshFilter.mesh gives this object its own mesh instance, so Build fills a
					// mesh no other roof shares.
					msh = meshfilter.mesh;
				}
				else
				{
					meshfilter = mesh.AddComponent(typeof(MeshFilter)) as MeshFilter;		
					msh = meshfilter.mesh;
				}
				
				// Get the mesh renderer
				var meshrenderer = mesh.GetComponent(typeof(Renderer)) as Renderer;
				
				RoofMesh.Add(mesh);
				
				
				// Draw the mesh
				Data.RoofMeshData[m].Build(msh, meshrenderer);
				
				// Add Collider 
				MeshCollider collider = mesh.GetComponent(typeof (MeshCollider)) as MeshCollider; 
				if (collider != null)
				{ 
					// The collider gets the mesh after Build has filled it, so it matches the
					// built roof shape.
					collider.sharedMesh = msh;
				}
				else 
				{ 
					collider = mesh.AddComponent(typeof (MeshCollider)) as MeshCollider; 
					collider.sharedMesh = msh;
				}
			}
		}



		/// <summary>
		/// Same item loop as in DrawStructure, but it takes its Data as a parameter instead of
		/// using the field.
		/// </summary>
		public void DrawItems(Data Data)
		{
			if(Data == null) 
			{
				Debug.Log("<color=red>ERROR</color> Brivenex.City.Structure.Data Data is null"); 
				return; 
			}

			for(int i = 0; i < Data.Items.Length; i++)
			{
				if(Data.Items[i].ItemType == Items.ItemType.STAIRS)
				{
					AddStaircase(Data.Items[i]);
				}
				else
				{
					AddItem(Data.Items[i]);
				}
			}
		}
		
		
		
		/// <summary>
		/// Unlike the roof loop in DrawStructure, this leaves the roof objects on the prefab's own
		/// layer.
		/// </summary>
		public void DrawRoof(Data Data)
		{
			if(Data == null) 
			{
				Debug.Log("<color=red>ERROR</color> Brivenex.City.Structure.Data Data is null"); 
				return; 
			}
			
			for(int m = 0; m < Data.RoofMeshData.Length; m++)
			{
				// Load Mesh prefab
				GameObject mesh = Instantiate(Resources.Load("Structures/RoofObject", typeof(GameObject))) as GameObject;
				mesh.transform.parent = transform;
				mesh.transform.localPosition = Vector3.zero;
				mesh.transform.localRotation = Quaternion.identity;
				
				// Get the mesh filter
				var meshfilter = mesh.GetComponent(typeof(MeshFilter)) as MeshFilter;
				UnityEngine.Mesh msh;
				if (meshfilter != null)
				{
					msh = meshfilter.mesh;
				}
				else
				{
					meshfilter = mesh.AddComponent(typeof(MeshFilter)) as MeshFilter;		
					msh = meshfilter.mesh;
				}
				
				// Get the mesh renderer
				var meshrenderer = mesh.GetComponent(typeof(Renderer)) as Renderer;
				RoofMesh.Add(mesh);
				
				// Draw the mesh
				Data.RoofMeshData[m].Build(msh, meshrenderer);
				
				// Add Collider 
				MeshCollider collider = mesh.GetComponent(typeof (MeshCollider)) as MeshCollider; 
				if (collider != null)
				{ 
					collider.sharedMesh = msh;
				}
				else 
				{ 
					collider = mesh.AddComponent(typeof (MeshCollider)) as MeshCollider; 
					collider.sharedMesh = msh;
				}
			}
		}
		
		public void AddItem(DesignData data)
		{
			if(data == null)
			{
				Debug.Log("<color=red>ERROR</color> Brivenex.Items.DesignData data is null");
				return;
			}
				
			var item = Instantiate(Resources.Load(data.Path, typeof(GameObject))) as GameObject;
			
			Brivenex.Tools.SetLayers(23, item.transform);
			
			// The transform is set before parenting, and assigning transform.parent keeps world
			// position, so data.Position and Rotation act as world values.
			item.transform.position = data.Position;
			item.transform.eulerAngles = data.Rotation;
			item.transform.localScale = data.Scale;
			item.transform.parent = transform;
		}		
		
		public void AddStaircase(DesignData data)
		{
			// Stairs for objects in world, saved state.
			// The visible stairs and not the area when you build the stairs.
			
			if(data == null)
			{
				Debug.Log("<color=red>ERROR</color> Brivenex.Items.DesignData data is null");
				return;
			}

			GameObject staircaseObj = new GameObject(data.Name);
			staircaseObj.transform.position = data.Position;
			staircaseObj.transform.eulerAngles = data.Rotation;
			staircaseObj.transform.localScale = data.Scale;
			staircaseObj.transform.parent = transform;
			
			// Initialize runs before the saved counts and states are copied in, so they are not
			// reset afterwards.
			Staircase staircase = staircaseObj.AddComponent(typeof(Staircase)) as Staircase;
			staircase.Initialize();
			
			int activeCount = data.Staircase_ActiveCount;
			staircase.ActiveCount	= activeCount;
			staircase.DiagonalState = data.Staircase_DiagonalState;
			staircase.LeftState 	= data.Staircase_LeftState;
			staircase.RightState 	= data.Staircase_RightState;
			
			// Create is called once per active section, and the section it adds at index i is
			// completed at once.
			for(int i = 0; i < activeCount; i++)
			{
				staircase.Create(data.Path, data.Name);
				staircase.Sections[i].Complete();
			}
			
			// Non-diagonal stairs merge every section's geometry into the one staircase mesh;
			// diagonal stairs only get the material.
			if(staircase.DiagonalState == false)
			{
				staircase.SetStairMesh(staircase.Mesh, staircase.Material);
				
				staircase.Mesh.Clear();
				for(int i = 0; i < activeCount; i++)
				{
					staircase.Mesh.CalculateMesh(staircase.Sections[i].transform, staircase.Sections[i].transform.localPosition);
				}
				staircase.Mesh.UpdateMesh();
			}
			else
			{
				staircase.Mesh.SetMaterial(staircase.Material);
			}
			
			Items.Design design = staircaseObj.AddComponent(typeof(Items.Design)) as Items.Design;
			design.Initialize(data);
            // Lets the saved design entry refer back to the object built from it.
            data.DesignItem = design.gameObject;
			
			Brivenex.Tools.SetLayers(23, design.transform);
			
			// The builder components are removed once the stairs are built, leaving the Design
			// component on the object.
			Destroy(staircase.Mesh);
			Destroy(staircase);	
		}
		
		public void Select(bool state)
		{
            // Each call cancels the pending deselect and schedules a new one 0.25 seconds later. A
            // hover that calls Select every frame keeps the structure selected, and it clears 0.25
            // seconds after the last call.
            CancelInvoke("SetDeselected");

			// StructureControl hears about a selection only on the change from unselected to
			// selected; state is ignored on repeat calls.
			if(!Selected)
			{
				Selected = true;
				SetSelected(state);
			}

			Invoke("SetDeselected", 0.25f);
		}
		
		public void SetSelected(bool state)
		{			
			CityControl.Instance.StructureControl.Select(this, state);
		}
				
		public void Deselect()
		{
            if (Selected)
            {
                SetDeselected();
            }
		}
		
		/// <summary>
		/// Also the target of the delayed Invoke; Selected is cleared before StructureControl is
		/// told.
		/// </summary>
		public void SetDeselected()
		{
			Selected = false;
			
			CityControl.Instance.StructureControl.Deselect(this);
		}
	}
}

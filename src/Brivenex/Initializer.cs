/*
 * Places the player when the scene starts or when DataManager reports a finished load, except
 * while a level is being deserialized. On a first load with an aligner container, it samples
 * ground points with a grid of downward rays, picks a spawn height and creates the player there.
 * Otherwise it only activates and initializes the existing player. Both paths block saving until
 * the player singleton exists and is initialized. The first-load path then destroys the aligners,
 * clears FirstLoad, unlocks the camera and opens the equipment and compass menus.
 */
using System.Collections;
using System.Collections.Generic;
using Brivenex.City;
using Brivenex.Data;
using Brivenex.Player;
using Brivenex.Items;
using Brivenex.Camera;
using Brivenex.UserInterface;
using UnityEngine;

namespace Brivenex
{
	/// <summary>
	/// Scene manager.
	/// </summary>
	public class Initializer : MonoBehaviour
	{
		/*------------------------------------------------------------------------*/
		// PUBLIC VARIABLES
		
		[SerializeField]
		public Transform Player;

		[SerializeField]
		public GameObject container_TerrainObjectGroundAligners;
		
		/// <summary>
		/// Chooses the ground-alignment path in Initialize. CreatePlayer sets it to false after its
		/// first spawn, so later loads only reinitialize the player.
		/// </summary>
		[SerializeField]
		public bool FirstLoad = true;

		[SerializeField]
		public List <TerrainObject> TerrainObjectGroundAligners = new List <TerrainObject>();
		
		/*------------------------------------------------------------------------*/
		// START
		
		void Start ()
		{
			if ( LevelSerializer.IsDeserializing )
				return;

			Initialize ();
		}

		/*------------------------------------------------------------------------*/
		// ON ENABLE
		
		void OnEnable ()
		{
			if ( LevelSerializer.IsDeserializing )
				return;

			// Besides the single call from Start, Initialize runs again on every LoadComplete
			// while this object is enabled. OnDisable removes the handler.
			DataManager.LoadComplete += Initialize;
		}

		/*------------------------------------------------------------------------*/
		// ON DISABLE
		
		void OnDisable ()
		{
			DataManager.LoadComplete -= Initialize;
		}

		/*------------------------------------------------------------------------*/
		// INITIALIZE
		
		void Initialize ()
		{
			// Without the aligner container, the grid search is skipped even on a first load, and
			// the existing player is reused in place.
			if ( FirstLoad && container_TerrainObjectGroundAligners != null )
				StartCoroutine ( AlignWithGround () );
			else
				StartCoroutine ( InitializePlayer () );
		}

		/*------------------------------------------------------------------------*/
		// ALIGN WITH GROUND
		
		IEnumerator AlignWithGround ()
		{
			Debug.Log ( "<color=orange>AlignWithGround</color>: " + Time.time );
			
			List <Vector3> positions = new List<Vector3> ();
			RaycastHit hitInfo;
			
			// Sampling stops after one second or once 100 distinct points exist. A single pass can
			// add up to 196 points, so the count may go past 100.
			float timeout = Time.time + 1.0f;
			
			while ( timeout > Time.time && positions.Count < 100 )
			{
				// x and z each take 14 values (-500, -425, ... 475), giving 196 rays per pass.
				// Each ray starts at height 500 and reaches 500 units down, so only hits between
				// heights 0 and 500 are found.
				for ( int x = -500; x <= 500; x += 75 )
				{
					for ( int z = -500; z <= 500; z += 75 )
					{
						if ( Physics.Raycast ( new Vector3 ( x, 500, z ), Vector3.down, out hitInfo, 500, 256 ) &&
						    !positions.Contains ( hitInfo.point ) )
						    positions.Add ( hitInfo.point );
					}
				}
					
				// Passes are separated by a fixed update, so a later pass can hit colliders that
				// appeared since the previous one.
				yield return new WaitForFixedUpdate ();
			}

			if ( positions.Count > 0 )
				SetSpawnPosition ( positions.ToArray () );
			else
				StartCoroutine ( CreatePlayer ( new Vector3 ( 0, 500, 0 ), Quaternion.identity ) );
		}

		/*------------------------------------------------------------------------*/
		// SET SPAWN POSITION
		
		void SetSpawnPosition ( Vector3 [] positions )
		{
			Debug.Log ( "<color=yellow>SetSpawnPosition</color>: " + Time.time + ", " + positions.Length );
			
			// Tiers are tried in order, and each takes the first matching point in sampling order:
			// height in (105, 200), then (105, 300), then above 105, otherwise the highest point.
			// Example: heights [90, 250, 150] pick 150 in the first tier, while [90, 80] fall
			// through to 90.
			for ( int i=0; i<positions.Length; ++i )
			{
				if ( positions[i].y > 105.0f && positions[i].y < 200.0f )
				{
					StartCoroutine( CreatePlayer ( positions[i], Quaternion.identity ) );
					return;
				}
			}
			
			for ( int i=0; i<positions.Length; ++i )
			{
				if ( positions[i].y > 105.0f && positions[i].y < 300.0f )
				{
					StartCoroutine( CreatePlayer ( positions[i], Quaternion.identity ) );
					return;
				}
			}
			
			for ( int i=0; i<positions.Length; ++i )
			{
				if ( positions[i].y > 105.0f )
				{
					StartCoroutine( CreatePlayer ( positions[i], Quaternion.identity ) );
					return;
				}
			}
			
			// positions is not empty here, because AlignWithGround checks the count before
			// calling.
			int index = 0;
			
			for ( int i=1; i<positions.Length; ++i )
			{
				if ( positions[i].y > positions[index].y )
					index = i;
			}
			
			StartCoroutine( CreatePlayer ( positions[index], Quaternion.identity ) );
		}
		
		/*------------------------------------------------------------------------*/
		// REMOVE GROUND ALIGNERS

		void RemoveGroundAligners ()
		{
			Debug.Log ( "<color=red>RemoveGroundAligners</color>" );
			
			Destroy ( container_TerrainObjectGroundAligners );
			TerrainObjectGroundAligners.Clear ();
		}
		
		/*------------------------------------------------------------------------*/
		// CREATE PLAYER

		IEnumerator CreatePlayer ( Vector3 position, Quaternion rotation )
		{
			Debug.Log ( "<color=cyan>CreatePlayer</color>: " + position + ", " + Time.time );
			
			// Saving stays blocked until AllowSave at the end, after the player is placed and
			// initialized.
			GameManager.Instance.BlockSave ();
			
			// World items at the spawn point are cleared before the player is moved there.
			RemoveItems ( position ); 
				
			Player.transform.position = position;
			Player.GetComponent <Brivenex.Player.Player>().enabled = true;
			Player.gameObject.SetActive ( true );
			
			// Polls each frame until the Player component, now enabled and active, has set its
			// singleton.
			while ( Brivenex.Player.Player.Instance == null )
				yield return null;

			Brivenex.Player.Player.Instance.Initialize ();
			
			// One frame passes after Initialize before the first-load teleport and menu setup.
			yield return null;
			
			if ( FirstLoad )
			{
				Brivenex.Player.Player.Instance.Teleport ( position, rotation );
				FirstLoad = false;
				
				RemoveGroundAligners ();
				
				GameCamera.Instance.LockCamera = false;
				
				UserInterface.UserInterface.Instance.SetState ( InterfaceState.EQUIPMENT, true );
				UserInterface.UserInterface.Instance.LoadMenu ( InterfaceState.COMPASS );
				
				UserInterface.UserInterface.Instance.SetMenuSubstate ( Substate.EMPTY );
			}
			
			GameManager.Instance.AllowSave ();
		}

		/*------------------------------------------------------------------------*/
		// INITIALIZE PLAYER

		IEnumerator InitializePlayer ()
		{
			Debug.Log ( "<color=cyan>InitializePlayer</color>" );
			
			GameManager.Instance.BlockSave ();
			
			Player.gameObject.SetActive ( true );
		
			while ( Brivenex.Player.Player.Instance == null )
				yield return null;

			Brivenex.Player.Player.Instance.Initialize ();
			
			yield return null;
			
			GameManager.Instance.AllowSave ();
		}

		/*------------------------------------------------------------------------*/
		// REMOVE ITEMS
		
		void RemoveItems ( Vector3 position )
		{
			// RemoveItem removes through CityControl, so nothing is swept without it.
			if ( CityControl.Instance == null )
				 return;
			
			// Sweeps a box with half-extents of one unit, aligned to this object's rotation, two
			// units upward from the spawn point against layer mask 8192.
			RaycastHit [] hit = Physics.BoxCastAll ( position, Vector3.one, Vector3.up, transform.rotation, 2.0f, 8192 );
			
			if ( hit.Length > 0 )
			{
				foreach ( RaycastHit obj in hit )
				{
					if ( obj.collider != null )
						RemoveItem ( obj.collider.gameObject );
				}
			}
		}
		
		/*------------------------------------------------------------------------*/
		// REMOVE ITEM
		
		void RemoveItem ( GameObject t_object )
		{
			if ( t_object != null )
			{
				Item item = null;
				// A hit collider may sit on an object whose ItemCollider points to its Item, or on
				// the Item object itself.
				ItemCollider itemCollider = t_object.GetComponent <ItemCollider>();
				
				if ( itemCollider != null )
					item = itemCollider.Parent;
				else
					item = t_object.GetComponent <Item>();
				
				if ( item != null )
				{
					// Data is refreshed before its ItemType is read. Only items of the world (NATURE to TRAFFIC) are removed.
					item.Data = item.GetData ();
					
					if ( item.Data.ItemType <= ItemType.TRAFFIC )
						CityControl.Instance.ItemControl.Remove ( item, true, true );
				}
			}
		}
	}
}

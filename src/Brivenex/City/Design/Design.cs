/*
 * Runs an interactive building design session over a grid of local area positions. A single Design
 * component holds a Blueprint of stacked levels, each 3 units tall, along with a Reticle,
 * Materials and a barrier, and it moves the camera as the player changes level. One of the two
 * Initialize overloads must run before LateUpdate does any work. Whenever UpdateRequired is set,
 * LateUpdate rebuilds level meshes, trims upper levels and recomputes the cost, which is sent
 * through OnValueChange and stored on the blueprint. A session ends either through Exit, which
 * shrinks and destroys everything, or through EntrySelection and then Complete, which passes the
 * cost to the wallet and hands a structure to construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using TMPro;
using Rewired;
using DG.Tweening.Core;
using DG.Tweening;
using Pathfinding.Util;
using Pathfinding;

namespace Brivenex.City.Design
{
	/// <summary>
	/// Scene component that owns one design session; Awake keeps the first instance as the static
	/// Instance and discards later ones.
	/// </summary>
	public class Design : MonoBehaviour
	{
		[SerializeField] public Brivenex.City.Blueprint.Blueprint Blueprint = null;
		[SerializeField] public Brivenex.City.Design.Reticle.Reticle Reticle = null;
		[SerializeField] public Brivenex.City.Design.Materials.Materials Materials = null;
		/// <summary>
		/// Orientation code forwarded to the blueprint, structure and entry scan; the second
		/// Initialize moves the start camera point toward +z for 0 and 1 and toward -z for any
		/// other value.
		/// </summary>
		[SerializeField] public int UnitRotation = 0;

		/// <summary>
		/// Local grid points indexed [x, row]; dimension 0 gives AreaWidth and dimension 1 gives
		/// AreaLength, so all width, length and row helpers depend on this being assigned.
		/// </summary>
		[SerializeField] public Vector3[,] AreaPositions;
		/// <summary>
		/// Index of the level being edited; every height helper multiplies it by the fixed 3-unit
		/// level height.
		/// </summary>
		[SerializeField] public int LevelIndex = 0;
		/// <summary>
		/// Read and cleared by LateUpdate, which batches mesh rebuilds and cost updates into one
		/// pass per frame.
		/// </summary>
		[SerializeField] public bool UpdateRequired = false;
		/// <summary>
		/// Checked and cleared when moving up into an existing level, and cleared on every level
		/// decrease.
		/// </summary>
		[SerializeField] public bool Modified = false;
		/// <summary>
		/// Template built lazily by CreateItemRemoval and then cloned through the pool in
		/// CheckItemsAt.
		/// </summary>
		[SerializeField] public Transform DesignItemRemoval = null;
		
		public bool Initialized = false;
		/// <summary>
		/// Makes sure Exit starts the teardown coroutine only once, however often Exit is called.
		/// </summary>
		public bool Removing = false;

		/// <summary>
		/// Created lazily by EntrySelection; Complete calls Reset on it, so EntrySelection has to
		/// run before Complete.
		/// </summary>
		public EntryScan EntryScan = null;

		public Brivenex.City.Design.Barrier.BarrierData BarrierData = null;

		/// <summary>
		/// Receives the recomputed cost each time UpdateDesignCost runs.
		/// </summary>
		public static event Design.DesignValueEvent OnValueChange;
		/// <summary>
		/// Receives the new LevelIndex, already incremented or decremented, after each level step.
		/// </summary>
		public static event Design.DesignValueEvent OnLevelChange;

		public delegate void DesignValueEvent(int value);

		public static Design Instance { get; private set; }

		/// <summary>
		/// The second Design to wake destroys its own GameObject, so only one design session stays
		/// referenced through Instance.
		/// </summary>
		private void Awake()
		{
			if (Instance == null){
				Instance = this;
			}
			else if (this != Instance){
				Destroy(gameObject);
			}
		}

		[DoNotSerialize]
		public int AreaWidth
		{
			get{
				return AreaPositions.GetLength( 0 );
			}
		}

		[DoNotSerialize]
		public int AreaLength
		{
			get{
				return AreaPositions.GetLength( 1 );
			}
		}

		[DoNotSerialize]
		public float BaseHeight {
			get{
				return transform.position.y;
			}
		}

		/// <summary>
		/// World height of the current level's floor; for example, a base y of 10 with LevelIndex 2
		/// gives 16.
		/// </summary>
		[DoNotSerialize]
		public float CurrentHeight {
			get{
				return BaseHeight + ( 3.0f * LevelIndex );
			}
		}

		[DoNotSerialize]
		public float CurrentLocalHeight {
			get{
				return 3.0f * LevelIndex;
			}
		}
		
		/// <summary>
		/// Starts a fresh design: it builds a new blueprint sized from areaPositions and creates
		/// the ground level. AreaPositions must be assigned first because Blueprint.Initialize
		/// reads AreaWidth and AreaLength.
		/// </summary>
		public void Initialize( int unitRotation, Vector3[,] areaPositions )
		{	
			UnitRotation = unitRotation;
			AreaPositions = areaPositions;

			//Set camera to structure height
			Brivenex.Player.Player.Instance.CameraTarget.SetHeight( CurrentHeight + 0.5f );

			Materials = new Brivenex.City.Design.Materials.Materials();
			Materials.Initialize();

			// The matching unsubscribe is in OnDisable, which reads Materials.SetMaterial again.
			Brivenex.UserInterface.ItemMenu.ItemMenu.OnSelectItem += Materials.SetMaterial;

			BarrierData = new Brivenex.City.Design.Barrier.BarrierData( transform.position, transform.rotation );
			BarrierData.CreateBarrier( transform );

			//Initialize blueprint
			Brivenex.Camera.GameCamera.Instance.TargetDistance = 8.0f;
			Brivenex.Camera.GameCamera.Instance.SetRotation( 45.0f );
			Blueprint = new Brivenex.City.Blueprint.Blueprint();
			// Blueprint.Initialize takes the grid size, so this call has to follow the
			// AreaPositions assignment above.
			Blueprint.Initialize( UnitRotation, AreaWidth, AreaLength );

			//Create initial level
			Blueprint.CreateLevel( );

			// The grid middle is found with Mathf.RoundToInt, which rounds halves to even; a width
			// of 7 gives 3.5, so index 4. TransformPoint then turns that local grid point into
			// world space.
			Vector3 
				centerPoint = this.transform.TransformPoint( areaPositions[ 
				                              Mathf.RoundToInt( AreaWidth * 0.5f ),
				                              Mathf.RoundToInt( AreaLength * 0.5f ) ] );

			//Set start camera position
			Brivenex.Player.Player.Instance.CameraTarget.SetParent( transform, false );

			//Create reticle
			CreateReticle( centerPoint );

			Initialized = true;
		}

		/// <summary>
		/// Resumes an existing blueprint instead of building one; unlike the other overload, it
		/// creates no level and places the camera target directly.
		/// </summary>
		public void Initialize( Brivenex.City.Blueprint.Blueprint blueprint,
		                       int unitRotation,
		                       Vector3[,] areaPositions )
		{
			UnitRotation = unitRotation;
			AreaPositions = areaPositions;

			//Set camera to structure height
			Brivenex.Player.Player.Instance.CameraTarget.SetHeight( CurrentHeight + 0.5f );

			Materials = new Brivenex.City.Design.Materials.Materials();
			Materials.Initialize();

			Brivenex.UserInterface.ItemMenu.ItemMenu.OnSelectItem += Materials.SetMaterial;

			BarrierData = new Brivenex.City.Design.Barrier.BarrierData( transform.position, transform.rotation );
			BarrierData.CreateBarrier( transform );

			// Offsets the transform position by half the area length along world z; a length of 8
			// moves the centre by 4, with the sign set by UnitRotation.
			Vector3 centerPoint = transform.position;
			if ( unitRotation == 0 || unitRotation == 1 ) 
				centerPoint.z += AreaLength * 0.5f; 
			else 
				centerPoint.z -= AreaLength * 0.5f;
			

			//Set start camera position
			Brivenex.Player.Player.Instance.CameraTarget.SetPosition( centerPoint );
			Brivenex.Player.Player.Instance.CameraTarget.SetParent( transform, false );
			Brivenex.Camera.GameCamera.Instance.TargetDistance = 8.0f;
			Brivenex.Camera.GameCamera.Instance.SetRotation( 45.0f );

			Blueprint = blueprint;
			// The parameterless Initialize is used here because the supplied blueprint already
			// carries its size and levels.
			Blueprint.Initialize();

			CreateReticle( centerPoint );

			Initialized = true;
		}

		public void OnDisable () {
			Brivenex.UserInterface.ItemMenu.ItemMenu.OnSelectItem -= Materials.SetMaterial;
		}

		/// <summary>
		/// Does nothing until Initialize has set Initialized, because Blueprint and the grid are
		/// still unset before then.
		/// </summary>
		private void LateUpdate()
		{
			if ( !Initialized ) return;

			if ( UpdateRequired ) {
				for ( int i = 0; i < Blueprint.Levels.Count; i++ ){
					Blueprint.Levels[ i ].UpdateMesh();
				}
				
				// Runs after every level mesh has been rebuilt, so the levels above LevelIndex
				// work from the updated geometry.
				Blueprint.UpdateLevelsAbove( LevelIndex );
					
				// If the level directly above the current one is no longer relevant, every level
				// above the current one is removed. The loop runs from the top down so the
				// remaining indices stay valid; with 4 levels and LevelIndex 1, it removes 3 and
				// then 2.
				if ( LevelIndex < ( Blueprint.Levels.Count - 1 ) ){
					if ( Blueprint.Levels[ LevelIndex + 1 ].IsRelevant() == false ) {
						for ( int i = ( Blueprint.Levels.Count - 1 ); i > LevelIndex; i-- ){
							RemoveLevel( i );
						}
					}
				}

				// The cost is recomputed after trimming, so removed levels are not counted.
				UpdateDesignCost();

				UpdateRequired = false;
			}
		}

		public void CreateReticle( Vector3 position )
		{
			Reticle = this.gameObject.AddComponent( typeof( Brivenex.City.Design.Reticle.Reticle ) ) as Brivenex.City.Design.Reticle.Reticle;
			Reticle.Initialize( position );
			Reticle.SetState( Brivenex.City.Design.Reticle.State.FOUNDATION );
		}

		public void CreateLevel () {
			Blueprint.CreateLevel();
		}

		/// <summary>
		/// Computes the cost, broadcasts it and stores it on the blueprint, then returns it so
		/// callers such as Complete and GetDailyRevenue can use the same figure.
		/// </summary>
		public int UpdateDesignCost() {
			int cost = GetDesignCost();
			if (OnValueChange != null) {
				OnValueChange(cost);
			}
			Blueprint.SetValue(cost);
			return cost;
		}

		/// <summary>
		/// In design view, levels below the current one get layer 0, the current level gets 1 and
		/// levels above get 2; with the flag off, every level gets layer 0.
		/// </summary>
		public void SetDisplayLayers( bool design )
		{
			if ( design ) {
				for ( int i = 0; i < Blueprint.Levels.Count; i++ ){
					if ( i < LevelIndex )
						Blueprint.Levels[ i ].UpdateLayers( 0 );
					else if ( i == LevelIndex )
						Blueprint.Levels[ i ].UpdateLayers( 1 );
					else
						Blueprint.Levels[ i ].UpdateLayers( 2 );
				}
			}
			else {
				for ( int i = 0; i < Blueprint.Levels.Count; i++ ){
					Blueprint.Levels[ i ].UpdateLayers( 0 );
				}
			}
		}

		/// <summary>
		/// Applies the item key to the current level for flooring and walls only, and ignores
		/// roofing, dormers and any other type. This is a separate method from
		/// Materials.SetMaterial, which is the handler Initialize subscribes to item selection.
		/// </summary>
		public void SetMaterial( Brivenex.Items.Data data )
		{
			if ( Blueprint.Levels.Count <= 0 ) return;

			switch ( data.ItemType ) {
				case Brivenex.Items.ItemType.FLOORING:
					Blueprint.Levels[ LevelIndex ].SetMaterial( data.Key );
					break;
				case Brivenex.Items.ItemType.WALLS:
					Blueprint.Levels[ LevelIndex ].SetMaterial( data.Key );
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
		/// Design mode restores the layered view and uses the foundation reticle on the ground
		/// level and the walls reticle above it. Decorate and paint modes flatten every layer to 0.
		/// Roof and entry modes hide the reticle without changing layers, and any other substate
		/// changes nothing.
		/// </summary>
		public void SetReticleState( Brivenex.UserInterface.Substate substate )
		{
			switch ( substate ) {
				case Brivenex.UserInterface.Substate.DESIGN_DESIGN:
					SetDisplayLayers( true );
					if ( LevelIndex <= 0 )
						Reticle.SetState( Brivenex.City.Design.Reticle.State.FOUNDATION );
					else
						Reticle.SetState( Brivenex.City.Design.Reticle.State.WALLS );
					break;
				case Brivenex.UserInterface.Substate.DESIGN_DECORATE:
					Blueprint.SetAllLayers( 0 );
					Reticle.SetState( Brivenex.City.Design.Reticle.State.ITEMS );
					break;
				case Brivenex.UserInterface.Substate.DESIGN_DECORATE_ACTIVE:
					Blueprint.SetAllLayers( 0 );
					Reticle.SetState( Brivenex.City.Design.Reticle.State.ITEMS );
					break;
				case Brivenex.UserInterface.Substate.DESIGN_DECORATE_STAIRS:
					Blueprint.SetAllLayers( 0 );
					Reticle.SetState( Brivenex.City.Design.Reticle.State.ITEMS );
					break;
				case Brivenex.UserInterface.Substate.DESIGN_PAINT:
					Blueprint.SetAllLayers( 0 );
					Reticle.SetState( Brivenex.City.Design.Reticle.State.PAINT );
					break;
				case Brivenex.UserInterface.Substate.DESIGN_ROOF_HIPPED_INACTIVE:
				case Brivenex.UserInterface.Substate.DESIGN_ROOF_HIPPED_ACTIVE:
				case Brivenex.UserInterface.Substate.DESIGN_ROOF_MANSARD_INACTIVE_INACTIVE:
				case Brivenex.UserInterface.Substate.DESIGN_ROOF_MANSARD_INACTIVE_ACTIVE:
				case Brivenex.UserInterface.Substate.DESIGN_ROOF_MANSARD_ACTIVE_INACTIVE:
				case Brivenex.UserInterface.Substate.DESIGN_ROOF_MANSARD_ACTIVE_ACTIVE:
				case Brivenex.UserInterface.Substate.DESIGN_ROOF_GABLED_INACTIVE:
				case Brivenex.UserInterface.Substate.DESIGN_ROOF_GABLED_ACTIVE:
				case Brivenex.UserInterface.Substate.DESIGN_ROOF_LEAN_TO_INACTIVE:
				case Brivenex.UserInterface.Substate.DESIGN_ROOF_LEAN_TO_ACTIVE:
				case Brivenex.UserInterface.Substate.DESIGN_ROOF_SAWTOOTH_INACTIVE:
				case Brivenex.UserInterface.Substate.DESIGN_ROOF_SAWTOOTH_ACTIVE:
				case Brivenex.UserInterface.Substate.DESIGN_ROOF_BARREL_INACTIVE:
				case Brivenex.UserInterface.Substate.DESIGN_ROOF_BARREL_ACTIVE:
				case Brivenex.UserInterface.Substate.DESIGN_ROOF_STEEPLE_INACTIVE:
				case Brivenex.UserInterface.Substate.DESIGN_ROOF_STEEPLE_ACTIVE:
				case Brivenex.UserInterface.Substate.DESIGN_ENTRY_SELECT:
					Reticle.SetState( Brivenex.City.Design.Reticle.State.NONE );
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Adds 3 once per level above ground, so it matches CurrentHeight; for a LevelIndex of 0
		/// or below it returns BaseHeight alone.
		/// </summary>
		public float GetStructureHeight()
		{
			float height = 0.0f;
			if ( LevelIndex > 0 ) {
				for ( int i = LevelIndex; i > 0; i-- ){
					height += 3.0f;
				}
			}
			return BaseHeight + height;
		}

		/// <summary>
		/// levelIndex is not range-checked, so any integer gives 3 times that value.
		/// </summary>
		public float GetStructureHeight_Local( int levelIndex )
		{
			return 3.0f * levelIndex;
		}

		public float GetStructureHeight_World( int levelIndex )
		{
			return transform.position.y + ( 3.0f * levelIndex );
		}

		public Level GetLevel()
		{
			return Blueprint.Levels[ LevelIndex ];
		}

		/// <summary>
		/// An out-of-range index falls back to the current level instead of throwing.
		/// </summary>
		public Level GetLevel( int levelIndex )
		{
			if ( levelIndex >= 0 && levelIndex < Blueprint.Levels.Count )
				return Blueprint.Levels[ levelIndex ];
			return Blueprint.Levels[ LevelIndex ];
		}

		/// <summary>
		/// Rounds up, so any height strictly inside a level's 3-unit band maps to the next index.
		/// With BaseHeight 0, a height of 3 gives 1, 4.5 gives 2, and anything at or below the base
		/// gives 0.
		/// </summary>
		public int GetLevelIndexAt( float height )
		{
			if ( height < BaseHeight ) return 0;
			return Mathf.CeilToInt( ( height - BaseHeight ) / 3.0f );
		}

		/// <summary>
		/// Converts the world point into this transform's local space, which is the space the
		/// blueprint lookup uses.
		/// </summary>
		public Block GetBlockAt_WorldPoint( int index, Vector3 position, bool includeInvalid )
		{
			return Blueprint.GetBlockAt( index, transform.InverseTransformPoint( position ), includeInvalid );
		}

		public Block GetBlockAt_LocalPoint( int index, Vector3 position, bool includeInvalid )
		{
			return Blueprint.GetBlockAt( index, position, includeInvalid );
		}

		public Block GetBlock( int levelIndex, int blockIndex, int rowIndex )
		{
			return Blueprint.GetBlock( levelIndex, blockIndex, rowIndex );
		}

		/// <summary>
		/// Copies one row of grid points along x; when the flag is set, each copy gets the current
		/// level's local height in y.
		/// </summary>
		public Vector3[] GetRow( int rowIndex, bool useCurrentLocalHeight )
		{
			Vector3[] row = new Vector3[ AreaWidth ];
			for ( int i = 0; i < AreaWidth; i++ ){
				if ( useCurrentLocalHeight ) {
					Vector3 point = AreaPositions[ i, rowIndex ];
					point.y = CurrentLocalHeight;
					row[ i ] = point;
				}
				else {
					row[ i ] = AreaPositions[ i, rowIndex ];
				}
			}
			return row;
		}

		/// <summary>
		/// Same copy as above, but the height is taken from the given level index instead of the
		/// current one.
		/// </summary>
		public Vector3[] GetRow( int rowIndex, int levelIndex )
		{
			Vector3[] row = new Vector3[ AreaWidth ];
			for ( int i = 0; i < AreaWidth; i++ ){
				Vector3 point = AreaPositions[ i, rowIndex ];
				point.y = 3.0f * levelIndex;
				row[ i ] = point;
			}
			return row;
		}

		/// <summary>
		/// Also calls UpdateDesignCost, so it broadcasts the cost as a side effect. Earning types
		/// are clamped to zero or more and expense types to zero or less. A cost of 1000 gives 50
		/// for a house and -200 for a hospital, and unlisted types return 0.
		/// </summary>
		private int GetDailyRevenue()
		{
			int cost = UpdateDesignCost();
			switch ( Blueprint.StructureType ) {
				case Brivenex.City.Structure.StructureType.HOUSE:
					return Mathf.Clamp( Mathf.RoundToInt( cost * 0.05f ), 0, int.MaxValue );
				case Brivenex.City.Structure.StructureType.GROCERY_STORE:
					return Mathf.Clamp( Mathf.RoundToInt( cost * 0.1f ), 0, int.MaxValue );
				case Brivenex.City.Structure.StructureType.DEPARTMENT_STORE:
					return Mathf.Clamp( Mathf.RoundToInt( cost * 0.1f ), 0, int.MaxValue );
				case Brivenex.City.Structure.StructureType.POLICE_STATION:
					return Mathf.Clamp( Mathf.RoundToInt( -cost * 0.15f ), int.MinValue, 0 );
				case Brivenex.City.Structure.StructureType.FIRE_STATION:
					return Mathf.Clamp( Mathf.RoundToInt( -cost * 0.15f ), int.MinValue, 0 );
				case Brivenex.City.Structure.StructureType.HOSPITAL:
					return Mathf.Clamp( Mathf.RoundToInt( -cost * 0.2f ), int.MinValue, 0 );
				case Brivenex.City.Structure.StructureType.RECYCLING_PLANT:
					return Mathf.Clamp( Mathf.RoundToInt( -cost * 0.1f ), int.MinValue, 0 );
				case Brivenex.City.Structure.StructureType.RESTAURANT:
					return Mathf.Clamp( Mathf.RoundToInt( cost * 0.15f ), 0, int.MaxValue );
				case Brivenex.City.Structure.StructureType.ENTERTAINMENT:
					return Mathf.Clamp( Mathf.RoundToInt( cost * 0.15f ), 0, int.MaxValue );
				case Brivenex.City.Structure.StructureType.SALON:
					return Mathf.Clamp( Mathf.RoundToInt( cost * 0.15f ), 0, int.MaxValue );
				case Brivenex.City.Structure.StructureType.SCHOOL:
					return Mathf.Clamp( Mathf.RoundToInt( -cost * 0.15f ), int.MinValue, 0 );
				case Brivenex.City.Structure.StructureType.PARK:
					return Mathf.Clamp( Mathf.RoundToInt( cost * 0.1f ), 0, int.MaxValue );
				default:
					return 0;
			}
		}

		/// <summary>
		/// Averages the four corner entries of AreaPositions with no transform applied, so the
		/// result is in the same space as AreaPositions.
		/// </summary>
		public Vector3 GetCenter_World()
		{
			int lastX = AreaPositions.GetLength( 0 ) - 1;
			int lastZ = AreaPositions.GetLength( 1 ) - 1;
			Vector3 center = ( AreaPositions[ 0, 0 ] + AreaPositions[ lastX, 0 ] + AreaPositions[ 0, lastZ ] + AreaPositions[ lastX, lastZ ] ) / 4.0f;
			return center;
		}

		/// <summary>
		/// Adds up every level's value and then applies a markup by structure type. A sum of 1000
		/// becomes 1400 for a hospital and stays 1000 for a house or any unlisted type.
		/// </summary>
		public int GetDesignCost()
		{
			int cost = 0;
			for ( int i = 0; i < Blueprint.Levels.Count; i++ ){
				cost += Blueprint.Levels[ i ].GetValue();
			}

			switch ( Blueprint.StructureType ) {
				case Brivenex.City.Structure.StructureType.HOUSE:
					cost += Mathf.RoundToInt( cost * 0.0f );
					break;
				case Brivenex.City.Structure.StructureType.GROCERY_STORE:
					cost += Mathf.RoundToInt( cost * 0.1f );
					break;
				case Brivenex.City.Structure.StructureType.DEPARTMENT_STORE:
					cost += Mathf.RoundToInt( cost * 0.2f );
					break;
				case Brivenex.City.Structure.StructureType.POLICE_STATION:
					cost += Mathf.RoundToInt( cost * 0.3f );
					break;
				case Brivenex.City.Structure.StructureType.FIRE_STATION:
					cost += Mathf.RoundToInt( cost * 0.3f );
					break;
				case Brivenex.City.Structure.StructureType.HOSPITAL:
					cost += Mathf.RoundToInt( cost * 0.4f );
					break;
				case Brivenex.City.Structure.StructureType.RECYCLING_PLANT:
					cost += Mathf.RoundToInt( cost * 0.5f );
					break;
				case Brivenex.City.Structure.StructureType.RESTAURANT:
					cost += Mathf.RoundToInt( cost * 0.15f );
					break;
				case Brivenex.City.Structure.StructureType.ENTERTAINMENT:
					cost += Mathf.RoundToInt( cost * 0.15f );
					break;
				case Brivenex.City.Structure.StructureType.SALON:
					cost += Mathf.RoundToInt( cost * 0.15f );
					break;
				case Brivenex.City.Structure.StructureType.PARK:
					cost += Mathf.RoundToInt( cost * 0.05f );
					break;
				case Brivenex.City.Structure.StructureType.SCHOOL:
					cost += Mathf.RoundToInt( cost * 0.35f );
					break;
				default:
					break;
			}
			return cost;
		}

		/// <summary>
		/// Rank caps the highest reachable LevelIndex: 1 below rank 3, 2 below rank 5, 3 below rank
		/// 7, and 4 otherwise.
		/// </summary>
		public void IncreaseLevel()
		{
			//Limit structure height by rank
			if ( CityControl.Instance.Jobs.Rank < 3 ) {
				if ( LevelIndex + 1 >= 2 ) return;
			}
			else if ( CityControl.Instance.Jobs.Rank < 5 ) {
				if ( LevelIndex + 1 >= 3 ) return;
			}
			else if ( CityControl.Instance.Jobs.Rank < 7 ) {
				if ( LevelIndex + 1 >= 4 ) return;
			}
			else if ( LevelIndex + 1 >= 5 ) {
				return;
			}

			// If a level already exists above, the code moves into it without creating one. With
			// only the ground level, a new level is created only once the ground has vertices. On
			// the top of several levels, the current level is configured first and a new level is
			// added only if it reports ValidScale.
			if ( LevelIndex < ( Blueprint.Levels.Count - 1 ) ) {
				if ( LevelIndex > 0 ) {
					Blueprint.Levels[ LevelIndex ].ConfigureInterior();
				}
				IncreaseLevel( false );
			}
			else if ( Blueprint.Levels.Count == 1 ) {
				if ( Blueprint.Levels[ 0 ].GetVertexCount( true ) > 0 ) {
					IncreaseLevel( true );
				}
			}
			else {
				Blueprint.Levels[ LevelIndex ].ConfigureInterior();
				if ( Blueprint.Levels[ LevelIndex ].ValidScale ) {
					IncreaseLevel( true );
				}
			}
		}

		/// <summary>
		/// Increments first so OnLevelChange and the layer updates see the new index. When
		/// createLevel is true, Blueprint.CreateLevel is expected to append the level that
		/// LevelIndex now points at.
		/// </summary>
		private void IncreaseLevel( bool createLevel )
		{
			LevelIndex++;
			if ( OnLevelChange != null ) {
				OnLevelChange( LevelIndex );
			}

			if ( createLevel ) {
				CreateLevel();
			}
			else if ( Modified ) {
				// When leaving the ground after an edit, default flooring is applied and level 1's
				// placement data is refreshed; when leaving a higher level, the level being
				// entered is refreshed instead.
				if ( LevelIndex - 1 == 0 ) {
					Materials.SetDefaultFlooring( true );
					Blueprint.Levels[ 1 ].UpdatePlacementData();
				}
				else if ( LevelIndex - 1 > 0 ) {
					Blueprint.Levels[ LevelIndex ].UpdatePlacementData();
				}
				Modified = false;
			}

			// The level just left drops to layer 0 and the new current level takes layer 1, which
			// matches SetDisplayLayers for levels below and at the current one.
			Blueprint.Levels[ LevelIndex - 1 ].UpdateLayers( 0 );
			Blueprint.Levels[ LevelIndex ].UpdateLayers( 1 );

			Brivenex.Player.Player.Instance.CameraTarget.SetHeight( CurrentHeight );
		}

		/// <summary>
		/// Does nothing on the ground level. Otherwise, if the current level has no vertices and is
		/// not the top level, every level above it is removed before stepping down.
		/// </summary>
		public void DecreaseLevel()
		{
			if ( LevelIndex > 0 ) {
				if ( LevelIndex > 0 && LevelIndex < ( Blueprint.Levels.Count - 1 ) && Blueprint.Levels[ LevelIndex ].GetVertexCount( true ) <= 0 ) {
					for ( int i = ( Blueprint.Levels.Count - 1 ); i > LevelIndex; i-- ){
						RemoveLevel( i );
					}
				}

				// The level being left is now above the current one, so it takes layer 2, the same
				// as in SetDisplayLayers.
				Blueprint.Levels[ LevelIndex ].UpdateLayers( 2 );
				LevelIndex--;
				if ( OnLevelChange != null ) {
					OnLevelChange( LevelIndex );
				}

				if ( LevelIndex == 0 ) {
					Materials.SetDefaultFlooring( false );
					Blueprint.Levels[ LevelIndex ].UpdateLayers( 1 );
				}
				else {
					Blueprint.Levels[ LevelIndex ].UpdateLayers( 1 );
				}

				Modified = false;
				Brivenex.Player.Player.Instance.CameraTarget.SetHeight( CurrentHeight );
			}
		}

		/// <summary>
		/// Indices at or past the level count are ignored, so repeated trimming calls cannot fail
		/// here.
		/// </summary>
		private void RemoveLevel( int levelIndex )
		{
			if ( levelIndex < Blueprint.Levels.Count ) {
				Blueprint.RemoveLevel( levelIndex );
			}
		}

		/// <summary>
		/// Builds the removal template on first use, spawns a pooled copy at the position and asks
		/// its component to scan with the given state.
		/// </summary>
		public void CheckItemsAt( int state, Vector3 position )
		{
			if ( DesignItemRemoval == null ) {
				CreateItemRemoval();
			}

			Transform removal = Brivenex.Utility.Pool.Spawn<Transform>( DesignItemRemoval, position, Quaternion.identity );
			Brivenex.Items.DesignItemRemoval itemRemoval = removal.GetComponent( typeof( Brivenex.Items.DesignItemRemoval ) ) as Brivenex.Items.DesignItemRemoval;
			if ( itemRemoval != null ) {
				itemRemoval.Scan( state );
			}
		}

		public void AddItem( Brivenex.Items.Design item )
		{
			if ( item != null ) {
				Blueprint.AddItem( GetLevelIndexAt( item.transform.position.y + 1.5f ), item );
				UpdateDesignCost();
			}
			else {
				Debug.Log( "<color=red>ERROR</color> Item is null" );
			}
		}

		public void AddStaircase( Brivenex.Items.Design item, Brivenex.Items.Staircase.Staircase staircase )
		{
			if ( item != null ) {
				Blueprint.AddStaircase( GetLevelIndexAt( item.transform.position.y ), item, staircase );
				UpdateDesignCost();
			}
			else {
				Debug.Log( "<color=red>ERROR</color> Item is null" );
			}
		}

		public void RemoveItem( Brivenex.Items.Item item )
		{
			if ( item != null ) {
				Blueprint.RemoveItem( item );
				UpdateDesignCost();
			}
		}

		/// <summary>
		/// Makes a kinematic, gravity-free trigger probe, since a Rigidbody is needed for trigger
		/// contacts. The 0.5 by 3 by 0.5 box is centred 1.5 below the origin, so it reaches from
		/// the spawn point down one full level height.
		/// </summary>
		private void CreateItemRemoval()
		{
			GameObject removalObject = new GameObject( "DesignItemRemoval" );
			DesignItemRemoval = removalObject.transform;
			DesignItemRemoval.transform.parent = transform;

			Rigidbody body = removalObject.AddComponent( typeof( Rigidbody ) ) as Rigidbody;
			body.useGravity = false;
			body.isKinematic = true;

			BoxCollider box = removalObject.AddComponent( typeof( BoxCollider ) ) as BoxCollider;
			box.isTrigger = true;
			box.center = new Vector3( 0.0f, -1.5f, 0.0f );
			box.size = new Vector3( 0.5f, 3.0f, 0.5f );

			removalObject.AddComponent( typeof( Brivenex.Items.DesignItemRemoval ) );
		}

		/// <summary>
		/// The reticle is hidden on every call, but the camera, interface and teardown changes
		/// happen only on the first call.
		/// </summary>
		public void Exit()
		{
			Reticle.SetState( Brivenex.City.Design.Reticle.State.NONE );

			if ( !Removing ) {
				Removing = true;
				Brivenex.Player.Player.Instance.CameraTarget.SetParent( Brivenex.Player.Player.Instance.transform, true );
				Brivenex.UserInterface.UserInterface.Instance.SetState( Brivenex.UserInterface.InterfaceState.EQUIPMENT, true );
				Brivenex.Player.Player.Instance.UseLaser( false );
				StartCoroutine( DoDestroy() );
			}
		}

		/// <summary>
		/// Colliders are turned off before the iTween shrink so nothing hits the collapsing levels.
		/// The 0.85-second wait covers the 0.05-second delay plus the 0.75-second tween.
		/// Containers, the level list and the barrier are then cleared before the component's own
		/// GameObject is destroyed.
		/// </summary>
		private IEnumerator DoDestroy()
		{
			for ( int i = 0; i < Blueprint.Levels.Count; i++ ){
				Blueprint.Levels[ i ].SetCollider( false );
			}

			Hashtable hashtable = new Hashtable();
			hashtable.Add( "scale", new Vector3( 1.0f, 0.0f, 1.0f ) );
			hashtable.Add( "time", 0.75f );
			hashtable.Add( "delay", 0.05f );
			hashtable.Add( "easetype", iTween.EaseType.easeInBack );
			iTween.ScaleTo( gameObject, hashtable );

			yield return new WaitForSeconds( 0.85f );

			for ( int i = 0; i < Blueprint.Levels.Count; i++ ){
				Destroy( Blueprint.Levels[ i ].Container.gameObject );
			}
			Blueprint.Levels.Clear();

			BarrierData.Remove( false );

			yield return new WaitForSeconds( 0.1f );

			Destroy( gameObject );
		}

		/// <summary>
		/// Finishes the design. EntryScan must already exist, and path is passed on to
		/// construction.
		/// </summary>
		public void Complete( Vector3[] path )
		{
			EntryScan.Reset();

			Brivenex.Player.Player.Instance.CameraTarget.SetParent( Brivenex.Player.Player.Instance.transform, true );

			float groundArea = 0.0f;
			float upperArea = 0.0f;

			// Counts the levels above the ground level; three levels give 2 stories.
			Blueprint.Stories = Blueprint.Levels.Count - 1;

			for ( int i = 0; i < Blueprint.Levels.Count; i++ ){
				Blueprint.Levels[ i ].UpdateLayers( 3 );
				if ( i == 0 ) {
					// Scales the area and keeps one decimal place; for example, an area of 10
					// gives round(1007.6391) = 1008, so 100.8.
					groundArea += Mathf.Round( 100.76391f * Blueprint.Levels[ i ].GetArea() ) * 0.1f;
					Blueprint.Levels[ i ].Container.gameObject.SetActive( false );
				}
				else {
					upperArea += Mathf.Round( 100.76391f * Blueprint.Levels[ i ].GetArea() ) * 0.1f;
					// GetComponentsInChildren includes the container's own transform, so that
					// container is reactivated afterwards while all of its children stay inactive.
					Transform[] children = Blueprint.Levels[ i ].Container.GetComponentsInChildren<Transform>();
					for ( int j = 0; j < children.Length; j++ ){
						children[ j ].gameObject.SetActive( false );
					}
					Blueprint.Levels[ i ].Container.gameObject.SetActive( true );
				}
			}

			int cost = UpdateDesignCost();
			CityControl.Instance.Wallet.AdjustWallet( -cost );
			CityControl.Instance.Wallet.AdjustWallet( transform.position, Vector3.up * ( Blueprint.Levels.Count * 3.0f ), -UpdateDesignCost(), false );
			// The job system receives the same cost that was computed just above.
			CityControl.Instance.Jobs.JobAction( Brivenex.City.Jobs.Type.CONSTRUCTION, Brivenex.City.Jobs.Component.STRUCTURE_VALUE, cost );

			Brivenex.City.Construction.Structure.Structure structure = new Brivenex.City.Construction.Structure.Structure();
			// The structure uses the same half-width and half-length rounding as the first
			// Initialize, together with the daily revenue from GetDailyRevenue.
			structure.Initialize( Blueprint, UnitRotation,
			                     Mathf.RoundToInt( AreaWidth * 0.5f ),
			                     Mathf.RoundToInt( AreaLength * 0.5f ),
			                     transform.position, GetDailyRevenue() );

			CityControl.Instance.Construction.Construct_Structure( structure, BarrierData, transform.position, transform.rotation, path, BaseHeight );

			Brivenex.UserInterface.UserInterface.Instance.SetState( Brivenex.UserInterface.InterfaceState.EQUIPMENT, true );
			Brivenex.Player.Player.Instance.UseLaser( false );
		}

		/// <summary>
		/// Locks input and then scans the structure's entrances; only the branch with no entrances
		/// unlocks input in this method.
		/// </summary>
		public void EntrySelection()
		{
			UIManager.instance.LockInput();

			List<Brivenex.Items.DesignData> entrances = new List<Brivenex.Items.DesignData>();
			entrances.AddRange( Blueprint.GetEntrances() );

			if ( EntryScan == null ) {
				// The scanner is loaded from Resources once and kept under this transform, so
				// later calls reuse it after Reset.
				GameObject scanner = Instantiate( Resources.Load( "Design/Entrance/EntryScanner", typeof( GameObject ) ) as GameObject );
				scanner.transform.parent = transform;
				EntryScan = scanner.GetComponent( typeof( EntryScan ) ) as EntryScan;
			}

			EntryScan.Reset();

			if ( entrances.Count > 0 ) {
				EntryScan.Scan( transform.position, entrances, UnitRotation, AreaWidth, AreaLength );
			}
			else {
				Debug.Log( "<color=red>ERROR</color>: No entrances found on structure." );
				UIManager.instance.ForcedUnlock();
			}
		}

		public void SelectEntrance( Vector3[] path )
		{
			EntryScan.DisplayPath( path );
		}

		/// <summary>
		/// Destroys the object straight away, without the shrink animation, barrier removal or
		/// camera and interface changes that Exit performs.
		/// </summary>
		public void Remove()
		{
			Destroy( gameObject );
		}
	}
}

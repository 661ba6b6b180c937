/*
 * Drives the building-design screen: it shows the design's running cost, forwards controller input
 * to an action bar, switches menu substates that also set the design reticle, and edits the roof
 * of a storey. OnEnable subscribes to item picks and cost changes and opens the DESIGN_DESIGN
 * substate. SetInput adds or removes the input handlers. Picked items go through OnSelectItem,
 * which either arms the reticle for placement or, for materials, writes into RoofData in the slot
 * chosen earlier by SetListenState. The RoofData field must be loaded by SetMenuSubstate_Roof or
 * SetStyle before the slider and toggle handlers run, and each edit ends in UpdateRoof.
 */
using Brivenex.City.Design;
using Brivenex.City.Design.Roof;

using Brivenex.UserInterface.Item;
using Brivenex.UserInterface.Overhead;
using Brivenex.UserInterface.EntrySelect;

using System.Collections.Generic;

using UnityEngine;

namespace Brivenex.UserInterface
{

	/// <summary>
	/// Screen component for design mode; most public methods are handlers wired to input events or
	/// to action bar entries.
	/// </summary>
	public class Design : Interface
	{
		[ SerializeField ]	public ActionBar							ActionBar;
		[ SerializeField ]	public DropDown.Structure					StructureType;

		/// <summary>
		/// Current menu substate. The SetMenuSubstate overloads keep it in step with the action bar
		/// and the reticle, but none of them changes it when ActionBar is null.
		/// </summary>
		[ SerializeField ]	public Substate								Substate;
		[ SerializeField ]	public Text.Text							StructureCost;
		/// <summary>
		/// Roof settings being edited, taken from the storey's level in SetMenuSubstate_Roof, or in
		/// SetStyle when that level has no roof yet; every slider and toggle handler reads and
		/// writes this field.
		/// </summary>
		[ SerializeField ]	public City.Design.Roof.Data									RoofData;

		/// <summary>
		/// Selects where the next FLOORING or WALLS pick goes in OnSelectItem: 2 secondary
		/// flooring, 3 parapet, 1 secondary siding, 5 dormer siding. Any flooring, walls, roofing
		/// or dormer pick resets it to -1.
		/// </summary>
		[ SerializeField ]	public int									ListenState;

		/// <summary>
		/// Entrance chosen during entry selection; while selected it carries an overhead icon, and
		/// Complete passes its Path to the design.
		/// </summary>
		[ SerializeField ]	public EntrySelectItem						SelectedEntrance;

		private void Start()
		{
			// Unity runs OnEnable before Start, so the label first reads "$0" and is then replaced
			// here with the computed cost.
			Initialize();
		}

		private void Initialize()
		{
			// With no design instance the label keeps the "$0" written in OnEnable.
			if( Brivenex.City.Design.Design.Instance != null )
				OnValueChange( Brivenex.City.Design.Design.Instance.UpdateDesignCost() );
		}

		public void OnEnable()
		{
			// Resets the cost label on every enable; later changes come in through the
			// Design.OnValueChange subscription below.
			OnValueChange( 0 );

            #region == Listeners ==

			// Each listening_ flag records an active subscription, so enabling twice does not add
			// a handler twice, which would make it run twice per event.
			if( !this.listening_ItemMenu_OnSelectItem )
			{
				ItemMenu.ItemMenu.OnSelectItem += OnSelectItem;
				this.listening_ItemMenu_OnSelectItem = true;
			}

            if( !this.listening_Design_OnValueChange )
            {
            	Brivenex.City.Design.Design.OnValueChange += OnValueChange;
            	this.listening_Design_OnValueChange = true;
            }

            #endregion == Listeners ==

			// This overload populates the action bar with false, unlike the single-argument int
			// overload.
			SetMenuSubstate( Substate.DESIGN_DESIGN );
		}

		#region == Input ==

		/// <summary>
		/// Drops the input handlers as well as both event subscriptions, so a disabled panel no
		/// longer reacts to picks, cost changes or buttons.
		/// </summary>
		public override void OnDisable()
		{
			SetInput( false );

            #region == Listeners ==

			if( this.listening_ItemMenu_OnSelectItem )
			{
				ItemMenu.ItemMenu.OnSelectItem -= OnSelectItem;
				this.listening_ItemMenu_OnSelectItem = false;
			}

			if( this.listening_Design_OnValueChange )
			{
				Brivenex.City.Design.Design.OnValueChange -= OnValueChange;
				this.listening_Design_OnValueChange = false;
			}

            #endregion == Listeners ==
		}

		/// <summary>
		/// true subscribes the ten input handlers and false removes them. Each step is guarded by
		/// its flag, so repeating a call with the same value changes nothing.
		/// </summary>
		public override void SetInput( bool state )
		{
			if( state )
			{
	            if( !this.listening_InterfaceInput_OnActionPrimary )
	            {
	                Input.InterfaceInput.OnActionPrimary += ActionPrimary;
	                this.listening_InterfaceInput_OnActionPrimary = true;
	            }

	            if( !this.listening_InterfaceInput_OnActionMain )
	            {
	                Input.InterfaceInput.OnActionMain += ActionMain;
	                this.listening_InterfaceInput_OnActionMain = true;
	            }

	            if( !this.listening_InterfaceInput_OnActionLeft )
	            {
	                Input.InterfaceInput.OnActionLeft += ActionLeft;
	                this.listening_InterfaceInput_OnActionLeft = true;
	            }

	            if( !this.listening_InterfaceInput_OnActionRight )
	            {
	                Input.InterfaceInput.OnActionRight += ActionRight;
	                this.listening_InterfaceInput_OnActionRight = true;
	            }

	            if( !this.listening_InterfaceInput_OnNavigateUp )
	            {
	                Input.InterfaceInput.OnNavigateUp += NavigateUp;
	                this.listening_InterfaceInput_OnNavigateUp = true;
	            }

	            if( !this.listening_InterfaceInput_OnNavigateDown )
	            {
	                Input.InterfaceInput.OnNavigateDown += NavigateDown;
	                this.listening_InterfaceInput_OnNavigateDown = true;
	            }

	            if( !this.listening_InterfaceInput_OnNavigateRight )
	            {
	                Input.InterfaceInput.OnNavigateRight += NavigateRight;
	                this.listening_InterfaceInput_OnNavigateRight = true;
	            }

	            if( !this.listening_InterfaceInput_OnNavigateLeft )
	            {
	                Input.InterfaceInput.OnNavigateLeft += NavigateLeft;
	                this.listening_InterfaceInput_OnNavigateLeft = true;
	            }

	            if( !this.listening_InterfaceInput_OnActionNext )
	            {
	            	// The next and previous buttons change storeys; IncreaseLevel and
	            	// DecreaseLevel act only when state is true.
	            	Input.InterfaceInput.OnActionNext += IncreaseLevel;
	            	this.listening_InterfaceInput_OnActionNext = true;
	            }

	            if( !this.listening_InterfaceInput_OnActionPrevious )
	            {
	            	Input.InterfaceInput.OnActionPrevious += DecreaseLevel;
	            	this.listening_InterfaceInput_OnActionPrevious = true;
	            }
	        }
	        else
	        {
	            if( this.listening_InterfaceInput_OnActionPrimary )
	            {
	                Input.InterfaceInput.OnActionPrimary -= ActionPrimary;
	                this.listening_InterfaceInput_OnActionPrimary = false;
	            }

	            if( this.listening_InterfaceInput_OnActionMain )
	            {
	                Input.InterfaceInput.OnActionMain -= ActionMain;
	                this.listening_InterfaceInput_OnActionMain = false;
	            }

	            if( this.listening_InterfaceInput_OnActionLeft )
	            {
	                Input.InterfaceInput.OnActionLeft -= ActionLeft;
	                this.listening_InterfaceInput_OnActionLeft = false;
	            }

	            if( this.listening_InterfaceInput_OnActionRight )
	            {
	                Input.InterfaceInput.OnActionRight -= ActionRight;
	                this.listening_InterfaceInput_OnActionRight = false;
	            }

	            if( this.listening_InterfaceInput_OnNavigateUp )
	            {
	                Input.InterfaceInput.OnNavigateUp -= NavigateUp;
	                this.listening_InterfaceInput_OnNavigateUp = false;
	            }

	            if( this.listening_InterfaceInput_OnNavigateDown )
	            {
	                Input.InterfaceInput.OnNavigateDown -= NavigateDown;
	                this.listening_InterfaceInput_OnNavigateDown = false;
	            }

	            if( this.listening_InterfaceInput_OnNavigateRight )
	            {
	                Input.InterfaceInput.OnNavigateRight -= NavigateRight;
	                this.listening_InterfaceInput_OnNavigateRight = false;
	            }

	            if( this.listening_InterfaceInput_OnNavigateLeft )
	            {
	                Input.InterfaceInput.OnNavigateLeft -= NavigateLeft;
	                this.listening_InterfaceInput_OnNavigateLeft = false;
	            }

	            if( this.listening_InterfaceInput_OnActionNext )
	            {
	            	Input.InterfaceInput.OnActionNext -= IncreaseLevel;
	            	this.listening_InterfaceInput_OnActionNext = false;
	            }

	            if( this.listening_InterfaceInput_OnActionPrevious )
	            {
	            	Input.InterfaceInput.OnActionPrevious -= DecreaseLevel;
	            	this.listening_InterfaceInput_OnActionPrevious = false;
	            }
	        }
		}

		#endregion == Input ==

		public override void ActionPrimary( bool state )
		{
			// Primary presses are ignored while the action bar reports IsHiding or IsDisplaying.
			if( this.ActionBar.IsHiding || this.ActionBar.IsDisplaying )
				return;

			base.ActionPrimary( state );
		}

		/// <summary>
		/// Left, right and main go to the action bar instead of the base class, and are dropped
		/// when no action bar is assigned.
		/// </summary>
		public override void ActionLeft( bool state )
		{
			if( this.ActionBar != null )
				this.ActionBar.ActionLeft( state );
		}

		public override void ActionRight( bool state )
		{
			if( this.ActionBar != null )
				this.ActionBar.ActionRight( state );
		}

		public override void ActionMain( bool state )
		{
			if( this.ActionBar != null )
				this.ActionBar.ActionMain( state );
		}

		/// <summary>
		/// Null data returns to DESIGN_DECORATE. Doors, windows, wall lights and wall items open
		/// DESIGN_DECORATE_ACTIVE and stairs open DESIGN_DECORATE_STAIRS; each of these is also
		/// handed to the reticle. Material types write into RoofData instead. Any other item type
		/// only refreshes the controller map.
		/// </summary>
		public void OnSelectItem( Brivenex.Items.Data data )
		{
			if( data == null )
			{
				if( this.Substate != Substate.DESIGN_DECORATE )
					SetMenuSubstate( Substate.DESIGN_DECORATE, true );
			}
			else
			{
				switch( data.ItemType )
				{
					case Brivenex.Items.ItemType.DOORS:
						SetMenuSubstate( Substate.DESIGN_DECORATE_ACTIVE, true );
						Brivenex.City.Design.Design.Instance.Reticle.SetItem( data );
						break;
					case Brivenex.Items.ItemType.WINDOWS:
						SetMenuSubstate( Substate.DESIGN_DECORATE_ACTIVE, true );
						Brivenex.City.Design.Design.Instance.Reticle.SetItem( data );
						break;
					case Brivenex.Items.ItemType.STAIRS:
						SetMenuSubstate( Substate.DESIGN_DECORATE_STAIRS, true );
						Brivenex.City.Design.Design.Instance.Reticle.SetItem( data );
						break;
					case Brivenex.Items.ItemType.WALL_LIGHT:
						SetMenuSubstate( Substate.DESIGN_DECORATE_ACTIVE, true );
						Brivenex.City.Design.Design.Instance.Reticle.SetItem( data );
						break;
					case Brivenex.Items.ItemType.WALL_ITEM:
						SetMenuSubstate( Substate.DESIGN_DECORATE_ACTIVE, true );
						Brivenex.City.Design.Design.Instance.Reticle.SetItem( data );
						break;

					case Brivenex.Items.ItemType.FLOORING:
						// Example: after SetListenState(3), a flooring pick becomes
						// ParapetMaterial, the roof is rebuilt and ListenState returns to -1. With
						// any other value the pick changes nothing, but the reset still happens.
						if( ListenState == 2 )
						{
							RoofData.SecondaryMaterial_Flooring = data;
							UpdateRoof();;
						}
						else if( ListenState == 3 )
						{
							RoofData.ParapetMaterial = data;
							UpdateRoof();
						}

						ListenState = -1;
						break;

					case Brivenex.Items.ItemType.WALLS:
						if( ListenState == 1 )
						{
							RoofData.SecondaryMaterial_Siding = data;
							UpdateRoof();
						}
						else if( ListenState == 5 )
						{
							RoofData.DormerSidingMaterial = data;
							UpdateRoof();
						}

						ListenState = -1;
						break;

					case Brivenex.Items.ItemType.ROOFING:
						// Roofing and dormer picks ignore ListenState and always replace their own
						// material.
						RoofData.PrimaryMaterial = data;
						UpdateRoof();;

						ListenState = -1;
						break;

					case Brivenex.Items.ItemType.DORMERS:
						RoofData.DormerWindowMaterial = data;
						UpdateRoof();;

						ListenState = -1;
						break;
				}
			}

			// Runs on every path, including null data and unhandled item types.
			InputControl.Instance.SetControllerMap();
		}

		public void OnValueChange( int value )
		{
			// "{0:n0}" adds group separators and drops decimals using the current culture; for
			// example 1234567 gives "$1,234,567" under en-US.
			this.StructureCost.Content.Text = "$" + string.Format( "{0:n0}", value );
		}

		#region == Menus ==

		public override void Select( Item.Item target )
		{
			base.Select( target );
		}

		/// <summary>
		/// Opens the roof menu for the design's current storey. It needs an action bar, a design
		/// instance and a blueprint, and it rejects storey index 0.
		/// </summary>
		public void SetMenuSubstate_Roof()
		{
			if( this.ActionBar != null )
			{
				if( Brivenex.City.Design.Design.Instance == null ||
					Brivenex.City.Design.Design.Instance.Blueprint == null )
					return;

				// From the ground storey it first steps up one level, because index 0 is refused
				// just below.
				if( Brivenex.City.Design.Design.Instance.LevelIndex == 0 )
					Brivenex.City.Design.Design.Instance.IncreaseLevel();

				// Rejects index 0 and any index past the last level. Example: with Levels.Count 1,
				// every index is either 0 or at least 1, so a single-level blueprint never opens
				// this menu.
				if( Brivenex.City.Design.Design.Instance.LevelIndex == 0 ||
					Brivenex.City.Design.Design.Instance.LevelIndex >= Brivenex.City.Design.Design.Instance.Blueprint.Levels.Count )
				{
					Debug.Log( "<color=orange>Count</color>: " + Brivenex.City.Design.Design.Instance.Blueprint.Levels.Count + " >= " + Brivenex.City.Design.Design.Instance.LevelIndex );
					return;
				}

				// A storey with no roof data gets the roof type picker; SetStyle then creates the
				// data.
				if( Brivenex.City.Design.Design.Instance.Blueprint.Levels[ Brivenex.City.Design.Design.Instance.LevelIndex ].RoofData == null )
				{
					SetMenuSubstate( (int)Substate.DESIGN_ROOF_TYPE );
					return;
				}

				RoofData = Brivenex.City.Design.Design.Instance.Blueprint.Levels[ Brivenex.City.Design.Design.Instance.LevelIndex ].RoofData;

				// The substate follows roof type and flags: ACTIVE means UseParapets is set, and
				// for mansard the second ACTIVE/INACTIVE tracks UseDormers. Unlike SetRoofMenu,
				// this assigns Substate directly and leaves the StructureType items untouched.
				switch( RoofData.RoofType )
				{
					case RoofType.HIPPED:
						if( RoofData.UseParapets )
							this.Substate = Substate.DESIGN_ROOF_HIPPED_ACTIVE;
						else
							this.Substate = Substate.DESIGN_ROOF_HIPPED_INACTIVE;
						break;

					case RoofType.MANSARD:
						if( RoofData.UseParapets )
						{
							if( RoofData.UseDormers )
								this.Substate = Substate.DESIGN_ROOF_MANSARD_ACTIVE_ACTIVE;
							else
								this.Substate = Substate.DESIGN_ROOF_MANSARD_ACTIVE_INACTIVE;
						}
						else
						{
							if( RoofData.UseDormers )
								this.Substate = Substate.DESIGN_ROOF_MANSARD_INACTIVE_ACTIVE;
							else
								this.Substate = Substate.DESIGN_ROOF_MANSARD_INACTIVE_INACTIVE;
						}
						break;

					case RoofType.GABLED:
						if( RoofData.UseParapets )
							this.Substate = Substate.DESIGN_ROOF_GABLED_ACTIVE;
						else
							this.Substate = Substate.DESIGN_ROOF_GABLED_INACTIVE;
						break;

					case RoofType.LEAN_TO:
						if( RoofData.UseParapets )
							this.Substate = Substate.DESIGN_ROOF_LEAN_TO_ACTIVE;
						else
							this.Substate = Substate.DESIGN_ROOF_LEAN_TO_INACTIVE;
						break;

					case RoofType.SAWTOOTH:
						if( RoofData.UseParapets )
							this.Substate = Substate.DESIGN_ROOF_SAWTOOTH_ACTIVE;
						else
							this.Substate = Substate.DESIGN_ROOF_SAWTOOTH_INACTIVE;
						break;

					case RoofType.BARREL:
						if( RoofData.UseParapets )
							this.Substate = Substate.DESIGN_ROOF_BARREL_ACTIVE;
						else
							this.Substate = Substate.DESIGN_ROOF_BARREL_INACTIVE;
						break;

					case RoofType.STEEPLE:
						if( RoofData.UseParapets )
							this.Substate = Substate.DESIGN_ROOF_STEEPLE_ACTIVE;
						else
							this.Substate = Substate.DESIGN_ROOF_STEEPLE_INACTIVE;
						break;
				}

				// A roof type matched by no case keeps the previous Substate, which is still
				// repopulated here.
				this.ActionBar.Populate( this.Substate, true, -1 );

				if( Brivenex.City.Design.Design.Instance != null )
					Brivenex.City.Design.Design.Instance.SetReticleState( this.Substate );
			}
		}

		/// <summary>
		/// The int overloads cast to Substate. This one populates with true, while the
		/// single-argument Substate overload uses false; the two-argument forms pass state through.
		/// </summary>
		public override void SetMenuSubstate( int substate )
		{
			Debug.Log( "Brivenex.UserInterface.Design.<color=blue>SetMenuSubstate</color>: " + substate );

			if( this.ActionBar != null )
			{
				this.Substate = (Substate)substate;

				this.ActionBar.Populate( this.Substate, true, -1 );

				if( Brivenex.City.Design.Design.Instance != null )
					Brivenex.City.Design.Design.Instance.SetReticleState( this.Substate );

				// Structure type items are disabled only during entry selection and enabled in
				// every other substate.
				if( this.Substate == Substate.DESIGN_ENTRY_SELECT )
					this.StructureType.SetItemStates( false );
				else
					this.StructureType.SetItemStates( true );
			}
		}

		public override void SetMenuSubstate( int substate, bool state )
		{
			Debug.Log( "Brivenex.UserInterface.Design.<color=blue>SetMenuSubstate</color>: " + substate + ", " + state );

			if( this.ActionBar != null )
			{
				this.Substate = (Substate)substate;

				this.ActionBar.Populate( (Substate)substate, state, -1 );

				if( Brivenex.City.Design.Design.Instance != null )
					Brivenex.City.Design.Design.Instance.SetReticleState( this.Substate );

				if( this.Substate == Substate.DESIGN_ENTRY_SELECT )
					this.StructureType.SetItemStates( false );
				else
					this.StructureType.SetItemStates( true );
			}
		}

		public override void SetMenuSubstate( Substate substate )
		{
			Debug.Log( "Brivenex.UserInterface.Design.<color=blue>SetMenuSubstate</color>: " + substate );

			if( this.ActionBar != null )
			{
				this.Substate = substate;

				// Populates with false here, where the int overload above uses true.
				this.ActionBar.Populate( substate, false, -1 );

				if( Brivenex.City.Design.Design.Instance != null )
					Brivenex.City.Design.Design.Instance.SetReticleState( this.Substate );

				if( substate == Substate.DESIGN_ENTRY_SELECT )
					this.StructureType.SetItemStates( false );
				else
					this.StructureType.SetItemStates( true );
			}
		}

		public override void SetMenuSubstate( Substate substate, bool state )
		{
			Debug.Log( "SetMenuSubstate: " + substate + ", " + state );

			if( this.ActionBar != null )
			{
				this.Substate = substate;

				this.ActionBar.Populate( substate, state, -1 );

				if( Brivenex.City.Design.Design.Instance != null )
					Brivenex.City.Design.Design.Instance.SetReticleState( this.Substate );

				if( this.Substate == Substate.DESIGN_ENTRY_SELECT )
					this.StructureType.SetItemStates( false );
				else
					this.StructureType.SetItemStates( true );
			}
		}

		/// <summary>
		/// Maps roof type and flags to the same substates as SetMenuSubstate_Roof, but goes through
		/// SetMenuSubstate with true, so the StructureType items are updated too. RoofData must be
		/// non-null.
		/// </summary>
		public void SetRoofMenu()
		{
			Debug.Log( "<color=orange>SetRoofMenu</color>" );

			switch( RoofData.RoofType )
			{
				case RoofType.HIPPED:
					if( RoofData.UseParapets )
						SetMenuSubstate( Substate.DESIGN_ROOF_HIPPED_ACTIVE, true );
					else
						SetMenuSubstate( Substate.DESIGN_ROOF_HIPPED_INACTIVE, true );
					break;

				case RoofType.MANSARD:
					if( RoofData.UseParapets )
					{
						if( RoofData.UseDormers )
							SetMenuSubstate( Substate.DESIGN_ROOF_MANSARD_ACTIVE_ACTIVE, true );
						else
							SetMenuSubstate( Substate.DESIGN_ROOF_MANSARD_ACTIVE_INACTIVE, true );
					}
					else
					{
						if( RoofData.UseDormers )
							SetMenuSubstate( Substate.DESIGN_ROOF_MANSARD_INACTIVE_ACTIVE, true );
						else
							SetMenuSubstate( Substate.DESIGN_ROOF_MANSARD_INACTIVE_INACTIVE, true );
					}
					break;

				case RoofType.GABLED:
					if( RoofData.UseParapets )
						SetMenuSubstate( Substate.DESIGN_ROOF_GABLED_ACTIVE, true );
					else
						SetMenuSubstate( Substate.DESIGN_ROOF_GABLED_INACTIVE, true );
					break;

				case RoofType.LEAN_TO:
					if( RoofData.UseParapets )
						SetMenuSubstate( Substate.DESIGN_ROOF_LEAN_TO_ACTIVE, true );
					else
						SetMenuSubstate( Substate.DESIGN_ROOF_LEAN_TO_INACTIVE, true );
					break;

				case RoofType.SAWTOOTH:
					if( RoofData.UseParapets )
						SetMenuSubstate( Substate.DESIGN_ROOF_SAWTOOTH_ACTIVE, true );
					else
						SetMenuSubstate( Substate.DESIGN_ROOF_SAWTOOTH_INACTIVE, true );
					break;

				case RoofType.BARREL:
					if( RoofData.UseParapets )
						SetMenuSubstate( Substate.DESIGN_ROOF_BARREL_ACTIVE, true );
					else
						SetMenuSubstate( Substate.DESIGN_ROOF_BARREL_INACTIVE, true );
					break;

				case RoofType.STEEPLE:
					if( RoofData.UseParapets )
						SetMenuSubstate( Substate.DESIGN_ROOF_STEEPLE_ACTIVE, true );
					else
						SetMenuSubstate( Substate.DESIGN_ROOF_STEEPLE_INACTIVE, true );
					break;
			}
		}

		#endregion == Menus ==

		#region == Functions ==

		/// <summary>
		/// Acts only on press (state true); release events are ignored.
		/// </summary>
		public void IncreaseLevel( bool state )
		{
			if( state )
				Brivenex.City.Design.Design.Instance.IncreaseLevel();
		}

		public void DecreaseLevel( bool state )
		{
			if( state )
				Brivenex.City.Design.Design.Instance.DecreaseLevel();
		}

		public void PlaceItem()
		{
			// Places whatever item OnSelectItem last handed to the reticle.
			Brivenex.City.Design.Design.Instance.Reticle.PlaceItem();
		}

		public void RemoveItem()
		{
			// Does nothing when the city control or its item control is missing.
			if( City.CityControl.Instance != null && City.CityControl.Instance.ItemControl != null )
				City.CityControl.Instance.ItemControl.Remove( true, true );
		}

		public void EntryScan()
		{
			Brivenex.City.Design.Design.Instance.EntrySelection();
		}

		public void Save()
		{
			// The interface state changes first, then the design's display layers are turned off.
			UserInterface.Instance.SetState( InterfaceState.BLUEPRINTS_SAVE, false );
			Brivenex.City.Design.Design.Instance.SetDisplayLayers( false );
		}

		public void Exit()
		{
			Brivenex.City.Design.Design.Instance.Exit();
		}

		public void Zoom( float value )
		{
			Camera.GameCamera.Instance.Zoom( value );
		}

		public void Rotate( float value )
		{
			// Only the first rotation axis is driven; the second is always 0.
			Camera.GameCamera.Instance.Rotate( value, 0.0f );
		}

		public void Move_Vertical( float value )
		{
			// Vertical input is the first Move argument and horizontal input is the second.
			Player.Player.Instance.CameraTarget.Move( value, 0.0f );
		}

		public void Move_Horizontal( float value )
		{
			Player.Player.Instance.CameraTarget.Move( 0.0f, value );
		}

		public void ConfirmRoof()
		{
			Level level = Brivenex.City.Design.Design.Instance.GetLevel();
			// Passes the edited RoofData to the level through UpdateRoofDesign, separate from the
			// UpdateRoof calls made during editing.
			level.UpdateRoofDesign( RoofData );
		}

		public void CancelRoof()
		{
			Level level = Brivenex.City.Design.Design.Instance.GetLevel();
			// Asks the level to reset its roof; the RoofData field here is not cleared.
			level.ResetRoof();
		}

		/// <summary>
		/// The roof type bar's pick, by RoofType's value.
		/// </summary>
		public void SetStyle( int roofType )
		{
			// The cast keeps any int. A value that matches no RoofType case is still stored and
			// rebuilt, but SetRoofMenu leaves the menu unchanged.
			SetStyle( (RoofType)roofType );
		}

		public void SetStyle( RoofType roofType )
		{
			Debug.Log( "SetStyle: " + roofType );

			// A storey without roof data gets its roof with the first style picked; SetData reads
			// the r_ material getters, which fill in the design's default materials.
			Level level = Brivenex.City.Design.Design.Instance.GetLevel();
			if( level.RoofData == null )
			{
				level.Create_Roofing();
				level.RoofData.SetData( level.RoofData );
				RoofData = level.RoofData;
			}

			// When the level already has roof data, the RoofData field is not reloaded here, so it
			// must already hold that data from SetMenuSubstate_Roof. The type is set before
			// SetRoofMenu so the new menu matches it.
			RoofData.RoofType = roofType;

			SetRoofMenu();
			UpdateRoof();
		}

		public void SetStyleHeight( UISlider slider )
		{
			Debug.Log( "SetStyleHeight: " + slider.Value );

			// Slider pattern shared by the handlers below: read the derived value, write the raw
			// slider value through the r_ setter, rebuild only when the derived value changed,
			// then write the stored r_ value back to the slider. Two slider positions that give
			// the same RoofHeight therefore skip the rebuild.
			float oldHeight = RoofData.RoofHeight;

			RoofData.r_RoofHeightValue = slider.Value;

			if( oldHeight != RoofData. RoofHeight )
				UpdateRoof();

			// The slider is set to the value the data holds after the write, so it shows what the
			// data kept.
			slider.Value = RoofData.r_RoofHeightValue;
		}

		public void SetStyleMansardBaseDepth( UISlider slider )
		{
			float oldHeight = RoofData.BaseDepth;

			// Mansard base depth follows the same compare-and-rebuild pattern.
			RoofData.r_BaseDepthValue = slider.Value;

			if( oldHeight != RoofData.BaseDepth )
				UpdateRoof();

			slider.Value = RoofData.r_BaseDepthValue;
		}

		public void SetStyleMansardTopDepth( UISlider slider )
		{
			float oldHeight = RoofData.TopDepth;

			RoofData.r_TopDepthValue = slider.Value;

			if( oldHeight != RoofData.TopDepth )
				UpdateRoof();

			slider.Value = RoofData.r_TopDepthValue;
		}

		public void SetStyleDirection( UISlider slider )
		{
			float oldHeight = RoofData.RoofDirection;

			RoofData.r_RoofDirectionValue = slider.Value;

			if( oldHeight != RoofData.RoofDirection )
				UpdateRoof();

			slider.Value = RoofData.r_RoofDirectionValue;
		}

		public void SetStyleTeeth( UISlider slider )
		{
			// The tooth count is compared as a float; only a change in the derived NumberOfTeeth
			// triggers a rebuild.
			float oldHeight = RoofData.NumberOfTeeth;

			RoofData.r_NumberOfTeethValue = slider.Value;

			if( oldHeight != RoofData.NumberOfTeeth )
				UpdateRoof();

			slider.Value = RoofData.r_NumberOfTeethValue;
		}

		public void SetStyleSegments( UISlider slider )
		{
			float oldHeight = RoofData.NumberOfSegments;

			// The segment count works like the tooth count.
			RoofData.r_NumberOfSegmentsValue = slider.Value;

			if( oldHeight != RoofData.NumberOfSegments )
				UpdateRoof();

			slider.Value = RoofData.r_NumberOfSegmentsValue;
		}

		public void SetParapetState()
		{
			// Flips the parapet flag; calling twice restores it. The menu is rebuilt before the
			// roof because the available substates depend on this flag.
			RoofData.UseParapets = !RoofData.UseParapets;

			SetRoofMenu();
			UpdateRoof();
		}

		public void SetParapetHeight( UISlider slider )
		{
			float oldHeight = RoofData.ParapetHeight;

			// Parapet height, front depth and back depth all follow the same slider pattern.
			RoofData.r_ParapetHeightValue = slider.Value;

			if( oldHeight != RoofData.ParapetHeight )
				UpdateRoof();

			slider.Value = RoofData.r_ParapetHeightValue;
		}

		public void SetParapetFrontDepth( UISlider slider )
		{
			float oldHeight = RoofData.ParapetFrontDepth;

			RoofData.r_ParapetFrontDepthValue = slider.Value;

			if( oldHeight != RoofData.ParapetFrontDepth )
				UpdateRoof();

			slider.Value = RoofData.r_ParapetFrontDepthValue;
		}

		public void SetParapetBackDepth( UISlider slider )
		{
			float oldHeight = RoofData.ParapetBackDepth;

			RoofData.r_ParapetBackDepthValue = slider.Value;

			if( oldHeight != RoofData.ParapetBackDepth )
				UpdateRoof();

			slider.Value = RoofData.r_ParapetBackDepthValue;
		}

		public void SetDormerState()
		{
			// Only the mansard substates depend on UseDormers, yet the flag toggles and the roof
			// rebuilds for any roof type.
			RoofData.UseDormers = !RoofData.UseDormers;

			SetRoofMenu();
			UpdateRoof();
		}

		public void SetDormerHeight( UISlider slider )
		{
			float oldHeight = RoofData.DormerHeight;

			// The dormer sliders below all follow the same compare-and-rebuild pattern.
			RoofData.r_DormerHeightValue = slider.Value;

			if( oldHeight != RoofData.DormerHeight )
				UpdateRoof();

			slider.Value = RoofData.r_DormerHeightValue;
		}

		public void SetDormerHeightRatio( UISlider slider )
		{
			float oldHeight = RoofData.DormerHeightRatio;

			RoofData.r_DormerHeightRatioValue = slider.Value;

			if( oldHeight != RoofData.DormerHeightRatio )
				UpdateRoof();

			slider.Value = RoofData.r_DormerHeightRatioValue;
		}

		public void SetDormerWidth( UISlider slider )
		{
			float oldHeight = RoofData.DormerWidth;

			RoofData.r_DormerWidthValue = slider.Value;

			if( oldHeight != RoofData.DormerWidth )
				UpdateRoof();

			slider.Value = RoofData.r_DormerWidthValue;
		}

		public void SetDormerSpacing( UISlider slider )
		{
			float oldHeight = RoofData.DormerSpacing;

			RoofData.r_DormerSpacingValue = slider.Value;

			if( oldHeight != RoofData.DormerSpacing )
				UpdateRoof();

			slider.Value = RoofData.r_DormerSpacingValue;
		}

		public void SetDormerRoofHeight( UISlider slider )
		{
			float oldHeight = RoofData.DormerRoofHeight;

			RoofData.r_DormerRoofHeightValue = slider.Value;

			if( oldHeight != RoofData.DormerRoofHeight )
				UpdateRoof();

			slider.Value = RoofData.r_DormerRoofHeightValue;
		}

		public void SetListenState( int index )
		{
			// Has to be called before the material pick it applies to; OnSelectItem consumes the
			// value and resets it.
			ListenState = index;
		}

		public void UpdateRoof()
		{
			// Rebuilds the roof of the level returned by GetLevel from the RoofData field; every
			// roof edit ends here.
			Level level = Brivenex.City.Design.Design.Instance.GetLevel();
			level.UpdateRoof( RoofData );
		}

		public void SetEntrance( EntrySelectItem entrance )
		{
			// Choosing the already selected entrance does nothing. Otherwise the old icon is
			// removed (guarded against missing parts), the new entrance is stored and sent to the
			// design, and an icon is added 2.5 units above it. The new entrance must be non-null
			// with a DesignItem, since those fields are read without checks.
			if( entrance != SelectedEntrance )
			{
				if( SelectedEntrance != null &&
					SelectedEntrance.DesignData != null &&
					SelectedEntrance.DesignData.DesignItem != null &&
					SelectedEntrance.DesignData.DesignItem.transform != null )
					UserInterface.Instance.Overhead.Remove( SelectedEntrance.DesignData.DesignItem.transform );

				SelectedEntrance = entrance;

				Brivenex.City.Design.Design.Instance.SelectEntrance( SelectedEntrance.Path );

				UserInterface.Instance.Overhead.Add( SelectedEntrance.DesignData.DesignItem.transform, new Vector3( 0.0f, 2.5f, 0.0f ), IconType.PLAYER_ACTION, 9, Color.white );
			}
		}

		public void RemoveEntrance( EntrySelectItem entrance )
		{
			// Removes the icon of the selected entrance only when a different entrance is passed;
			// RemoveEntrance(SelectedEntrance) does nothing. SelectedEntrance itself is never
			// cleared here.
			if( entrance != null &&
				SelectedEntrance != null &&
				SelectedEntrance.DesignData != null &&
				SelectedEntrance.DesignData.DesignItem != null &&
				entrance != SelectedEntrance )
				UserInterface.Instance.Overhead.Remove( SelectedEntrance.DesignData.DesignItem.transform );
		}

		public void ViewEntrance( EntrySelectItem entrance )
		{
			// Moves the camera target to the entrance item's position and rotation.
			if( entrance != null )
				Player.Player.Instance.CameraTarget.SetPosition( entrance.DesignData.DesignItem.transform.position, entrance.DesignData.DesignItem.transform.rotation );
		}

		public void Complete()
		{
			// Without a selection nothing happens; with one, the icon is removed before the design
			// completes with that entrance's path. SelectedEntrance stays set.
			if( SelectedEntrance != null )
			{
				UserInterface.Instance.Overhead.Remove( SelectedEntrance.DesignData.DesignItem.transform );
				Brivenex.City.Design.Design.Instance.Complete( SelectedEntrance.Path );
			}
		}

		public bool is_RoofSubstate( Substate substate )
		{
			// True only for the sixteen roof-style substates set by SetRoofMenu and
			// SetMenuSubstate_Roof; DESIGN_ROOF_TYPE is not one of them. Every call logs its
			// result.
			if( substate == Substate.DESIGN_ROOF_HIPPED_INACTIVE ||
				substate == Substate.DESIGN_ROOF_HIPPED_ACTIVE ||
				substate == Substate.DESIGN_ROOF_MANSARD_INACTIVE_INACTIVE ||
				substate == Substate.DESIGN_ROOF_MANSARD_INACTIVE_ACTIVE ||
				substate == Substate.DESIGN_ROOF_MANSARD_ACTIVE_INACTIVE ||
				substate == Substate.DESIGN_ROOF_MANSARD_ACTIVE_ACTIVE ||
				substate == Substate.DESIGN_ROOF_GABLED_INACTIVE ||
				substate == Substate.DESIGN_ROOF_GABLED_ACTIVE ||
				substate == Substate.DESIGN_ROOF_LEAN_TO_INACTIVE ||
				substate == Substate.DESIGN_ROOF_LEAN_TO_ACTIVE ||
				substate == Substate.DESIGN_ROOF_SAWTOOTH_INACTIVE ||
				substate == Substate.DESIGN_ROOF_SAWTOOTH_ACTIVE ||
				substate == Substate.DESIGN_ROOF_BARREL_INACTIVE ||
				substate == Substate.DESIGN_ROOF_BARREL_ACTIVE ||
				substate == Substate.DESIGN_ROOF_STEEPLE_INACTIVE ||
				substate == Substate.DESIGN_ROOF_STEEPLE_ACTIVE )
			{
				Debug.Log( "<color=lime>is_RoofSubstate</color>: " + substate );
				return true;
			}

			Debug.Log( "<color=red>is_RoofSubstate</color>: " + substate );
			return false;
		}

		#endregion == Functions ==
	}
}

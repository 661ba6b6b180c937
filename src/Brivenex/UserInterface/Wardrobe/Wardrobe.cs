/*
 * The wardrobe screen that owns the filter, preview and selection panels. Start clears old rows,
 * sets up the filter and fills the selection list. SetInput adds handlers to the static MenuInput
 * events, keeping a flag per event so repeated calls never subscribe twice. Confirm reports the
 * preview's character sheet through the static OnSelectClothing event and Cancel reports null.
 * Both then close the screen, which clears the panels, restores the earlier UI state, unregisters
 * it and destroys the object.
 */
using Brivenex.Customization;
using Brivenex.Input;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Brivenex.UserInterface.Wardrobe
{
	public class Wardrobe : Interface
	{
		#region Events

		/// <summary>
		/// Listeners get the chosen sheet, or null when the screen is cancelled or exited.
		/// </summary>
		public delegate void WardrobeEvent( CharacterSheet characterSheet );
		/// <summary>
		/// Static, so a handler stays attached across wardrobe instances until it is removed.
		/// </summary>
		public static event WardrobeEvent OnSelectClothing;

		#endregion

		#region Fields

		//INSPECTOR
		//------------------------------------------------------------------------------------------

		[SerializeField] public Filter.Filter Filter;
		[SerializeField] public Preview.Preview Preview;
		[SerializeField] public Selection.Selection Selection;

		#endregion

		#region Unity

		private void Start()
		{
			Initialize();
		}

		private void Initialize()
		{
			// Clearing first destroys rows from any earlier population before Populate makes new
			// ones.
			Clear();

			Filter.Initialize();
			// The filter is set up first because Selection.Sort later reads its FilterIndex.
			Selection.Populate();
		}

		public override void OnDisable()
		{
			// Removes every input handler, so a disabled wardrobe no longer reacts to menu input.
			SetInput( false );
		}

		/// <summary>
		/// Each flag records whether its handler is attached, so true adds a handler only once and
		/// false removes only handlers that were added.
		/// </summary>
		public override void SetInput( bool state )
		{
			if( state )
			{
				if( !listening_MenuInput_OnNavigateVerticalPositive )
				{
					MenuInput.OnNavigateVerticalPositive += NavigateUp;
					listening_MenuInput_OnNavigateVerticalPositive = true;
				}

				if( !listening_MenuInput_OnNavigateVerticalNegative )
				{
					MenuInput.OnNavigateVerticalNegative += NavigateDown;
					listening_MenuInput_OnNavigateVerticalNegative = true;
				}

				if( !listening_MenuInput_OnNavigateHorizontalPositive )
				{
					MenuInput.OnNavigateHorizontalPositive += NavigateRight;
					listening_MenuInput_OnNavigateHorizontalPositive = true;
				}

				if( !listening_MenuInput_OnNavigateHorizontalNegative )
				{
					MenuInput.OnNavigateHorizontalNegative += NavigateLeft;
					listening_MenuInput_OnNavigateHorizontalNegative = true;
				}

				if( !listening_MenuInput_OnConfirm )
				{
					MenuInput.OnConfirm += Confirm;
					listening_MenuInput_OnConfirm = true;
				}

				if( !listening_MenuInput_OnCancel )
				{
					MenuInput.OnCancel += Cancel;
					listening_MenuInput_OnCancel = true;
				}

				if( !listening_MenuInput_OnFilterNext )
				{
					MenuInput.OnFilterNext += FilterNext;
					listening_MenuInput_OnFilterNext = true;
				}

				if( !listening_MenuInput_OnFilterPrevious )
				{
					MenuInput.OnFilterPrevious += FilterPrevious;
					listening_MenuInput_OnFilterPrevious = true;
				}
				
				if( !listening_MenuInput_OnExit )
				{
					// Exit shares the Cancel handler, so leaving this way reports null to
					// listeners and closes the screen.
					MenuInput.OnExit += Cancel;
					listening_MenuInput_OnExit = true;
				}
			}
			else
			{
				if( listening_MenuInput_OnNavigateVerticalPositive )
				{
					MenuInput.OnNavigateVerticalPositive -= NavigateUp;
					listening_MenuInput_OnNavigateVerticalPositive = false;
				}

				if( listening_MenuInput_OnNavigateVerticalNegative )
				{
					MenuInput.OnNavigateVerticalNegative -= NavigateDown;
					listening_MenuInput_OnNavigateVerticalNegative = false;
				}

				if( listening_MenuInput_OnNavigateHorizontalPositive )
				{
					MenuInput.OnNavigateHorizontalPositive -= NavigateRight;
					listening_MenuInput_OnNavigateHorizontalPositive = false;
				}

				if( listening_MenuInput_OnNavigateHorizontalNegative )
				{
					MenuInput.OnNavigateHorizontalNegative -= NavigateLeft;
					listening_MenuInput_OnNavigateHorizontalNegative = false;
				}

				if( listening_MenuInput_OnConfirm )
				{
					MenuInput.OnConfirm -= Confirm;
					listening_MenuInput_OnConfirm = false;
				}

				if( listening_MenuInput_OnCancel )
				{
					MenuInput.OnCancel -= Cancel;
					listening_MenuInput_OnCancel = false;
				}

				if( listening_MenuInput_OnFilterNext )
				{
					MenuInput.OnFilterNext -= FilterNext;
					listening_MenuInput_OnFilterNext = false;
				}

				if( listening_MenuInput_OnFilterPrevious )
				{
					MenuInput.OnFilterPrevious -= FilterPrevious;
					listening_MenuInput_OnFilterPrevious = false;
				}
				
				if( listening_MenuInput_OnExit )
				{
					MenuInput.OnExit -= Cancel;
					listening_MenuInput_OnExit = false;
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Acts on press (state true) only, so releases do not move the selection twice.
		/// </summary>
		public override void NavigateUp( bool state )
		{
			if( state )
			{
				Selection.NavigateUp( state );
			}
		}

		public override void NavigateDown( bool state )
		{
			if( state )
			{
				Selection.NavigateDown( state );
			}
		}

		/// <summary>
		/// Left, right and the axis-named handlers have no effect on this screen.
		/// </summary>
		public override void NavigateRight( bool state )
		{

		}

		public override void NavigateLeft( bool state )
		{

		}

		public override void NavigateVerticalPositive( bool state )
		{

		}

		public override void NavigateVerticalNegative( bool state )
		{

		}

		public override void NavigateHorizontalPositive( bool state )
		{

		}

		public override void NavigateHorizontalNegative( bool state )
		{

		}

		/// <summary>
		/// Press-only, like navigation; the filter itself decides which subtype comes next.
		/// </summary>
		public override void FilterNext( bool state )
		{
			if( state )
			{
				Filter.FilterNext();
			}
		}

		public override void FilterPrevious( bool state )
		{
			if( state )
			{
				Filter.FilterPrevious();
			}
		}

		public override void Confirm( bool state )
		{
			if( state )
			{
				if( OnSelectClothing != null )
				{
					// Sends Preview's own copy of the sheet. DataManager's sheet was already
					// updated at each selection, whatever is reported here.
					OnSelectClothing( Preview.CharacterSheet );
				}

				Close();
			}
		}

		public override void Cancel( bool state )
		{
			if( state )
			{
				if( OnSelectClothing != null )
				{
					OnSelectClothing( null );
				}

				Close();
			}
		}

		/// <summary>
		/// Panels are cleared first so their rows are freed. Destroy runs at the end of the frame
		/// and triggers OnDisable, which removes the input handlers.
		/// </summary>
		public void Close()
		{
			Clear();
			UserInterface.Instance.ReturnState();
			UserInterface.Instance.RemoveInterface( this );
			Destroy( gameObject );
		}

		public void Clear()
		{
			// Selection.Clear destroys every row and empties Items.
			Filter.Clear();
			Selection.Clear();
		}

		#endregion
	}
}

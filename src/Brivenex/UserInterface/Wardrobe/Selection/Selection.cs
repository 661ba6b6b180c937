/*
 * Builds and drives the scrolling list of clothing rows. Populate makes one row per data entry
 * from CharacterSpawner and fills the scroll list with all rows, then selects the first. ListIndex
 * is the one selected position in the scroll list. Up/down navigation and row taps both go through
 * Select, which updates the list, each row's selected flag and the scroll bar. Sorting reorders
 * Items and refills the list under the current filter.
 */
using System.Collections.Generic;
using Brivenex.Customization;
using Brivenex.UserInterface.Item;
using UnityEngine;
using Brivenex.City;
using Brivenex.UserInterface.Wardrobe.Preview;


namespace Brivenex.UserInterface.Wardrobe.Selection
{
	public class Selection : Interface
	{
		#region Fields

		//INSPECTOR
		//------------------------------------------------------------------------------------------

		[SerializeField] public Wardrobe Wardrobe;
		[SerializeField] public Preview.Preview Preview;
		[SerializeField] public ToggleButton AlphabeticalToggle;
		[SerializeField] public ToggleButton ValueToggle;
		[SerializeField] public SortState SortState;
		[SerializeField] public UIScrollList ScrollList;
		[SerializeField] public Item SelectionItem;
		[SerializeField] public Item InvalidSelectionItem;
		[SerializeField] public UISlider ScrollBar;

		//PRIVATE
		//------------------------------------------------------------------------------------------

		public List<Item> Items = new List<Item>();

		/// <summary>
		/// Position in ScrollList, not in Items; under a filter the two differ.
		/// </summary>
		public int ListIndex;
		/// <summary>
		/// Share of the scroll bar per list entry; with 8 entries it is 0.125.
		/// </summary>
		public float ScrollBarHeight = 0.1f;

		#endregion

		#region Methods

		public void Initialize()
		{
			ListIndex = 0;
			if( ScrollList.Count > 0 )
			{
				// Computed from the count present at initialization; later filtering changes Count
				// without changing this.
				ScrollBarHeight = (float)( 1.0f / ScrollList.Count );
				ScrollList.GetItem( 0 ).gameObject.SetActive( true );
				ScrollList.SetSelectedItem( 0 );
			}
			for( int i = 0; i < Items.Count; i++ )
			{
				Items[i].Select( ListIndex );
			}

			ScrollBar.Value = 0;
		}

		/// <summary>
		/// Clear destroys every row, so the list has to be populated again when shown.
		/// </summary>
		public override void OnDisable()
		{
			base.OnDisable();
			Clear();
		}

		public void Populate()
		{
			Customization.Data[] data = CharacterSpawner.Instance.GetData();
			if( data.Length > 0 )
			{
				for( int i = 0; i < data.Length; i++ )
				{
					Add( data[i] );
				}
			}

			// 0 means no filter, so every row is listed before the first one is selected.
			Populate( 0 );
			Initialize();
		}

		/// <summary>
		/// 0 lists every row; any other value lists rows whose Data.Subtype equals it. Rows
		/// filtered out stay in Items and can return on the next call.
		/// </summary>
		public void Populate( int value )
		{
			ScrollList.ClearList( false );
			for( int i = 0; i < Items.Count; i++ )
			{
				if( value == 0 || value == Items[i].Data.Subtype )
				{
					ScrollList.AddItem( Items[i].gameObject );
				}
			}
		}

		public void Add( Customization.Data data )
		{
			Item item;
			// Rows above the rank still get listed, but with the other prefab;
			// Preview.DisplayCharacter refuses them by the same test.
			if( data.Rank <= CityControl.Instance.Jobs.Rank )
			{
				item = Instantiate( SelectionItem );
			}
			else
			{
				item = Instantiate( InvalidSelectionItem );
			}

			item.Initialize( data );
			Items.Add( item );
		}

		public override void NavigateUp( bool state )
		{
			if( ListIndex > 0 )
			{
				Select( ListIndex - 1 );
			}
		}

		public override void NavigateDown( bool state )
		{
			if( ListIndex < ScrollList.Count - 1 )
			{
				Select( ListIndex + 1 );
			}
		}

		/// <summary>
		/// An unchanged index skips the list update but still sets the scroll bar. With 5 entries
		/// (step 0.2), index 0 gives 0, index 4 gives 1, and index 2 gives 0.4.
		/// </summary>
		private void Select( int listIndex )
		{
			if( listIndex != this.ListIndex )
			{
				this.ListIndex = Mathf.Clamp( listIndex, 0, ScrollList.Count - 1 );
				ScrollList.GetItem( this.ListIndex ).gameObject.SetActive( true );
				ScrollList.SetSelectedItem( ListIndex );
				for( int i = 0; i < Items.Count; i++ )
				{
					Items[i].Select( this.ListIndex );
				}
			}

			if( this.ListIndex == 0 )
			{
				ScrollBar.Value = 0;
			}
			else if( this.ListIndex == ScrollList.Count - 1 )
			{
				ScrollBar.Value = 1;
			}
			else
			{
				ScrollBar.Value = ScrollBarHeight * this.ListIndex;
			}
		}

		/// <summary>
		/// Called from a row tap; it works like the private overload but takes the container's own
		/// Index.
		/// </summary>
		public void Select( UIListItemContainer listItemContainer )
		{
			if( this.ListIndex != listItemContainer.Index )
			{
				this.ListIndex = Mathf.Clamp( listItemContainer.Index, 0, ScrollList.Count - 1 );
				listItemContainer.gameObject.SetActive( true );
				ScrollList.SetSelectedItem( listItemContainer.Index );
				for( int i = 0; i < Items.Count; i++ )
				{
					Items[i].Select( this.ListIndex );
				}
			}

			if( this.ListIndex == 0 )
			{
				ScrollBar.Value = 0;
			}
			else if( this.ListIndex == ScrollList.Count - 1 )
			{
				ScrollBar.Value = 1;
			}
			else
			{
				ScrollBar.Value = ScrollBarHeight * this.ListIndex;
			}
		}

		public void Clear()
		{
			if( Items.Count > 0 )
			{
				// Puts every row back into the scroll list first, so ClearList(true) also destroys
				// rows a filter had hidden.
				Populate( 0 );
			}

			ScrollList.ClearList( true );
			Items.Clear();
		}

		/// <summary>
		/// Cycle: NONE and ascending go to descending, descending goes to ascending, and any other
		/// state goes to ascending.
		/// </summary>
		public void Sort()
		{
			if( SortState == SortState.NONE || SortState == SortState.ASCENDING_NAME )
			{
				Sort( SortState.DESCENDING_NAME );
			}
			else if( SortState == SortState.DESCENDING_NAME )
			{
				Sort( SortState.ASCENDING_NAME );
			}
			else
			{
				Sort( SortState.ASCENDING_NAME );
			}
		}

		/// <summary>
		/// The Value toggle: ascending first, then each press flips the direction.
		/// </summary>
		public void SortValue()
		{
			Sort( SortState == SortState.ASCENDING_VALUE ? SortState.DESCENDING_VALUE : SortState.ASCENDING_VALUE );
		}

		/// <summary>
		/// Does nothing when the state is unchanged. The name and value sorts are stable insertion
		/// sorts over a copy of Items, and the result refills the list under the filter's current
		/// index.
		/// </summary>
		public void Sort( SortState sortState )
		{
			if( this.SortState != sortState )
			{
				Item[] items = this.Items.ToArray();
				Items.Clear();
				// Between NONE and descending name the order is only reversed, not sorted, so it
				// is descending only as far as the order before was ascending.
				if( ( SortState == SortState.NONE && sortState == SortState.DESCENDING_NAME ) ||
					( SortState == SortState.DESCENDING_NAME && sortState == SortState.NONE ) )
				{
					Items.AddRange( Utility.Reverse( items ) );
				}
				else
				{
					switch( sortState )
					{
						case SortState.ASCENDING_NAME:
							Items.AddRange( Utility.AlphabeticalSort( true, items ) );
							break;
						case SortState.DESCENDING_NAME:
							Items.AddRange( Utility.AlphabeticalSort( false, items ) );
							break;
						case SortState.ASCENDING_VALUE:
							Items.AddRange( Utility.ValueSort( true, items ) );
							break;
						case SortState.DESCENDING_VALUE:
							Items.AddRange( Utility.ValueSort( false, items ) );
							break;
					}
				}

				this.SortState = sortState;
				Populate( Wardrobe.Filter.FilterIndex );
				SetToggleState();
			}
		}

		private void SetToggleState()
		{
			// The active toggle gets 1 for ascending and 2 for descending, and the other gets 0.
			// NONE leaves both as they were.
			switch( this.SortState )
			{
				case SortState.ASCENDING_NAME:
					AlphabeticalToggle.ToggleState = 1;
					ValueToggle.ToggleState = 0;
					break;
				case SortState.DESCENDING_NAME:
					AlphabeticalToggle.ToggleState = 2;
					ValueToggle.ToggleState = 0;
					break;
				case SortState.ASCENDING_VALUE:
					AlphabeticalToggle.ToggleState = 0;
					ValueToggle.ToggleState = 1;
					break;
				case SortState.DESCENDING_VALUE:
					AlphabeticalToggle.ToggleState = 0;
					ValueToggle.ToggleState = 2;
					break;
			}

			AlphabeticalToggle.SetControlState( UIButton.CONTROL_STATE.NORMAL );
			ValueToggle.SetControlState( UIButton.CONTROL_STATE.NORMAL );
		}

		#endregion
	}
}

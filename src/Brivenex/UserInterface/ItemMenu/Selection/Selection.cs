/*
 * Builds a scrolling list of item entries for one item type and moves a highlight through it.
 * Populate(ItemType) turns each data record into an instantiated Item, Populate(int) refills
 * ScrollList with the entries that pass a subtype filter, and Initialize highlights the first row.
 * Each move tells every Item the new ListIndex and repositions the scroll bar. Sort reorders the
 * master list Items through Utility, then refills ScrollList with the menu's current filter, so
 * ScrollList only ever holds a filtered view of Items.
 */
using UnityEngine;
using System.Collections.Generic;
using Brivenex.UserInterface.ItemMenu.Preview;
using Brivenex.UserInterface.Item;
using Brivenex.Items;
using Brivenex.Data;
using Brivenex.City;

namespace Brivenex.UserInterface.ItemMenu.Selection
{
	public class Selection : Interface {
		
		[SerializeField]public ItemMenu ItemMenu;
		[SerializeField]public Preview.Preview Preview;
		[SerializeField]public ToggleButton AlphabeticalToggle;
		[SerializeField]public ToggleButton ValueToggle;
		[SerializeField]public ToggleButton InfluenceToggle;
		[SerializeField]public SortState SortState = SortState.NONE;
		[SerializeField]public UIScrollList ScrollList;
		/// <summary>
		/// Row index inside ScrollList, not inside Items; the two differ whenever a filter hides
		/// entries.
		/// </summary>
		[SerializeField]public int ListIndex = 0;
		[SerializeField]public Item SelectionItem;
		[SerializeField]public Item InvalidSelectionItem;
		[SerializeField]public UISlider ScrollBar;
		[SerializeField]public float ScrollBarHeight  =  0.1f;
		
		[SerializeField]public List<Item> Items = new List<Item>();

		public void Initialize() {
			ListIndex = 0;
			
			// With 5 rows this gives 0.2. An empty list makes the float division yield positive
			// infinity instead of throwing.
			ScrollBarHeight = (1.0f/(float)ScrollList.Count);
			
			if(ScrollList.Count > 0) {
				ScrollList.GetItem(0).gameObject.SetActive(true);
				ScrollList.SetSelectedItem(0);
			}
			for(int h  =  0; h < Items.Count; h++)
			{
				Items[h].Select(ListIndex);
			}
			ScrollBar.Value = 0;
		}
		
		public override void OnDisable() {
			base.OnDisable();
			
			Clear();
		}
		
		/// <summary>
		/// Entries are appended to Items, and existing ones are kept. Populate(0) must run before
		/// Initialize, because Initialize reads the filled list's count.
		/// </summary>
		public void Populate(ItemType type) {
			Items.Data[] items = DataManager.GetData(type);
			
			if(items.Length > 0) {
				for(int h  =  0; h < items.Length; h++) {
					Add (items[h]);
				}
			}
			
			Populate(0);
			Initialize();
		}
		
		/// <summary>
		/// 0 means no filter; any other value keeps only entries whose Data.Subtype equals it. For
		/// example, with subtypes [1,2,1] and value 1, rows 0 and 1 hold the first and third
		/// entries.
		/// </summary>
		public void Populate(int value) {
			ScrollList.ClearList(false);
			
			for(int h  =  0; h < Items.Count; h++) {
				if(value == 0 || value == Items[h].Data.Subtype) {
					ScrollList.AddItem(Items[h].gameObject);	// Add items to ScrollList at 'bottom'
				}
			}
		}
		
		public void Add(Items.Data data)
		{
			//--Check if valid
			Item item;
			// A record is usable when its rank is at most the city's jobs rank. With jobs rank 2,
			// a rank-2 record gets SelectionItem and a rank-3 record gets InvalidSelectionItem.
			if(data.Rank <= CityControl.Instance.Jobs.Rank) {
				item = Instantiate(SelectionItem) as Item;
			}
			else {
				item = Instantiate(InvalidSelectionItem) as Item;
			}
			
			item.Initialize(data);
			Items.Add (item);
		}
		
		public override void NavigateUp(bool state) {
			if(ListIndex > 0) {
				Select(ListIndex - 1);
			}
		}
		public override void NavigateDown(bool state) {
			if(ListIndex < ScrollList.Count-1) {
				Select(ListIndex + 1);
			}
		}
		/// <summary>
		/// Choosing the current row skips the reselect but still updates the bar. The bar maps row
		/// 0 to 0 and the last row to 1, and any other row to row × ScrollBarHeight. With 5 rows,
		/// row 2 gives 0.4, while row 4 gives 1 rather than 0.8.
		/// </summary>
		void Select(int listIndex) {
			if(listIndex != ListIndex) {
				ListIndex = Mathf.Clamp(listIndex, 0, ScrollList.Count-1);
				ScrollList.GetItem(ListIndex).gameObject.SetActive(true);
				ScrollList.SetSelectedItem(ListIndex);
				for(int h  =  0; h < Items.Count; h++) {
					Items[h].Select(ListIndex);
				}
			}
			
			if(ListIndex == 0) {
				ScrollBar.Value = 0;
			}
			else if(ListIndex == ScrollList.Count-1) {
				ScrollBar.Value = 1;
			}
			else {
				ScrollBar.Value = (ScrollBarHeight * ListIndex);
			}
		}
		
		/// <summary>
		/// Same as Select(int), but it starts from the clicked row container and activates that
		/// container directly.
		/// </summary>
		public void Select(UIListItemContainer listItemContainer) {
			if(ListIndex != listItemContainer.Index) {
				ListIndex = Mathf.Clamp(listItemContainer.Index, 0, ScrollList.Count-1);
				listItemContainer.gameObject.SetActive(true);
				ScrollList.SetSelectedItem(listItemContainer.Index);
				for(int h  =  0; h < Items.Count; h++) {
					Items[h].Select(ListIndex);
				}
			}
			
			if(ListIndex == 0) {
				ScrollBar.Value = 0;
			}
			else if(ListIndex == ScrollList.Count-1) {
				ScrollBar.Value = 1;
			}
			else {
				ScrollBar.Value = (ScrollBarHeight * ListIndex);
			}
		}		
		
		/// <summary>
		/// Refilling with every entry first makes ClearList(true) act on all Items, not only the
		/// ones the filter left visible. Resetting SortState lets the next Sort start from NONE.
		/// </summary>
		public void Clear() {
			if(Items.Count > 0) {
				Populate(0);
			}
			
			ScrollList.ClearList(true);
			Items.Clear();
			SortState = SortState.NONE;
		}
		
		//---Sorting
		public void Sort(int index) {
			// 0 is name, 1 is value and 2 is influence; any other index does nothing. Pressing the
			// active criterion flips its direction. From any other state a criterion starts
			// ascending, except that name goes to descending from NONE.
			if(index == 0) {
				if(SortState == SortState.NONE || SortState == SortState.ASCENDING_NAME) {
					Sort(SortState.DESCENDING_NAME);
				}
				else if(SortState == SortState.DESCENDING_NAME) {
					Sort(SortState.ASCENDING_NAME);
				}
				else {
					Sort(SortState.ASCENDING_NAME);
				}
			}
			else if(index == 1) {
				if(SortState == SortState.ASCENDING_VALUE) {
					Sort(SortState.DESCENDING_VALUE);
				}
				else if(SortState == SortState.DESCENDING_VALUE) {
					Sort(SortState.ASCENDING_VALUE);
				}
				else {
					Sort(SortState.ASCENDING_VALUE);
				}
			}
			else if(index == 2) {
				if(SortState == SortState.ASCENDING_INFLUENCE) {
					Sort(SortState.DESCENDING_INFLUENCE);
				}
				else if(SortState == SortState.DESCENDING_INFLUENCE) {
					Sort(SortState.ASCENDING_INFLUENCE);
				}
				else {
					Sort(SortState.ASCENDING_INFLUENCE);
				}
			}
		}
		
		public void Sort(SortState sortState) {
			if(SortState != sortState) {
				Item[] items = Items.ToArray();
				Items.Clear();
				
				if((SortState == SortState.NONE && sortState == SortState.DESCENDING_NAME) || (SortState == SortState.DESCENDING_NAME && sortState == SortState.NONE)) {
					Items.AddRange(Utility.Reverse(items));	// Reverse
				}
				else if((SortState == SortState.ASCENDING_VALUE && sortState == SortState.DESCENDING_VALUE) || (SortState == SortState.DESCENDING_VALUE && sortState == SortState.ASCENDING_VALUE)) {
					// Flipping direction on the same criterion only reverses the current order,
					// which avoids a full sort.
					Items.AddRange(Utility.Reverse(items));	// Reverse
				}
				else if((SortState == SortState.ASCENDING_INFLUENCE && sortState == SortState.DESCENDING_INFLUENCE) || (SortState == SortState.DESCENDING_INFLUENCE && sortState == SortState.ASCENDING_INFLUENCE)) {
					Items.AddRange(Utility.Reverse(items));	// Reverse
				}
				else {
					switch(sortState) {
					case SortState.ASCENDING_NAME:
						Items.AddRange(Utility.AlphabeticalSort(true, items));		// Alphabetical Sort - Ascending
						break;
					case SortState.DESCENDING_NAME:
						Items.AddRange(Utility.AlphabeticalSort(false, items));	// Alphabetical Sort - Descending
						break;
					case SortState.ASCENDING_VALUE:
						Items.AddRange(Utility.ValueSort(true, items));		// Value Sort - Ascending
						break;
					case SortState.DESCENDING_VALUE:
						Items.AddRange(Utility.ValueSort(false, items));	// Value Sort - Descending
						break;
					case SortState.ASCENDING_INFLUENCE:
						Items.AddRange(Utility.InfluenceSort(true, items));		// Influence Sort - Ascending
						break;
					case SortState.DESCENDING_INFLUENCE:
						Items.AddRange(Utility.InfluenceSort(false, items));	// Influence Sort - Descending
						break;
					}
				}
				SortState = sortState;
				
				// Reapplies the menu's current filter so the visible rows show the new order.
				Populate(ItemMenu.Filter.FilterIndex);
				SetToggleState();
			}
		}
		
		/// <summary>
		/// On each toggle, 1 marks ascending, 2 marks descending and 0 marks an unused criterion.
		/// NONE changes no toggle value, but all three still return to the normal control state.
		/// </summary>
		void SetToggleState() {
			switch(SortState) {
			case SortState.ASCENDING_NAME:
				AlphabeticalToggle.ToggleState = 1;
				ValueToggle.ToggleState = 0;
				InfluenceToggle.ToggleState = 0;
				break;
			case SortState.DESCENDING_NAME:
				AlphabeticalToggle.ToggleState = 2;
				ValueToggle.ToggleState = 0;
				InfluenceToggle.ToggleState = 0;
				break;
			case SortState.ASCENDING_VALUE:
				AlphabeticalToggle.ToggleState = 0;
				ValueToggle.ToggleState = 1;
				InfluenceToggle.ToggleState = 0;
				break;
			case SortState.DESCENDING_VALUE:
				AlphabeticalToggle.ToggleState = 0;
				ValueToggle.ToggleState = 2;
				InfluenceToggle.ToggleState = 0;
				break;
			case SortState.ASCENDING_INFLUENCE:
				AlphabeticalToggle.ToggleState = 0;
				ValueToggle.ToggleState = 0;
				InfluenceToggle.ToggleState = 1;			
				break;
			case SortState.DESCENDING_INFLUENCE:
				AlphabeticalToggle.ToggleState = 0;
				ValueToggle.ToggleState = 0;
				InfluenceToggle.ToggleState = 2;
				break;
			}
			AlphabeticalToggle.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			ValueToggle.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			InfluenceToggle.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		}
	}
	
	/// <summary>
	/// Helpers that reorder the given array in place and return that same array.
	/// </summary>
	public class Utility
	{
		/// <summary>
		/// Insertion sort by adjacent swaps using string.Compare: element i+1 walks left while out
		/// of order. Only strict mismatches swap, so equal names keep their order. It does nothing
		/// on an empty array or when the first item has no Data.
		/// </summary>
		public static Item[] AlphabeticalSort(bool ascending, Item[] items) {
			int count = items.Length;
			if(count <= 0) {
				return items;
			}
			//--Check
			if(items[0].Data != null) {
				for(int i = 0; i < count-1; i++)
				{
					for(int j = i+1; j > 0; j--)
					{
						int next = (j - 1);
						if(ascending) {
							if(string.Compare(items[next].Data.Name, items[j].Data.Name)>0) {
								Item swap = items[next];		// Swap
								items[next] = items[j];     
								items[j] = swap;
							}
						}
						else {
							if(string.Compare(items[next].Data.Name, items[j].Data.Name)<0) {
								Item swap = items[next];		// Swap
								items[next] = items[j];     
								items[j] = swap;
							}
						}
					}
				}
			}
			return items;
		}
		
		/// <summary>
		/// Same algorithm keyed on Data.Value. Ascending on [3,1,2], i=0 gives [1,3,2] and i=1
		/// gives [1,2,3].
		/// </summary>
		public static Item[] ValueSort(bool ascending, Item[] items) {
			int count = items.Length;
			if(count <= 0) {
				return items;
			}
			//--Check
			if(items[0].Data != null) {
				for(int i = 0; i < count-1; i++)
				{
					for(int j = i+1; j > 0; j--)
					{
						int next = (j - 1);
						if(ascending) {
							if(items[next].Data.Value > items[j].Data.Value) {
								Item swap = items[next];		// Swap
								items[next] = items[j];     
								items[j] = swap;
							}
						}
						else {
							if(items[next].Data.Value < items[j].Data.Value) {
								Item swap = items[next];		// Swap
								items[next] = items[j];     
								items[j] = swap;
							}
						}
					}
				}
			}
			return items;
		}
		
		/// <summary>
		/// Same algorithm keyed on Data.Influence.
		/// </summary>
		public static Item[] InfluenceSort(bool ascending, Item[] items) {
			int count = items.Length;
			if(count <= 0) {
				return items;
			}
			//--Check
			if(items[0].Data != null) {
				for(int i = 0; i < count-1; i++)
				{
					for(int j = i+1; j > 0; j--)
					{
						int next = (j - 1);
						if(ascending) {
							if(items[next].Data.Influence > items[j].Data.Influence) {
								Item swap = items[next];		// Swap
								items[next] = items[j];     
								items[j] = swap;
							}
						}
						else {
							if(items[next].Data.Influence < items[j].Data.Influence) {
								Item swap = items[next];		// Swap
								items[next] = items[j];     
								items[j] = swap;
							}
						}
					}
				}
			}
			return items;
		}
		
		public static Item[] Reverse(Item[] items) {
			System.Array.Reverse(items);
			return items;
		}
	}
}

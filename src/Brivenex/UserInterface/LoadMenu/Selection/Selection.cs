/*
 * Lists saved games. Populate wraps each saved record in an Item, fills ScrollList and highlights
 * the first row. Navigation and clicks move ListIndex, tell every Item the new index and set the
 * scroll bar. RemoveItem drops the highlighted entry after a delete.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Brivenex.UserInterface.LoadMenu.Preview;
using Brivenex.Data;

namespace Brivenex.UserInterface.LoadMenu.Selection
{
	public class Selection : Interface {
		[SerializeField]public LoadMenu LoadMenu;
		[SerializeField]public Preview.Preview Preview;
		[SerializeField]public UIScrollList ScrollList;
		public int ListIndex = 0;
		[SerializeField]public Item SelectionItem;
		[SerializeField]public UISlider ScrollBar;
		public float ScrollBarHeight  =  0.1f;
		
		public List<Item> Items = new List<Item>();

		public void Initialize() {
			if(Items.Count > 0) {
				ListIndex = 0;
				
				// With 4 saves each row is 0.25 of the bar.
				ScrollBarHeight = (1.0f/ (float)ScrollList.Count);
				
				ScrollList.GetItem(0).gameObject.SetActive(true);
				ScrollList.SetSelectedItem(0);
				for(int h  =  0; h < Items.Count; h++) {
					Items[h].Select(ListIndex);
				}
				ScrollBar.Value = 0;
			}
		}
		
		public override void OnDisable() {
			base.OnDisable();
			
			Clear();
		}
		
		public void RemoveItem() {
			if(Items.Count > 0) {
				Items.RemoveAt(ListIndex);
				ScrollList.RemoveItem(ListIndex, true);
				
				if(Items.Count > 0) {
					// Setting -1 forces Select(0) past its unchanged-index check, so the row that
					// moved into place is reselected and previewed.
					ListIndex = -1;
					Select(0);
				}
				else {
					Preview.Display(null);
				}
			}
		}
		
		public void Populate() {
			Debug.Log("Populate");
			PauseMenu.General.Save.Data[] items = DataManager.GetSavedData();
			Debug.Log("data.Length: " + items.Length);
			if(items.Length > 0) {
				for(int h  =  0; h < items.Length; h++) {
					Add (items[h]);
				}
			}
			// The list must be filled before Initialize, which reads its count.
			PopulateScrollList();
			Initialize();
		}
		
		public void PopulateScrollList() {
			if(Items.Count > 0) {
				ScrollList.ClearList(false);
				for(int h  =  0; h < Items.Count; h++) {
					ScrollList.AddItem(Items[h].gameObject);	// Add items to ScrollList at 'bottom'
				}		
			}
		}
		
		public void Add(PauseMenu.General.Save.Data data)
		{
			Item item = Instantiate(SelectionItem) as Item;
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
		/// Clicked rows arrive here through Item.CheckDisplayState. The scroll bar uses the same
		/// mapping as Select(int).
		/// </summary>
		public void Select(UIListItem listItem) {
			if(ListIndex != listItem.Index) {
				ListIndex = Mathf.Clamp(listItem.Index, 0, ScrollList.Count-1);
				listItem.gameObject.SetActive(true);
				ScrollList.SetSelectedItem(listItem.Index);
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
		
		public void Clear() {
			if(Items.Count > 0) {
				// Refilling first lets ClearList(true) act on every entry.
				PopulateScrollList();
				ScrollList.ClearList(true);
			}
			
			Items.Clear();
		}
	}
}

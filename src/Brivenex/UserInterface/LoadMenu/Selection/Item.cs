/*
 * Represents one save as a list row: it labels itself from the record and, when selected, pushes
 * the record to the Preview and syncs Selection.
 */
using UnityEngine;

namespace Brivenex.UserInterface.LoadMenu.Selection
{
	public class Item : MonoBehaviour {
		[SerializeField]public Selection Selection;
		[SerializeField]public Brivenex.UserInterface.Item.ListItem ListItem;
		[SerializeField]public PauseMenu.General.Save.Data Data;
		[SerializeField]public SpriteText Label;
		
		public void Initialize(PauseMenu.General.Save.Data data) {
			ListItem.InterfaceObject.AddInputDelegate(Interaction);
			Data = data;
			
			// The label is FileName, then Date in parentheses, then "@" and Time.
			string label = string.Empty + Data.FileName + " (" + Data.Date + ") @ " + Data.Time;
			Label.Text = label;
		}
		
		void Interaction(ref POINTER_INFO POINTER) {
			if(POINTER.evt == POINTER_INFO.INPUT_EVENT.RELEASE || POINTER.evt == POINTER_INFO.INPUT_EVENT.TAP) {
				if(ListItem.InterfaceObject.GetScrollList() != null) {
					if(!ListItem.InterfaceObject.selected) {
						Select(true);
					}
				}
			}
			CheckDisplayState();
		}
		
		public void Select(int index) {
			if(gameObject.activeSelf) {
				// Marks selected only the row whose index matches; inactive rows are skipped.
				ListItem.InterfaceObject.selected = ( ListItem.InterfaceObject.Index == index );
				if(ListItem.InterfaceObject.selected) {
					Selection.Preview.Display(Data);
				}
				CheckDisplayState();
			}
		}
		
		public void Select(bool state) {
			if(gameObject.activeSelf) {
				ListItem.InterfaceObject.selected = state;
				if(ListItem.InterfaceObject.selected) {
					Selection.Preview.Display(Data);
				}
				CheckDisplayState();
			}
		}
		
		void CheckDisplayState() {
			if(ListItem.InterfaceObject.selected) {
				ListItem.SetControlState(UIButton.CONTROL_STATE.ACTIVE);
				// Selection.Select only reselects when the index differs, so the nested call
				// during its own loop only moves the scroll bar.
				Selection.Select(ListItem.InterfaceObject);
			}
			else {
				ListItem.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			}
		}
	}
}

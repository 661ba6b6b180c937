/*
 * One row in the wardrobe list, tying a customization data entry to its list container and label.
 * A tap or release on the row selects it, and selecting asks the shared Preview to show the item
 * and tells Selection the new index. Selection then calls every row's Select(int), so only the row
 * whose container index matches stays selected and the rest return to normal state.
 */
using Brivenex.Customization;
using Brivenex.UserInterface.Item;
using UnityEngine;

namespace Brivenex.UserInterface.Wardrobe.Selection
{
	public class Item : MonoBehaviour
	{
		#region Fields

		//INSPECTOR
		//------------------------------------------------------------------------------------------

		[SerializeField] public Selection Selection;
		[SerializeField] public ListItemContainer ListItemContainer;
		[SerializeField] public ListItem ListItem;
		[SerializeField] public Customization.Data Data;
		[SerializeField] public SpriteText MainLabel;

		#endregion

		#region Unity

		private void Start()
		{
			Initialize();
		}

		#endregion

		#region Methods

		public void Initialize()
		{
			// Selection.Add calls Initialize(data) right after instantiating the row, before Start
			// runs this overload.
			ListItem.InterfaceObject.AddInputDelegate( Interaction );
		}

		public void Initialize(Customization.Data data)
		{
			Data = data;
			MainLabel.Text = "" + Data.Name;
		}

		/// <summary>
		/// Runs for every pointer event, not only taps, so the drawn state is refreshed on each
		/// event.
		/// </summary>
		void Interaction( ref POINTER_INFO POINTER )
		{
			if( POINTER.evt == POINTER_INFO.INPUT_EVENT.RELEASE ||
				POINTER.evt == POINTER_INFO.INPUT_EVENT.TAP )
			{
				// Only a row already placed in a scroll list and not yet selected reacts, so
				// tapping the current row does not respawn the preview.
				if( ListItemContainer.InterfaceObject.GetScrollList() != null &&
					!ListItemContainer.InterfaceObject.selected)
				{
					Select( true );
				}
			}

			CheckDisplayState();
		}

		public void Select( int index )
		{
			if( gameObject.activeSelf )
			{
				// Every row whose container Index differs from index is deselected by the same
				// call.
				ListItemContainer.InterfaceObject.selected = ListItemContainer.InterfaceObject.Index == index;
				if( ListItemContainer.InterfaceObject.selected )
				{
					Selection.Preview.DisplayCharacter( Data );
				}

				CheckDisplayState();
			}
		}

		public void Select( bool state )
		{
			if( gameObject.activeSelf )
			{
				ListItemContainer.InterfaceObject.selected = state;
				if( ListItemContainer.InterfaceObject.selected )
				{
					Selection.Preview.DisplayCharacter( Data );
				}

				CheckDisplayState();
			}
		}

		/// <summary>
		/// Selection.Select stores the new ListIndex before calling each row's Select(int), so the
		/// call chain back here ends on the second pass when the index already matches.
		/// </summary>
		private void CheckDisplayState()
		{
			if( ListItemContainer.InterfaceObject.selected )
			{
				ListItemContainer.SetControlState( UIButton.CONTROL_STATE.ACTIVE );
				Selection.Select( ListItemContainer.InterfaceObject );
			}
			else
			{
				ListItemContainer.SetControlState( UIButton.CONTROL_STATE.NORMAL );
				ListItem.SetControlState( UIButton.CONTROL_STATE.NORMAL );
			}
		}

		#endregion
	}
}

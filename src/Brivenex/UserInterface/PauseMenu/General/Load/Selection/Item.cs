/*
 * Represents one saved game as a row in the load list. Initialize hooks up the row's input, stores
 * its Data and writes a label from the file name, date and time. Selection changes come either
 * from pointer input or from Selection pushing its current index to every row. A selected row
 * shows its data in the preview and reports itself back to Selection, which keeps the shared index
 * in step.
 */
using Brivenex.UserInterface.PauseMenu.General.Save;
using Brivenex.UserInterface.Item;
using UnityEngine;

namespace Brivenex.UserInterface.PauseMenu.General.Load.Selection
{
    public class Item : MonoBehaviour
    {   
        [SerializeField]
        public Selection Selection = null;

        [SerializeField]
        public ListItem ListItem = null;

        [SerializeField] 
        public Save.Data Data = null;

        [SerializeField]
        public SpriteText Label = null;
        
        public void Initialize( Save.Data data )
        {
            ListItem.InterfaceObject.AddInputDelegate ( Interaction );
            
            this.Data = data;

            // The label reads as FileName, then Date in brackets, then "@" and Time.
            string name = string.Empty + this.Data.FileName + " (" + this.Data.Date + ") @ " + this.Data.Time;
            this.Label.Text = name;
        }

        /// <summary>
        /// Only a release or tap on a row that sits in a scroll list and is not yet selected
        /// changes the selection. Every other event just refreshes the row's look.
        /// </summary>
        private void Interaction( ref POINTER_INFO POINTER )
        {
            if( POINTER.evt == POINTER_INFO.INPUT_EVENT.RELEASE || POINTER.evt == POINTER_INFO.INPUT_EVENT.TAP )
            {
                if( ListItem.InterfaceObject.GetScrollList() != null )
                {
                    if( !ListItem.InterfaceObject.selected )
                    {
                        Select( true );
                    }
                }
            }

            CheckDisplayState();
        }

        /// <summary>
        /// Selection calls this on every row with the chosen list index, so the row whose
        /// UIListItem index matches becomes selected and the others are deselected. Inactive rows
        /// are skipped.
        /// </summary>
        public void Select( int index )
        {
            if( gameObject.activeSelf )
            {
                ListItem.InterfaceObject.selected = ( ListItem.InterfaceObject.Index == index );

                if( ListItem.InterfaceObject.selected )
                {
                    Selection.Preview.Display( this.Data );
                }

                CheckDisplayState();
            }
        }

        public void Select( bool state )
        {
            if( gameObject.activeSelf )
            {            
                ListItem.InterfaceObject.selected = state;

                if( ListItem.InterfaceObject.selected )
                {
                    Selection.Preview.Display( this.Data );
                }

                CheckDisplayState();
            }
        }

        /// <summary>
        /// Reporting back to Selection does not loop. Selection re-selects all rows only when the
        /// reported index differs from its ListIndex, and after the first pass the two already
        /// match.
        /// </summary>
        private void CheckDisplayState()
        {
            if( ListItem.InterfaceObject.selected )
            {
                ListItem.SetControlState( UIButton.CONTROL_STATE.ACTIVE );
                Selection.Select( ListItem.InterfaceObject );
            }
            else 
            {
                ListItem.SetControlState( UIButton.CONTROL_STATE.NORMAL );
            }
        }
    }
}

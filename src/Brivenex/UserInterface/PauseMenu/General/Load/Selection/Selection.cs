/*
 * Keeps the list of saved games for the load panel. Populate asks DataManager for saved Data,
 * builds one Item per entry from the SelectionItem prefab, places the Items in the UIScrollList
 * and selects the first. ListIndex is the shared current position; Items and the scroll list are
 * filled in the same order, so one index addresses both. Each selection change is pushed to all
 * Items and moves the scroll bar, and the chosen Item then shows its data in Preview. Disabling
 * the object destroys all entries, so they are rebuilt the next time the panel opens.
 */
using System.Collections.Generic;
using Brivenex.Data;
using Brivenex.UserInterface.PauseMenu.General.Save;
using Brivenex.UserInterface.PauseMenu.General.Load;
using Brivenex.UserInterface.PauseMenu.General.Load.Preview;
using Brivenex.UserInterface.Item;
using UnityEngine;

namespace Brivenex.UserInterface.PauseMenu.General.Load.Selection
{
    public class Selection : Interface
    {   
        [SerializeField]
        public Load Load = null;

        [SerializeField]
        public Preview.Preview Preview = null;

        [SerializeField]
        public UIScrollList ScrollList = null;
        /// <summary>
        /// Index of the current entry in both Items and ScrollList. RemoveItem sets it to -1 for a
        /// moment to force a reselect.
        /// </summary>
        public int ListIndex = 0;

        public List<Item> Items = new List<Item>();
        
        [SerializeField]
        public Item SelectionItem = null;

        [SerializeField]
        public UISlider ScrollBar = null;
        /// <summary>
        /// Scroll bar step per entry, set in Initialize to 1 / ScrollList.Count.
        /// </summary>
        public float ScrollBarHeight = 0.1f;

        /// <summary>
        /// The scroll list must be filled first, because this reads ScrollList.Count and item 0.
        /// With 4 entries the step is 0.25, and the first entry is selected with the bar at 0.
        /// </summary>
        public void Initialize()
        {
            if( this.Items.Count > 0 )
            {
                ListIndex = 0;
                ScrollBarHeight = ( 1.0f / ScrollList.Count );

                ScrollList.GetItem( 0 ).gameObject.SetActive ( true );
                ScrollList.SetSelectedItem ( 0 );
                
                for( int i = 0; i < Items.Count; i++ )
                {
                    Items[i].Select( ListIndex );
                }

                ScrollBar.Value = 0.0f;
            }
        }

        /// <summary>
        /// Clearing on disable destroys the rows, so Items is empty while the panel is closed.
        /// </summary>
        public override void OnDisable()
        {            
            base.OnDisable();
            Clear();
        }

        /// <summary>
        /// Removes the current entry from both lists and selects the one before it, or the new
        /// first entry when the first was removed. For example, removing index 2 of 4 selects 1,
        /// and removing index 0 selects the former index 1, now at 0.
        /// </summary>
        public void RemoveItem()
        {
            if( Items.Count > 0 )
            {
                Items.RemoveAt( ListIndex );

                ScrollList.RemoveItem( ListIndex, true );

                if( this.Items.Count > 0 )
                {
                    int index = Mathf.Clamp( ListIndex - 1, 0, Items.Count - 1 );
                    // Select ignores a request for the index it already holds. Since -1 never
                    // matches, the remaining rows are always re-selected and the preview updated.
                    ListIndex = -1;
                    Select( index );
                }
                else 
                {
                    Preview.Display( null );
                }
            }
        }

        public void Repopulate()
        {
            Clear();
            Populate();
        }

        /// <summary>
        /// Order matters: rows are created, then placed in the scroll list, then Initialize selects
        /// the first. With no saved data the scroll list is left as it was, which is why callers
        /// clear first.
        /// </summary>
        public void Populate()
        {
            Brivenex.UserInterface.PauseMenu.General.Save.Data[] dataList = DataManager.GetSavedData();

            if( dataList.Length > 0 )
            {
                for( int i = 0; i < dataList.Length; i++ )
                {
                    Add( dataList[i] );
                }                
            }
            
            PopulateScrollList();
            Initialize();
        }
        
        public void PopulateScrollList()
        {
            if( this.Items.Count > 0 )
            {
                ScrollList.ClearList( true );

                for( int i = 0; i < this.Items.Count; i++ )
                {
                    ScrollList.AddItem( this.Items[i].gameObject );
                }
            }
        }

        public void Add( Brivenex.UserInterface.PauseMenu.General.Save.Data data )
        {
            // Each row is a fresh copy of the prefab; ClearList destroys these copies.
            Item item = (Item)GameObject.Instantiate( SelectionItem );
            item.Initialize( data );

            this.Items.Add( item );
        }

        /// <summary>
        /// Up and down move one entry within 0..ScrollList.Count - 1 and ignore the state flag.
        /// </summary>
        public override void NavigateUp( bool state )
        {
            if( this.ListIndex > 0 )
            {
                Select( ListIndex - 1 );
            }
        }

        public override void NavigateDown( bool state )
        {
            if( this.ListIndex < this.ScrollList.Count - 1 )
            {
                Select( ListIndex + 1 );
            }
        }

        /// <summary>
        /// The bar is 0 at the first entry, 1 at the last, and step × index in between. With 5
        /// entries (step 0.2), index 2 gives 0.4 and index 4 gives 1.
        /// </summary>
        private void Select( int listIndex )
        {
            if( listIndex != ListIndex )
            {
                ListIndex = Mathf.Clamp( listIndex, 0, ScrollList.Count - 1 );

                ScrollList.GetItem( ListIndex ).gameObject.SetActive ( true );
                ScrollList.SetSelectedItem ( ListIndex );

                for( int i = 0; i < this.Items.Count; i++ )
                {
                    this.Items[i].Select( ListIndex );
                }
            }

            if( ListIndex == 0 )
            {
                ScrollBar.Value = 0.0f;
            }
            else if( ListIndex == ScrollList.Count - 1 )
            {
                ScrollBar.Value = 1.0f;
            }
            else 
            {
                ScrollBar.Value = ScrollBarHeight * ListIndex;
            }      
        }

        /// <summary>
        /// Rows call this when they report their own selection. It syncs ListIndex to the row's
        /// index and reselects all rows only when that index has changed.
        /// </summary>
        public void Select( UIListItem listItem )
        {
            if( ListIndex != listItem.Index )
            {
                ListIndex = Mathf.Clamp( listItem.Index, 0, ScrollList.Count - 1 );

                listItem.gameObject.SetActive ( true );
                ScrollList.SetSelectedItem ( listItem.Index );

                for( int i = 0; i < this.Items.Count; i++ )
                {
                    this.Items[i].Select( ListIndex );
                }
            }

            if( ListIndex == 0 )
            {
                ScrollBar.Value = 0.0f;
            }
            else if( ListIndex == ScrollList.Count - 1 )
            {
                ScrollBar.Value = 1.0f;
            }
            else 
            {
                ScrollBar.Value = ScrollBarHeight * ListIndex;
            }
        }

        public void Clear()
        {
            ClearList();
            
            this.Items.Clear();
        }

        /// <summary>
        /// Rows are destroyed from the end backwards. Clear empties Items only after this loop, so
        /// the loop still sees every row.
        /// </summary>
        private void ClearList()
        {
            ScrollList.ClearList( false );

            for( int i = Items.Count - 1; i >= 0; i-- )
            {
                GameObject.Destroy( this.Items[i].gameObject );
            }
        }
    }
}

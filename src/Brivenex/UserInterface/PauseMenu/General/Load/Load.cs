/*
 * Drives the load panel. When enabled, it rebuilds the saved-game list through Selection and
 * enables its buttons only when entries exist. Preview.Data holds the entry currently shown, and
 * both LoadSave and DeleteSave act on it. Loading copies the chosen save into the active data
 * directory, reloads the game data and hands over to SceneLoad.
 */
using Brivenex.Data;
using Brivenex.UserInterface.Item;
using Brivenex.UserInterface.PauseMenu.General.Load.Preview;
using Brivenex.UserInterface.PauseMenu.General.Load.Selection;
using UnityEngine;

namespace Brivenex.UserInterface.PauseMenu.General.Load
{
    public class Load : MonoBehaviour
    {
        [SerializeField]
        public General General = null;        

        [SerializeField]
        public Preview.Preview Preview = null;

        [SerializeField]
        public Selection.Selection Selection = null;

        [SerializeField]
        public Item.Button button_LoadSave = null;

        [SerializeField]
        public Item.Button button_Delete = null;

        [SerializeField]
        public SceneLoad SceneLoad = null;
        
        private void OnEnable()
        {
            Initialize();
        }
        
        /// <summary>
        /// Clear runs before Populate, so entries left from an earlier opening are destroyed before
        /// new ones are added. With no saves, both buttons are disabled and focus stays where it
        /// was; otherwise focus moves to the load button.
        /// </summary>
        private void Initialize()
        {            
            Clear();            
            this.Selection.Populate();
            
            if( this.Selection.Items.Count <= 0 )
            {
                button_LoadSave.SetControl( false );
                button_Delete.SetControl( false );
            }
            else 
            {
                button_LoadSave.SetControl( true );
                button_Delete.SetControl( true );
                this.General.Select ( button_LoadSave );
            }               
        }
        
        public void LoadSave()
        {
            // Preview.Data is null until an entry has been shown, and again after the last entry
            // is deleted; in those cases the button does nothing.
            if( Preview.Data != null )
            {
                // Save.SaveComplete stops game time by setting the scale to 0, so it is set back
                // to 1 before the scene is loaded.
                Time.timeScale = 1.0f;
            
                // Order matters here: the game data is reset, the chosen save directory is copied
                // over the active one, and only then is it loaded, so the loaded data comes from
                // the copied files.
                DataManager.ResetGameData();
                DataManager.CopyTo( Preview.Data.Path, DataManager.GetPath_ActiveDirectory() );
                DataManager.LoadGameData();                
                
                this.SceneLoad.Load();
            }
        }

        public void DeleteSave()
        {
            if( this.Selection.Items.Count > 0 )
            {
                // Deletes the directory shown in the preview, then removes the entry at the
                // current selection index. The two match because selecting an item is what puts
                // its data in the preview.
                DataManager.DeleteDirectory( Preview.Data.Path );
                this.Selection.RemoveItem();
            }
        }

        public void Close()
        {
            Clear();
        }

        public void Clear()
        {
            this.Selection.Clear();
        }
    }
}

/*
 * Drives the save panel. It lists existing saves, writes new ones, overwrites or deletes the one
 * shown in Preview, and refuses new requests while a save is running. The Saving flag is set and
 * cleared through the SaveBegin and SaveComplete events on DataManager, which are subscribed only
 * while the panel is enabled. New saves go into a folder named after the profile, under the game
 * data and save directories, with a numeric suffix when needed.
 */
using Brivenex.Data;
using Brivenex.UserInterface.Item;
using UnityEngine;

namespace Brivenex.UserInterface.PauseMenu.General.Save
{
    public class Save : MonoBehaviour
    {   
        [SerializeField]
        public General General = null;
        
        [SerializeField]
        public Preview.Preview Preview = null;

        [SerializeField]
        public Selection.Selection Selection = null;

        [SerializeField]
        public Item.Button button_NewSave = null;

        [SerializeField]
        public Item.Button button_Overwrite = null;

        [SerializeField]
        public Item.Button button_Delete = null;

        /// <summary>
        /// True between SaveBegin and SaveComplete. NewSave and OverwriteSave return at once while
        /// it is set.
        /// </summary>
        [SerializeField]
        public bool Saving = false;

        private void OnEnable()
        {
            DataManager.SaveBegin += SaveBegin;
            DataManager.SaveComplete += SaveComplete;

            Initialize();
        }

        private void OnDisable()
        {            
            DataManager.SaveBegin -= SaveBegin;
            DataManager.SaveComplete -= SaveComplete;
            // Reset on disable, because SaveComplete is no longer subscribed and could not clear
            // it.
            Saving = false;
        }

        /// <summary>
        /// Focus always goes to the new-save button. Overwrite and delete are enabled only when at
        /// least one save is listed.
        /// </summary>
        private void Initialize()
        {
            Clear();    
            
            this.Selection.Populate();        
            
            this.General.Select ( button_NewSave );

            if( this.Selection.Items.Count <= 0 )
            {
                button_Overwrite.SetControl( false );
                button_Delete.SetControl( false );
            }
            else 
            {
                button_Overwrite.SetControl( true );
                button_Delete.SetControl( true );
            }    
        }

        #region Interact

        public void NewSave()
        {
            if( Saving )
            {
                return;
            }

            // CheckFolders is called on each level of the path before the next segment is added.
            string path = System.IO.Directory.GetCurrentDirectory() + "/" + DataManager.GameDataDirectory;

            DataManager.CheckFolders( path );
            
            path += "/" + DataManager.SaveDataDirectory;

            DataManager.CheckFolders( path );

            string profileName = DataManager.GameData.ProfileName;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            char ch;
            // Keeps only ASCII letters, digits and underscores, so a profile named "New Town!"
            // gives the folder "NewTown".
            foreach( char c in profileName )
            {
                ch = c;
            
                if( (ch >= '0' && ch <= '9') || (ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || ch == '_' )
                {
                    sb.Append(ch);
                }
            }

            path += "/" + sb;

            // The save goes to the first path for which CheckFolders returns true. That is the
            // plain name, or else the name followed by " 1", " 2" and so on, for example "NewTown
            // 2".
            if( DataManager.CheckFolders( path ) )
            {
                GameManager.Instance.Save( path, false );
            }
            else 
            {
                int i = 1;

                while( !DataManager.CheckFolders( path + " " + i ) )
                {
                    i++;
                }            

                GameManager.Instance.Save( path + " " + i, false );
            }
        }

        public void OverwriteSave()
        {
            if( Saving )
            {
                return;
            }

            if( this.Selection.Items.Count > 0 )
            {
                // The existing directory is deleted and saved again to the same path only when
                // CheckFolders returns false for it.
                if( !DataManager.CheckFolders( Preview.Data.Path ) )
                {
                    DataManager.DeleteDirectory( Preview.Data.Path );
                    GameManager.Instance.Save( Preview.Data.Path, false );
                } 
            }
        }

        public void DeleteSave()
        {
            if( this.Selection.Items.Count > 0 )
            {
                // Deletes the directory of the save shown in Preview, then removes the entry at
                // the selection's current index.
                DataManager.DeleteDirectory( Preview.Data.Path );
                this.Selection.RemoveItem();
            }
        }

        #endregion

        #region Events

        private void SaveBegin()
        {
            Saving = true;
        }

        private void SaveComplete()
        {
            Saving = false;
            // Stops game time again once the save is written; Load.LoadSave sets it back to 1.
            Time.timeScale = 0.0f;
        }

        #endregion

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

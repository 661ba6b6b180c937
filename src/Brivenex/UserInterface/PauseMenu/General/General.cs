/*
 * Hosts the general page of the pause menu. It chooses the starting focus from whether saving is
 * allowed, forwards directional input to the focused item, and swaps between the save, load and
 * city statistics sub-panels. Start runs Initialize once; that call shows either the allow-save or
 * the block-save container and then fills the embedded CityStats. Target and Select come from the
 * Interface base, and the Save and Load panels call General.Select to move focus onto their own
 * buttons.
 */
using Brivenex.Data;
using Brivenex.UserInterface.Item;
using UnityEngine;

namespace Brivenex.UserInterface.PauseMenu.General
{
    public class General : Interface
    {
        [SerializeField]
        public CityStats.CityStats CityStats = null;

        [SerializeField]
        public Item.Item AllowSave_InitialTarget = null;

        [SerializeField]
        public GameObject Container_AllowSave = null;

        [SerializeField]
        public Item.Item BlockSave_InitialTarget = null;

        [SerializeField]
        public GameObject Container_BlockSave = null;

        [SerializeField]
        public GameObject Container_CityStats = null;
        
        [SerializeField]
        public GameObject Container_Save = null;

        [SerializeField]
        public GameObject Container_Load = null;
        
        private void Start()
        {   
            Initialize();
        }

        private void Initialize()
        {
            Debug.Log ( "Initialize: " + GameManager.Instance.CanSave() );

            // Each branch selects its initial target before switching containers, and afterwards
            // exactly one of the two containers is active.
            if( GameManager.Instance.CanSave() )
            {
                Select( AllowSave_InitialTarget );

                Container_AllowSave.SetActive(true);
                Container_BlockSave.SetActive(false);                
            }
            else 
            {
                Select( BlockSave_InitialTarget );
                
                Container_AllowSave.SetActive(false);
                Container_BlockSave.SetActive(true); 
            }

            // CityStats is filled here when the page starts. DisplaySubmenu does not refresh it
            // when it shows the stats container again.
            this.CityStats.Initialize();
        }

        /// <summary>
        /// Navigation acts only when state is true and a Target is set, and it passes the same flag
        /// on to the target. The other three directions follow the same rule.
        /// </summary>
        public override void NavigateUp( bool state )
        {
            if( state )
            {
                if( Target != null )
                {
                    Target.NavigateUp( state );
                }
            }
        }

        public override void NavigateDown( bool state )
        {
            if( state )
            {
                if( Target != null )   
                {
                    Target.NavigateDown( state );
                }
            }
        }

        public override void NavigateRight( bool state )
        {
            if( state )
            {
                if( Target != null )
                    Target.NavigateRight( state );
            }
        }

        public override void NavigateLeft( bool state )
        {
            if( state )
            {
                if( Target != null )
                    Target.NavigateLeft( state );
            }
        }

        /// <summary>
        /// 1 shows the save panel, 2 the load panel, and any other value the city statistics. The
        /// other two containers are hidden first. Save and Load rebuild their lists in OnEnable, so
        /// switching to either one reloads the saved-game list.
        /// </summary>
        public void DisplaySubmenu( int index )
        {
            if( index == 1 )
            {
                Container_Load.SetActive ( false );
                Container_CityStats.SetActive ( false );
                
                if( !Container_Save.activeSelf ) 
                {
                    Container_Save.SetActive ( true );
                }
            }
            else if( index == 2 )
            {
                Container_Save.SetActive ( false );
                Container_CityStats.SetActive ( false );
                
                if( !Container_Load.activeSelf ) 
                {
                    Container_Load.SetActive ( true );
                }
            }
            else 
            {
                Container_Save.SetActive ( false );
                Container_Load.SetActive ( false );
                
                if( !Container_CityStats.activeSelf ) 
                {
                    Container_CityStats.SetActive ( true );
                }
            }
        }
    }
}

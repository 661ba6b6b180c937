/*
 * Shows the details of one saved game in the load panel and keeps that save's Data for Load to act
 * on. Display copies each text field into its label and colors the version label by whether
 * BuildNumber accepts the save's version. Passing null clears the labels and drops the stored
 * data.
 */
using Brivenex.UserInterface.PauseMenu.General.Save;
using UnityEngine;

namespace Brivenex.UserInterface.PauseMenu.General.Load.Preview
{
    public class Preview : MonoBehaviour
    {
        [SerializeField]
        public Load Load = null;

        [SerializeField] 
        public Save.Data Data = null;

        [SerializeField]
        public SpriteText text_Name = null;

        [SerializeField]
        public SpriteText text_Population = null;

        [SerializeField]
        public SpriteText text_Funds = null;

        [SerializeField]
        public SpriteText text_Date = null;

        [SerializeField]
        public SpriteText text_Time = null;

        [SerializeField]
        public SpriteText text_VersionNumber = null;

        [SerializeField]
        public Color Color_ValidVersion;

        [SerializeField]
        public Color Color_InvalidVersion;

        /// <summary>
        /// Called by selection items whenever one becomes selected, and with null by Selection once
        /// the last entry has been removed.
        /// </summary>
        public void Display( Save.Data data )
        {
            if( data != null )
            {   
                this.Data = data;
                
                text_Name.Text = data.Name;
                text_Population.Text = data.Population;
                text_Funds.Text = data.Funds;
                text_Date.Text = data.Date;
                text_Time.Text = data.Time;   
                
                // The version text is shown either way; only its color tells whether
                // CompareVersion accepted it.
                text_VersionNumber.Text = data.VersionNumber;
                
                if( BuildNumber.Instance.CompareVersion( data.VersionNumber ) )
                {
                    text_VersionNumber.SetColor( Color_ValidVersion );
                }
                else 
                {
                    text_VersionNumber.SetColor( Color_InvalidVersion );
                }
            }
            else 
            {
                // Clearing Data matters beyond the labels, because Load.LoadSave checks it for
                // null before loading. The version label keeps whatever color it last had.
                this.Data = null;
                
                text_Name.Text = string.Empty;
                text_Population.Text = string.Empty;
                text_Funds.Text = string.Empty;
                text_Date.Text = string.Empty;
                text_Time.Text = string.Empty;  
                
                text_VersionNumber.Text = string.Empty;
            }
        }
    }
}

/*
 * Shows the details of one saved game in the save panel and keeps that save's Data, whose Path the
 * overwrite and delete actions in Save use. Display copies each field to its label and colors the
 * version label by whether BuildNumber accepts that version. Passing null clears the labels and
 * the stored data.
 */
using UnityEngine;

namespace Brivenex.UserInterface.PauseMenu.General.Save.Preview
{
    public class Preview : MonoBehaviour
    {          
        [SerializeField]
        public Save Save = null;

        /// <summary>
        /// Set by Display and read by Save.OverwriteSave and Save.DeleteSave for the path of the
        /// selected save.
        /// </summary>
        [SerializeField] 
        public Data Data = null;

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
        /// The version text is shown in both cases; only its color reflects the CompareVersion
        /// result. The null branch leaves the version label's color as it was.
        /// </summary>
        public void Display( Data data )
        {
            if( data != null )
            {   
                this.Data = data;
                
                text_Name.Text = data.Name;
                text_Population.Text = data.Population;
                text_Funds.Text = data.Funds;
                text_Date.Text = data.Date;
                text_Time.Text = data.Time;   
                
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

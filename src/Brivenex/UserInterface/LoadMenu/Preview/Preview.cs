/*
 * Shows the details of one save record and keeps that record as Data for LoadMenu to act on.
 */
using UnityEngine;
using Brivenex.UserInterface.PauseMenu.General.Save;

namespace Brivenex.UserInterface.LoadMenu.Preview
{
	public class Preview : MonoBehaviour {
		[SerializeField]public LoadMenu LoadMenu;
		[SerializeField]public PauseMenu.General.Save.Data Data;
		
		[SerializeField]public SpriteText text_Name;
		[SerializeField]public SpriteText text_Population;
		[SerializeField]public SpriteText text_Funds;
		[SerializeField]public SpriteText text_Date;
		[SerializeField]public SpriteText text_Time;
		[SerializeField]public SpriteText text_VersionNumber;
		[SerializeField]public Color Color_ValidVersion;
		[SerializeField]public Color Color_InvalidVersion;
		
		public void Display(PauseMenu.General.Save.Data data) {
			if(data != null) {
				Data = data;
				
				text_Name.Text = data.Name;
				text_Population.Text = data.Population;
				text_Funds.Text = data.Funds;
				text_Date.Text = data.Date;
				text_Time.Text = data.Time;
				text_VersionNumber.Text = data.VersionNumber;
				
				// The version text turns the valid or invalid colour depending on BuildNumber's
				// comparison.
				bool valid_version = BuildNumber.Instance.CompareVersion(data.VersionNumber);
				if(valid_version) {
					text_VersionNumber.SetColor(Color_ValidVersion);
				}
				else {
					text_VersionNumber.SetColor(Color_InvalidVersion);
				}
			}
			else {
				// Passing null empties every field and Data, but leaves the version colour as it
				// was.
				Data = null;
				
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

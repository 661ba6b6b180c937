/*
 * Fills the city statistics panel of the pause menu from a GameData instance. Initialize calls
 * SetData on the shared DataManager.GameData and then passes that same object to UpdateCityStats,
 * which writes every figure into its SpriteText field as text. Counts go through the "{0:n0}"
 * format. Money gets a color and a bracketed form chosen by its sign, and road and sidewalk
 * lengths switch between metres and kilometres by size. Happiness drives both a label and a
 * progress bar. The class holds no state of its own beyond these scene references and the two
 * colors.
 */
using System.Globalization;
using Brivenex.Data;
using Brivenex.City;
using UnityEngine;

namespace Brivenex.UserInterface.PauseMenu.General.CityStats
{
    /// <summary>
    /// Marked Serializable and not a MonoBehaviour, so it lives as an inline field of General that
    /// is set up in the Inspector. Every SpriteText below must be assigned there, because
    /// UpdateCityStats writes to each one without a null check.
    /// </summary>
    [System.Serializable]
    public class CityStats
    {
        [SerializeField]
        public SpriteText text_Profile = null;

        [SerializeField]
        public SpriteText text_Seed = null;

        [SerializeField]
        public SpriteText text_Rank = null;

        [SerializeField]
        public SpriteText text_DistanceTraveled = null;

        [SerializeField]
        public SpriteText text_StepsTaken = null;

        [SerializeField]
        public SpriteText text_Population = null;

        [SerializeField]
        public SpriteText text_Happiness = null;

        [SerializeField]
        public UIProgressBar ProgressBar_Happiness = null;

        /// <summary>
        /// Color_PositiveValue and Color_NegativeValue tint the five money labels: the first for
        /// values above zero, the second for zero or below.
        /// </summary>
        [SerializeField]
        public Color Color_PositiveValue;
        [SerializeField]
        public Color Color_NegativeValue;
        
        [SerializeField]
        public SpriteText text_Daily_Income = null;

        [SerializeField]
        public SpriteText text_Daily_Expenses = null;

        [SerializeField]
        public SpriteText text_Daily_Profit = null;
        
        [SerializeField]
        public SpriteText text_Total_Income = null;
        
        [SerializeField]
        public SpriteText text_Total_Expenses = null;
        
        [SerializeField]
        public SpriteText text_Roads_Placed = null;
        
        [SerializeField]
        public SpriteText text_Roads_Removed = null;
        
        [SerializeField]
        public SpriteText text_Sidewalks_Placed = null;
        
        [SerializeField]
        public SpriteText text_Sidewalks_Removed = null;
        
        [SerializeField]
        public SpriteText text_House_Count = null;
        
        [SerializeField]
        public SpriteText text_GroceryStore_Count = null;
        
        [SerializeField]
        public SpriteText text_DepartmentStore_Count = null;
        
        [SerializeField]
        public SpriteText text_PoliceStation_Count = null;
        
        [SerializeField]
        public SpriteText text_FireStation_Count = null;

        [SerializeField]
        public SpriteText text_Hospital_Count = null;

        [SerializeField]
        public SpriteText text_RecyclingPlant_Count = null;

        [SerializeField]
        public SpriteText text_Restaurant_Count = null;

        [SerializeField]
        public SpriteText text_Entertainment_Count = null;

        [SerializeField]
        public SpriteText text_Salon_Count = null;

        [SerializeField]
        public SpriteText text_School_Count = null;

        [SerializeField]
        public SpriteText text_Nature_Count = null;

        [SerializeField]
        public SpriteText text_Demolished_Count = null;

        [SerializeField]
        public SpriteText text_Items_Placed = null;

        [SerializeField]
        public SpriteText text_Items_Removed = null;
        
        /// <summary>
        /// SetData runs before the update, so the panel reads the shared game data only after that
        /// call has acted on it. UpdateCityStats can also be called directly with any GameData.
        /// </summary>
        public void Initialize()
        {
            DataManager.GameData.SetData();

            UpdateCityStats(DataManager.GameData);
        }

        public void UpdateCityStats(GameData gameData)
        {
            // Concatenating with string.Empty turns a null profile name into an empty label. The
            // name is lowercased first because ToTitleCase leaves all-caps words unchanged, so
            // "NEW TOWN" becomes "new town" and then "New Town".
            text_Profile.Text = CultureInfo.InvariantCulture.TextInfo.ToTitleCase( (string.Empty + gameData.ProfileName).ToLower() );
            // "{0:n0}" uses the current culture and gives no decimals with group separators, so
            // 1234567 shows as "1,234,567" under an English culture.
            text_Seed.Text = string.Empty + string.Format( "{0:n0}", gameData.Seed );
            // Rank comes from the live CityControl singleton, not from the gameData argument.
            text_Rank.Text = string.Empty + CityControl.Instance.Jobs.Rank;
            
            // Distance is always shown in kilometres, unlike the road and sidewalk lengths below.
            text_DistanceTraveled.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_DistanceTraveled ) + " km";
            text_StepsTaken.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_StepsTaken );
            text_Population.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_Population );
            // Happiness is treated as a 0 to 100 value. For example, 87.6 rounds to 88, and
            // anything above 100 or below 0 shows as 100 or 0.
            text_Happiness.Text = string.Empty + Mathf.Clamp ( Mathf.RoundToInt( gameData.stats_Happiness ), 0, 100 );
            
            // The bar takes the same value scaled to 0..1 without rounding, so 87.6 gives 0.876
            // and 130 gives 1.
            ProgressBar_Happiness.Value = Mathf.Clamp01( ( gameData.stats_Happiness / 100f ) );

            // Each money figure follows the same rule. Above zero it gets the positive color and a
            // "$" prefix; zero or below gets the negative color and brackets. The sign stays in
            // the number, so -500 shows as "($-500)" and 0 as "($0)".
            if( gameData.stats_Daily_Income > 0 )
            {
                text_Daily_Income.SetColor( Color_PositiveValue );
                text_Daily_Income.Text = "$" + string.Format( "{0:n0}", gameData.stats_Daily_Income );
            }
            else 
            {
                text_Daily_Income.SetColor( Color_NegativeValue );
                text_Daily_Income.Text = "($" + string.Format( "{0:n0}", gameData.stats_Daily_Income ) + ")";
            }

            // Expenses use the same sign test as income, so a positive expense value is shown in
            // the positive color.
            if( gameData.stats_Daily_Expenses > 0 )
            {
                text_Daily_Expenses.SetColor( Color_PositiveValue );
                text_Daily_Expenses.Text = "$" + string.Format( "{0:n0}", gameData.stats_Daily_Expenses );
            }
            else 
            {
                text_Daily_Expenses.SetColor( Color_NegativeValue );
                text_Daily_Expenses.Text = "($" + string.Format( "{0:n0}", gameData.stats_Daily_Expenses ) + ")";
            }

            if( gameData.stats_Daily_Profit > 0 )
            {
                text_Daily_Profit.SetColor( Color_PositiveValue );
                text_Daily_Profit.Text = "$" + string.Format( "{0:n0}", gameData.stats_Daily_Profit );
            }
            else 
            {
                text_Daily_Profit.SetColor( Color_NegativeValue );
                text_Daily_Profit.Text = "($" + string.Format( "{0:n0}", gameData.stats_Daily_Profit ) + ")";
            }

            if( gameData.stats_Total_Income > 0 )
            {
                text_Total_Income.SetColor( Color_PositiveValue );
                text_Total_Income.Text = "$" + string.Format( "{0:n0}", gameData.stats_Total_Income );
            }
            else 
            {
                text_Total_Income.SetColor( Color_NegativeValue );
                text_Total_Income.Text = "($" + string.Format( "{0:n0}", gameData.stats_Total_Income ) + ")";
            }

            if( gameData.stats_Total_Expenses > 0 )
            {
                text_Total_Expenses.SetColor( Color_PositiveValue );
                text_Total_Expenses.Text = "$" + string.Format( "{0:n0}", gameData.stats_Total_Expenses );
            }
            else 
            {
                text_Total_Expenses.SetColor( Color_NegativeValue );
                text_Total_Expenses.Text = "($" + string.Format( "{0:n0}", gameData.stats_Total_Expenses ) + ")";
            }

            // Lengths under 1000 are multiplied by 1000 and shown with " m"; from 1000 up they are
            // shown as they are with " km". So 0.25 shows "250 m" and 1500 shows "1,500 km".
            if( gameData.stats_Roads_Placed < 1000.0f )
            {
                text_Roads_Placed.Text = string.Empty + string.Format( "{0:n0}", ( gameData.stats_Roads_Placed * 1000.0f ) ) + " m";
            }
            else
            {
                text_Roads_Placed.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_Roads_Placed ) + " km";
            }

            // Roads removed, sidewalks placed and sidewalks removed repeat the same
            // metre/kilometre switch at 1000.
            if( gameData.stats_Roads_Removed < 1000.0f )
            {
                text_Roads_Removed.Text = string.Empty + string.Format( "{0:n0}", ( gameData.stats_Roads_Removed * 1000.0f ) ) + " m";
            }
            else
            {
                text_Roads_Removed.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_Roads_Removed ) + " km";
            }
            
            if( gameData.stats_Sidewalks_Placed < 1000.0f )
            {
                text_Sidewalks_Placed.Text = string.Empty + string.Format( "{0:n0}", ( gameData.stats_Sidewalks_Placed * 1000.0f ) ) + " m";
            }
            else
            {
                text_Sidewalks_Placed.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_Sidewalks_Placed ) + " km";
            }

            if( gameData.stats_Sidewalks_Removed < 1000.0f )
            {
                text_Sidewalks_Removed.Text = string.Empty + string.Format( "{0:n0}", ( gameData.stats_Sidewalks_Removed * 1000.0f ) ) + " m";
            }
            else
            {
                text_Sidewalks_Removed.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_Sidewalks_Removed ) + " km";
            }

            // Building, item and demolition counts are plain grouped numbers with no unit or
            // color.
            text_House_Count.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_House_Count );
            text_GroceryStore_Count.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_GroceryStore_Count );
            text_DepartmentStore_Count.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_DepartmentStore_Count );
            text_PoliceStation_Count.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_PoliceStation_Count );
            text_FireStation_Count.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_FireStation_Count );
            text_Hospital_Count.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_Hospital_Count );
            text_RecyclingPlant_Count.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_RecyclingPlant_Count );
            text_Restaurant_Count.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_Restaurant_Count );
            text_Entertainment_Count.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_Entertainment_Count );
            text_Salon_Count.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_Salon_Count );
            text_School_Count.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_School_Count );
            text_Nature_Count.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_Nature_Count );
            text_Demolished_Count.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_Demolished_Count );
            text_Items_Placed.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_Items_Placed );
            text_Items_Removed.Text = string.Empty + string.Format( "{0:n0}", gameData.stats_Items_Removed );
        }        
    }
}

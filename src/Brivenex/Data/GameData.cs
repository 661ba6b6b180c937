/*
 * Keeps a save profile's identity fields and a snapshot of player and city statistics, and reads
 * and writes them as XML. The parameterless SetData stamps the current date and time and, when a
 * player exists, has the structure, wallet, road and sidewalk singletons recount before it copies
 * their figures and the item counts. Save runs that SetData before passing the object to
 * DataManager.SaveXMLFile, so a written file reflects the live game at the time of saving. Load
 * and LoadFromText each return a new instance built from XML and leave the instance they are
 * called on unchanged.
 */
using Brivenex.Player;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace Brivenex.Data
{
    /// <summary>
    /// XmlSerializer writes the public fields below as child elements under a GameData root
    /// element.
    /// </summary>
    [Serializable]
    [XmlRoot("GameData")]
    public class GameData
    {
        [SerializeField] public string VersionNumber;

        [SerializeField] public string ProfileName;
        /// <summary>
        /// Date and Time are strings, written as "yyyy-MM-dd" and 24-hour "HH:mm:ss" by both
        /// timestamping overloads of SetData.
        /// </summary>
        [SerializeField] public string Date;
        [SerializeField] public string Time;

        /// <summary>
        /// World-generation settings are kept as strings; SetData(GameData) copies them unchanged.
        /// </summary>
        [SerializeField] public string Seed;
        [SerializeField] public string ObjectDensity;
        [SerializeField] public string GrassDensity;

        /// <summary>
        /// SetData(GameData) sets this to false; no other code here assigns it.
        /// </summary>
        [SerializeField] public bool NewGame;

        // STATS
        [SerializeField] public double stats_DistanceTraveled;
        [SerializeField] public long stats_StepsTaken;

        [SerializeField] public int stats_Population;
        [SerializeField] public float stats_Happiness;

        [SerializeField] public int stats_Daily_Income;
        [SerializeField] public int stats_Daily_Expenses;
        [SerializeField] public int stats_Daily_Profit;
        [SerializeField] public long stats_Total_Income;
        [SerializeField] public long stats_Total_Expenses;

        /// <summary>
        /// Road and sidewalk figures are floats, copied as the Road and Sidewalk singletons report
        /// them.
        /// </summary>
        [SerializeField] public float stats_Roads_Placed;
        [SerializeField] public float stats_Roads_Removed;
        [SerializeField] public float stats_Sidewalks_Placed;
        [SerializeField] public float stats_Sidewalks_Removed;

        [SerializeField] public int stats_House_Count;
        [SerializeField] public int stats_GroceryStore_Count;
        [SerializeField] public int stats_DepartmentStore_Count;
        [SerializeField] public int stats_PoliceStation_Count;
        [SerializeField] public int stats_FireStation_Count;
        [SerializeField] public int stats_Hospital_Count;
        [SerializeField] public int stats_RecyclingPlant_Count;
        [SerializeField] public int stats_Restaurant_Count;
        [SerializeField] public int stats_Entertainment_Count;
        [SerializeField] public int stats_Salon_Count;
        [SerializeField] public int stats_School_Count;
        [SerializeField] public int stats_Nature_Count;
        [SerializeField] public int stats_Demolished_Count;

        [SerializeField] public long stats_Items_Placed;
        [SerializeField] public long stats_Items_Removed;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the object it fills
        /// during deserialization.
        /// </summary>
        public GameData() { }

        public void SetData(string name)
        {
            ProfileName = name;
            Date = System.DateTime.Now.ToString("yyyy-MM-dd");
            Time = System.DateTime.Now.ToString("HH:mm:ss");
            VersionNumber = "" + BuildNumber.Instance.Major + "." + BuildNumber.Instance.Minor + "." + BuildNumber.Instance.Revision + "." + BuildNumber.Instance.Number;
        }

        /// <summary>
        /// Copies only identity and world-generation fields; stats keep their current values until
        /// the next parameterless SetData.
        /// </summary>
        public void SetData(GameData data)
        {
            VersionNumber = data.VersionNumber;

            ProfileName = data.ProfileName;
            Date = data.Date;
            Time = data.Time;
            Seed = data.Seed;
            ObjectDensity = data.ObjectDensity;
            GrassDensity = data.GrassDensity;

            NewGame = false;
        }


        public void SetData()
        {
            Date = System.DateTime.Now.ToString("yyyy-MM-dd");
            Time = System.DateTime.Now.ToString("HH:mm:ss");

            // With no player, only Date and Time change and every stats field keeps whatever value
            // it already held.
            if (Player.Player.Instance == null)
            {
                return;
            }

            stats_DistanceTraveled = Player.Player.Instance.DistanceTravelled;
            stats_StepsTaken = Player.Player.Instance.StepsTaken;

            // The recount runs before the read so population and happiness are current.
            City.CityControl.Instance.StructureControl.UpdateCityData();
            stats_Population = City.CityControl.Instance.StructureControl.stats_Population;
            stats_Happiness = City.CityControl.Instance.StructureControl.stats_Happiness_Average;

            // CalculateDaily runs before the five wallet fields are read so the daily figures are
            // current.
            City.CityControl.Instance.Wallet.CalculateDaily();
            stats_Daily_Income = City.CityControl.Instance.Wallet.stats_DailyIncome;
            stats_Daily_Expenses = City.CityControl.Instance.Wallet.stats_DailyExpenses;
            stats_Daily_Profit = City.CityControl.Instance.Wallet.stats_DailyProfit;
            stats_Total_Income = City.CityControl.Instance.Wallet.stats_TotalIncome;
            stats_Total_Expenses = City.CityControl.Instance.Wallet.stats_TotalExpenses;

            // Both infrastructure recounts run before their placed and removed values are copied.
            City.Infrastructure.Road.Road.Instance.update_Count();
            stats_Roads_Placed = City.Infrastructure.Road.Road.Instance.stats_Placed;
            stats_Roads_Removed = City.Infrastructure.Road.Road.Instance.stats_Removed;

            City.Infrastructure.Sidewalk.Sidewalk.Instance.UpdateCount();
            stats_Sidewalks_Placed = City.Infrastructure.Sidewalk.Sidewalk.Instance.stats_Placed;
            stats_Sidewalks_Removed = City.Infrastructure.Sidewalk.Sidewalk.Instance.stats_Removed;

            stats_House_Count = City.CityControl.Instance.StructureControl.List_HOUSE.Count;
            stats_GroceryStore_Count = City.CityControl.Instance.StructureControl.List_GROCERY_STORE.Count;
            stats_DepartmentStore_Count = City.CityControl.Instance.StructureControl.List_DEPARTMENT_STORE.Count;
            stats_PoliceStation_Count = City.CityControl.Instance.StructureControl.List_POLICE_STATION.Count;
            stats_FireStation_Count = City.CityControl.Instance.StructureControl.List_FIRE_STATION.Count;
            stats_Hospital_Count = City.CityControl.Instance.StructureControl.List_HOSPITAL.Count;
            stats_RecyclingPlant_Count = City.CityControl.Instance.StructureControl.List_RECYCLING.Count;
            stats_Restaurant_Count = City.CityControl.Instance.StructureControl.List_RESTAURANT.Count;
            stats_Entertainment_Count = City.CityControl.Instance.StructureControl.List_ENTERTAINMENT.Count;
            stats_Salon_Count = City.CityControl.Instance.StructureControl.List_SALON.Count;
            stats_School_Count = City.CityControl.Instance.StructureControl.List_SCHOOL.Count;
            // The nature count is taken from the park list.
            stats_Nature_Count = City.CityControl.Instance.StructureControl.List_PARK.Count;
            stats_Demolished_Count = City.CityControl.Instance.StructureControl.stats_DemolishedCount;

            stats_Items_Placed = City.CityControl.Instance.ItemControl.PlacedCount;
            stats_Items_Removed = City.CityControl.Instance.ItemControl.RemovedCount;
        }


        public void Save()
        {
            // The path is relative to the process working directory,
            // for example <cwd>/<GameDataDirectory>/<ActiveDirectory>/GameData.xml.
            Save(Directory.GetCurrentDirectory() + "/" + DataManager.GameDataDirectory + "/" + DataManager.ActiveDirectory + "/GameData.xml");
        }

        public void Save(string path)
        {
            // The snapshot is refreshed first, so Save never writes figures older than this call.
            SetData();
            DataManager.SaveXMLFile(path, this);
        }


        public GameData Load(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(GameData));

            // FileMode.Open throws if the file does not exist; the using block closes the stream
            // after deserializing.
            using (FileStream stream = new FileStream(path, FileMode.Open))
            {
                XmlTextReader reader = new XmlTextReader(stream);
                // A null resolver keeps the reader from fetching external DTDs or entities named
                // in the file.
                reader.XmlResolver = null;
                // The as cast yields null, not an exception, when the result is not a GameData.
                return serializer.Deserialize(reader) as GameData;
            }
        }

        public GameData LoadFromText(string text)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(GameData));
            // Parses the same XML layout as Load, taken from a string in memory rather than a
            // file.
            XmlTextReader reader = new XmlTextReader(new StringReader(text));
            reader.XmlResolver = null;
            return serializer.Deserialize(reader) as GameData;
        }

    }
}

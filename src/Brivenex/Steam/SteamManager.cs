using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using Brivenex.City;

namespace Brivenex.Steam
{
    /// <summary>
    /// The game's link to Steam, kept across scenes. Instance stays null when Steam does not start,
    /// so every caller checks it. The update_ methods add to the user's stats and unlock the
    /// achievements those stats reach; CheckAchievement unlocks one when the city meets it. Stats
    /// are stored once a frame after a change. At start the subscribed workshop items are fetched
    /// and copied to the workshop blueprints folder; UploadItem publishes a folder.
    /// </summary>
    public class SteamManager : MonoBehaviour
    {
        public static SteamManager Instance { get; private set; }

        public static event EventHandler<UgcQueryCompletedEventArgs> OnUgcQueryCompleted;

        private bool StoreRequested;

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            if (!SteamAPI.Init())
            {
                Debug.Log("<color=red>SteamManager</color>: Steam is not running.");
                Destroy(this);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
            SteamUserStats.RequestCurrentStats();
        }

        private void Start()
        {
            QuerySubscribedItems();
        }

        private void Update()
        {
            if (StoreRequested)
            {
                StoreRequested = false;
                SteamUserStats.StoreStats();
            }
            SteamAPI.RunCallbacks();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
                SteamUserStats.StoreStats();
                SteamAPI.Shutdown();
            }
        }

        #region Achievements

        public void CheckAchievement(Achievement achievement)
        {
            if (Earned(achievement))
            {
                Unlock(achievement);
            }
        }

        /// <summary>
        /// What a new city's wallet holds (Wallet.Funds): MONEYBAGS has twice that, BIGSPENDER has
        /// spent that much.
        /// </summary>
        private static readonly int StartingFunds = new Wallet().Funds;

        /// <summary>
        /// The lower edge of the HAPPY mood on the 0..100 happiness scale
        /// (Personality.UpdateHappiness), which the residents' average reaches for HAPPYCAMPERS.
        /// </summary>
        private const float HappyMood = 60.0f;

        /// <summary>
        /// The population stat for THEYREMULTIPLYING: twenty houses of the most residents a house
        /// gets (five, Data.CreateResidents).
        /// </summary>
        private const int Multiplied = 100;

        /// <summary>
        /// Whether the city meets an achievement checked from game state. The ones reached by a
        /// stat are unlocked by its update_ method instead.
        /// </summary>
        private static bool Earned(Achievement achievement)
        {
            CityControl city = CityControl.Instance;
            if (city == null)
            {
                return false;
            }

            switch (achievement)
            {
                case Achievement.ACHIEVEMENT_MONEYBAGS:
                    return city.Wallet.Funds >= 2 * StartingFunds;
                case Achievement.ACHIEVEMENT_BIGSPENDER:
                    return -city.Wallet.stats_TotalExpenses >= StartingFunds;
                case Achievement.ACHIEVEMENT_HAPPYCAMPERS:
                    return city.StructureControl.stats_Population > 0 && city.StructureControl.stats_Happiness_Average >= HappyMood;
                case Achievement.ACHIEVEMENT_THEYREMULTIPLYING:
                    return city.StructureControl.stats_Population >= Multiplied;
                case Achievement.ACHIEVEMENT_VARIETY:
                    City.Structure.StructureControl s = city.StructureControl;
                    return s.List_HOUSE.Count > 0 && s.List_GROCERY_STORE.Count > 0 && s.List_DEPARTMENT_STORE.Count > 0 && s.List_POLICE_STATION.Count > 0
                        && s.List_FIRE_STATION.Count > 0 && s.List_HOSPITAL.Count > 0 && s.List_RECYCLING.Count > 0 && s.List_RESTAURANT.Count > 0
                        && s.List_ENTERTAINMENT.Count > 0 && s.List_SALON.Count > 0 && s.List_SCHOOL.Count > 0 && s.List_PARK.Count > 0;
                case Achievement.ACHIEVEMENT_CROSSROADS:
                    City.Infrastructure.Road.Road road = City.Infrastructure.Road.Road.Instance;
                    return road != null && road.SectionData.Exists(section => section != null && section.Intersection);
                default:
                    return false;
            }
        }

        private void Unlock(Achievement achievement)
        {
            bool achieved;
            if (SteamUserStats.GetAchievement(achievement.ToString(), out achieved) && !achieved)
            {
                SteamUserStats.SetAchievement(achievement.ToString());
                StoreRequested = true;
            }
        }

        #endregion

        #region Stats

        private int Add(string stat, int value)
        {
            int total;
            SteamUserStats.GetStat(stat, out total);
            SteamUserStats.SetStat(stat, total + value);
            StoreRequested = true;
            return total + value;
        }

        private float Add(string stat, float value)
        {
            float total;
            SteamUserStats.GetStat(stat, out total);
            SteamUserStats.SetStat(stat, total + value);
            StoreRequested = true;
            return total + value;
        }

        // Distance comes in thousands of units, so a marathon is 42.195.
        public void update_DistanceTraveled(float value) { if (Add("DistanceTraveled", value) >= 42.195f) Unlock(Achievement.ACHIEVEMENT_MARATHON); }
        public void update_StepsTaken(int value) { Add("StepsTaken", value); }
        public void update_Roads_Placed(int value) { if (Add("Roads_Placed", value) >= 1000) Unlock(Achievement.ACHIEVEMENT_ITSALONGROAD); }
        public void update_Sidewalks_Placed(int value) { Add("Sidewalks_Placed", value); }
        public void update_Sidewalks_Removed(float value) { Add("Sidewalks_Removed", value); }
        public void update_Items_Removed(int value) { Add("Items_Removed", value); }
        public void update_Items_Removed_City(int value) { Add("Items_Removed_City", value); }
        public void update_Items_Removed_Tree(int value) { Add("Items_Removed_Tree", value); }
        public void update_Items_Removed_Stone(int value) { Add("Items_Removed_Stone", value); }
        public void update_Demolished_Count(int value) { Add("Demolished_Count", value); }
        public void update_House_Count(int value) { if (Add("House_Count", value) >= 1) Unlock(Achievement.ACHIEVEMENT_MICASA); }
        public void update_GroceryStore_Count(int value) { Add("GroceryStore_Count", value); }
        public void update_DepartmentStore_Count(int value) { Add("DepartmentStore_Count", value); }
        public void update_PoliceStation_Count(int value) { Add("PoliceStation_Count", value); }
        public void update_FireStation_Count(int value) { Add("FireStation_Count", value); }
        public void update_Hospital_Count(int value) { Add("Hospital_Count", value); }
        public void update_RecyclingPlant_Count(int value) { Add("RecyclingPlant_Count", value); }
        public void update_Restaurant_Count(int value) { if (Add("Restaurant_Count", value) >= 1) Unlock(Achievement.ACHIEVEMENT_RESTAURANT); }
        public void update_Entertainment_Count(int value) { Add("Entertainment_Count", value); }
        public void update_Salon_Count(int value) { Add("Salon_Count", value); }
        public void update_School_Count(int value) { Add("School_Count", value); }
        public void update_Park_Count(int value) { Add("Park_Count", value); }

        #endregion

        #region Workshop

        /// <summary>
        /// Fetches the user's subscribed items, copies the installed ones to the workshop
        /// blueprints folder, and raises OnUgcQueryCompleted.
        /// </summary>
        public void QuerySubscribedItems()
        {
            AppId_t app = SteamUtils.GetAppID();
            UGCQueryHandle_t query = SteamUGC.CreateQueryUserUGCRequest(SteamUser.GetSteamID().GetAccountID(), EUserUGCList.k_EUserUGCList_Subscribed,
                EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, EUserUGCListSortOrder.k_EUserUGCListSortOrder_CreationOrderDesc, app, app, 1);
            CallResult<SteamUGCQueryCompleted_t>.Create().Set(SteamUGC.SendQueryUGCRequest(query), OnQueryCompleted);
        }

        private void OnQueryCompleted(SteamUGCQueryCompleted_t result, bool ioFailure)
        {
            List<SteamWorkshopItem> items = new List<SteamWorkshopItem>();
            bool success = !ioFailure && Utilities.CheckError(result.m_eResult);
            for (uint i = 0; success && i < result.m_unNumResultsReturned; i++)
            {
                SteamUGCDetails_t details;
                if (SteamUGC.GetQueryUGCResult(result.m_handle, i, out details))
                {
                    SteamWorkshopItem item = new SteamWorkshopItem(details);
                    item.Install();
                    items.Add(item);
                }
            }
            SteamUGC.ReleaseQueryUGCRequest(result.m_handle);

            if (OnUgcQueryCompleted != null)
            {
                OnUgcQueryCompleted(this, new UgcQueryCompletedEventArgs(items, success, result));
            }
        }

        /// <summary>
        /// Publishes contentFolder as a new public workshop item with a preview image. The result
        /// is logged when Steam answers.
        /// </summary>
        public void UploadItem(string title, string description, string contentFolder, string previewFile)
        {
            CallResult<CreateItemResult_t>.Create().Set(SteamUGC.CreateItem(SteamUtils.GetAppID(), EWorkshopFileType.k_EWorkshopFileTypeCommunity),
                (created, ioFailure) =>
                {
                    if (ioFailure || !Utilities.CheckError(created.m_eResult))
                    {
                        return;
                    }
                    UGCUpdateHandle_t update = SteamUGC.StartItemUpdate(SteamUtils.GetAppID(), created.m_nPublishedFileId);
                    SteamUGC.SetItemTitle(update, title);
                    SteamUGC.SetItemDescription(update, description);
                    SteamUGC.SetItemContent(update, contentFolder);
                    SteamUGC.SetItemPreview(update, previewFile);
                    SteamUGC.SetItemVisibility(update, ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic);
                    CallResult<SubmitItemUpdateResult_t>.Create().Set(SteamUGC.SubmitItemUpdate(update, description),
                        (submitted, failed) => Utilities.CheckError(submitted.m_eResult));
                });
        }

        #endregion
    }
}

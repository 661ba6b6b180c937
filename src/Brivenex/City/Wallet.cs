/*
 * Holds the city's funds and running income and expense totals, and raises static events so
 * listeners can react to balance changes. SetWallet and AdjustWallet(int) change Funds and fire
 * the events. The overload that takes a position only shows or queues an overhead currency popup
 * and adds the amount to the totals. CalculateDaily walks each structure list in CityControl's
 * StructureControl and passes each structure's daily revenue to UpdateDaily(int). Each such call
 * sorts the amount into daily income or expenses, recomputes daily profit and asks the Steam
 * manager to check two achievements.
 */
using UnityEngine;

using Brivenex.Steam;
using Brivenex.UserInterface;
using Brivenex.UserInterface.Overhead;

namespace Brivenex.City
{
    [System.Serializable]
    public class Wallet
    {

        /// <summary>
        /// Expenses accumulate the negative amounts as given, so stats_TotalExpenses stays at zero
        /// or below; e.g. AdjustWallet(-200) lowers it by 200.
        /// </summary>
        [SerializeField]
        public long stats_TotalIncome = 0;
        [SerializeField]
        public long stats_TotalExpenses = 0;
        /// <summary>
        /// Daily expenses are stored as a negative sum, so profit is income plus expenses; e.g.
        /// 1200 + -450 gives 750.
        /// </summary>
        [SerializeField]
        public int stats_DailyIncome;
        [SerializeField]
        public int stats_DailyExpenses;
        [SerializeField]
        public int stats_DailyProfit;

        [SerializeField]
        public int Funds = 500000;


        /// <summary>
        /// Both events are static, so each listener hears changes from every Wallet instance.
        /// </summary>
        public delegate void WalletValueEvent(int value);
        public static event WalletValueEvent OnValueChange;
        public static event WalletValueEvent OnAdjustValue;


        public void SetWallet(int value)
        {
            // Sets the balance outright; OnAdjustValue is not raised and the income and expense
            // totals are unchanged.
            Funds = value;

            if (OnValueChange != null)
                OnValueChange(Funds);
        }

        public void AdjustWallet(int value)
        {
            // OnAdjustValue receives the change before it is applied, and OnValueChange receives
            // the new balance afterwards.
            if (OnAdjustValue != null)
                OnAdjustValue(value);

            if (value > 0)
                stats_TotalIncome += value;
            else
                stats_TotalExpenses += value;

            Funds += value;

            if (OnValueChange != null)
                OnValueChange(Funds);
        }

        public void AdjustWallet(Vector3 position, Vector3 offset, int value, bool queue)
        {
            // queue or display
            if (queue)
            {
                UserInterface.UserInterface.Instance.Overhead.Queue_Currency(position, offset, IconType.CURRENCY, (int)value);
            }
            else
            {
                UserInterface.UserInterface.Instance.Overhead.Display_Currency(position, offset, IconType.CURRENCY, (int)value);
            }

            if (value > 0)
                stats_TotalIncome += value;
            else
                stats_TotalExpenses += value;
        }

        public void UpdateDaily()
        {
            // Needs no separate daily profit counter, because expenses are already negative.
            stats_DailyProfit = (int)(stats_DailyIncome + stats_DailyExpenses);

            // Skipped when no SteamManager instance exists, so the daily figures still update
            // without it.
            if (SteamManager.Instance != null)
            {
                SteamManager.Instance.CheckAchievement(Achievement.ACHIEVEMENT_MONEYBAGS);
                SteamManager.Instance.CheckAchievement(Achievement.ACHIEVEMENT_BIGSPENDER);
            }
        }

        public void UpdateDaily(int value)
        {
            // A value of zero takes the expense branch and adds nothing.
            if (value > 0)
                stats_DailyIncome += value;
            else
                stats_DailyExpenses += value;

            UpdateDaily();
        }

        /// <summary>
        /// Calculates the daily stats for all structures
        /// and update our income and expenses stats.
        /// </summary>
        public void CalculateDaily()
        {
            // Null entries in the structure lists are skipped. Each remaining structure triggers
            // one UpdateDaily call and therefore one pair of achievement checks.
            for (int i = 0; i < CityControl.Instance.StructureControl.List_HOUSE.Count; i++)
            {
                if (CityControl.Instance.StructureControl.List_HOUSE[i] != null)
                    UpdateDaily(CityControl.Instance.StructureControl.List_HOUSE[i].GetDailyRevenue());
            }

            for (int i = 0; i < CityControl.Instance.StructureControl.List_GROCERY_STORE.Count; i++)
            {
                if (CityControl.Instance.StructureControl.List_GROCERY_STORE[i] != null)
                    UpdateDaily(CityControl.Instance.StructureControl.List_GROCERY_STORE[i].GetDailyRevenue());
            }

            for (int i = 0; i < CityControl.Instance.StructureControl.List_DEPARTMENT_STORE.Count; i++)
            {
                if (CityControl.Instance.StructureControl.List_DEPARTMENT_STORE[i] != null)
                    UpdateDaily(CityControl.Instance.StructureControl.List_DEPARTMENT_STORE[i].GetDailyRevenue());
            }

            // STATION ////////////////////////////////////////////////////////////////

            for (int i = 0; i < CityControl.Instance.StructureControl.List_POLICE_STATION.Count; i++)
            {
                if (CityControl.Instance.StructureControl.List_POLICE_STATION[i] != null)
                    UpdateDaily(CityControl.Instance.StructureControl.List_POLICE_STATION[i].GetDailyRevenue());
            }

            for (int i = 0; i < CityControl.Instance.StructureControl.List_FIRE_STATION.Count; i++)
            {
                if (CityControl.Instance.StructureControl.List_FIRE_STATION[i] != null)
                    UpdateDaily(CityControl.Instance.StructureControl.List_FIRE_STATION[i].GetDailyRevenue());
            }

            for (int i = 0; i < CityControl.Instance.StructureControl.List_HOSPITAL.Count; i++)
            {
                if (CityControl.Instance.StructureControl.List_HOSPITAL[i] != null)
                    UpdateDaily(CityControl.Instance.StructureControl.List_HOSPITAL[i].GetDailyRevenue());
            }

            for (int i = 0; i < CityControl.Instance.StructureControl.List_RECYCLING.Count; i++)
            {
                if (CityControl.Instance.StructureControl.List_RECYCLING[i] != null)
                    UpdateDaily(CityControl.Instance.StructureControl.List_RECYCLING[i].GetDailyRevenue());
            }

            // PLACE ////////////////////////////////////////////////////////////////

            for (int i = 0; i < CityControl.Instance.StructureControl.List_RESTAURANT.Count; i++)
            {
                if (CityControl.Instance.StructureControl.List_RESTAURANT[i] != null)
                    UpdateDaily(CityControl.Instance.StructureControl.List_RESTAURANT[i].GetDailyRevenue());
            }

            for (int i = 0; i < CityControl.Instance.StructureControl.List_ENTERTAINMENT.Count; i++)
            {
                if (CityControl.Instance.StructureControl.List_ENTERTAINMENT[i] != null)
                    UpdateDaily(CityControl.Instance.StructureControl.List_ENTERTAINMENT[i].GetDailyRevenue());
            }

            for (int i = 0; i < CityControl.Instance.StructureControl.List_SALON.Count; i++)
            {
                if (CityControl.Instance.StructureControl.List_SALON[i] != null)
                    UpdateDaily(CityControl.Instance.StructureControl.List_SALON[i].GetDailyRevenue());
            }

            for (int i = 0; i < CityControl.Instance.StructureControl.List_SCHOOL.Count; i++)
            {
                if (CityControl.Instance.StructureControl.List_SCHOOL[i] != null)
                    UpdateDaily(CityControl.Instance.StructureControl.List_SCHOOL[i].GetDailyRevenue());
            }

            for (int i = 0; i < CityControl.Instance.StructureControl.List_PARK.Count; i++)
            {
                if (CityControl.Instance.StructureControl.List_PARK[i] != null)
                    UpdateDaily(CityControl.Instance.StructureControl.List_PARK[i].GetDailyRevenue());
            }
        }
    }
}

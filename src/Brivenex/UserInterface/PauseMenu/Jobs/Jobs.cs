namespace Brivenex.UserInterface.PauseMenu.Jobs
{
    using UnityEngine;

    /// <summary>
    /// The jobs page of the pause menu: the list of unlocked jobs and the detail pane of the one
    /// chosen. Up and down move through the list; other input works on the page's items (the
    /// sort toggles).
    /// </summary>
    public class Jobs : Interface
    {
        [SerializeField]    public Selection.Selection Selection;
        [SerializeField]    public Preview.Preview Preview;

        public Jobs() : base() { }

        /// <summary>
        /// The list is rebuilt each time the page shows (Selection clears itself when hidden).
        /// An empty list is left alone, since the list needs a first row.
        /// </summary>
        private void OnEnable()
        {
            if (Selection == null || !HasJobs())
            {
                if (Preview != null) { Preview.Display(null); }
                return;
            }

            Selection.Populate();
        }

        private bool HasJobs()
        {
            City.Jobs.Jobs jobs = City.CityControl.Instance.Jobs;

            foreach (City.Jobs.Data data in jobs.GetJobsData())
            {
                if (data.Rank <= jobs.Rank)
                {
                    return true;
                }
            }

            return false;
        }

        public override void NavigateUp(bool state)
        {
            if (state && Selection != null && Selection.Items.Count > 0) { Selection.NavigateUp(state); }
        }

        public override void NavigateDown(bool state)
        {
            if (state && Selection != null && Selection.Items.Count > 0) { Selection.NavigateDown(state); }
        }
    }
}

/*
 * Fills the job detail pane from one job's data. Every text goes through SetText, which skips
 * fields that are not wired. Goals builds the progress lines from the city's job translations.
 */
namespace Brivenex.UserInterface.PauseMenu.Jobs.Preview
{
    using System.Text;

    using UnityEngine;

    using Brivenex.Data;

    /// <summary>
    /// Detail pane of the chosen job: title, description, reward, one line per goal with its
    /// progress, and whether it is done. Display(null) empties it.
    /// </summary>
    public class Preview : MonoBehaviour
    {
        /// <summary>
        /// The job last passed to Display; null after Display(null).
        /// </summary>
        [SerializeField]    public City.Jobs.Data Data;

        [SerializeField]    public SpriteText text_Title;
        [SerializeField]    public SpriteText text_Description;
        [SerializeField]    public SpriteText text_Reward;
        [SerializeField]    public SpriteText text_Goals;
        [SerializeField]    public GameObject Container_Complete;

        public void Display(City.Jobs.Data data)
        {
            Data = data;

            SetText(text_Title, data != null ? Localize(data.Title_Key) : string.Empty);
            SetText(text_Description, data != null ? Localize(data.Description_Key) : string.Empty);
            // A reward of 2500 reads "$2,500".
            SetText(text_Reward, data != null ? "$" + string.Format("{0:n0}", data.Reward_Funds) : string.Empty);
            SetText(text_Goals, data != null ? Goals(data) : string.Empty);

            if (Container_Complete != null)
            {
                // The completed marker shows only when there is a job and its IsComplete returns
                // true.
                Container_Complete.SetActive(data != null && data.IsComplete());
            }
        }

        /// <summary>
        /// "Construct Road: 4/10", one line per goal.
        /// </summary>
        private static string Goals(City.Jobs.Data data)
        {
            City.Jobs.Jobs jobs = City.CityControl.Instance.Jobs;
            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < data.Goals.Count; i++)
            {
                City.Jobs.Goal goal = data.Goals[i];
                // The job's own type, the same on every line; an empty translation drops the
                // prefix together with its space.
                string type = jobs.translate_Type(data.Type);

                // A break goes only between lines, so the text never ends with an empty line.
                if (builder.Length > 0) { builder.Append('\n'); }

                builder.Append((type.Length > 0 ? type + " " : string.Empty) + jobs.translate_Component(goal.Component));
                // Progress is capped at the goal: 12 of a goal of 10 reads "10/10".
                builder.Append(": " + Mathf.Min(goal.CurrentAmount, goal.GoalAmount) + "/" + goal.GoalAmount);
            }

            return builder.ToString();
        }

        private static string Localize(int key)
        {
            // Keys of zero or below give an empty string without a text lookup.
            return key > 0 ? DataManager.GetText(key) : string.Empty;
        }

        private static void SetText(SpriteText spriteText, string text)
        {
            if (spriteText != null) { spriteText.Text = text; }
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Progress of named tasks in percent. A task at 100 or more is finished and removed; the
    /// overall progress is the mean of the pending ones, or 100 when nothing is pending. A task
    /// not updated for StaleTime seconds (by the caller's clock) no longer counts.
    /// </summary>
    public class ProgressSystem
    {
        public static ProgressSystem Instance { get; set; }

        public string Name = string.Empty;
        public const float StaleTime = 60f;
        private readonly Dictionary<string, Vector2> Tasks = new Dictionary<string, Vector2>();
        private string LastTask = string.Empty;
        private float LastTime;

        public void SetProgress(string Key, float Percent, float Time)
        {
            lock (Tasks)
            {
                if (Percent >= 100)
                    Tasks.Remove(Key);
                else
                    Tasks[Key] = new Vector2(Mathf.Max(0, Percent), Time);
                LastTask = Key;
                LastTime = Time;
            }
        }

        public float GetProgress(float Time)
        {
            lock (Tasks)
            {
                float Sum = 0;
                int Count = 0;
                foreach (Vector2 P in Tasks.Values)
                {
                    if (Time - P.y > StaleTime)
                        continue;
                    Sum += P.x;
                    Count++;
                }
                return Count == 0 ? 100 : Sum / Count;
            }
        }

        /// <summary>
        /// Draws the overall progress while something is pending; with ShowText the name, the
        /// last task and its time are written on it.
        /// </summary>
        public void DrawBar(Rect Position, Color BarColor, bool ShowText = true)
        {
            float Progress = GetProgress(LastTime);
            if (Progress >= 100)
                return;
            Color Old = GUI.color;
            GUI.Box(Position, string.Empty);
            GUI.color = BarColor;
            GUI.Box(new Rect(Position.x, Position.y, Position.width * Progress / 100f, Position.height), string.Empty);
            GUI.color = Old;
            if (ShowText)
                GUI.Label(Position, Name + " " + LastTask + " " + Progress.ToString("0") + "% (" + LastTime.ToString("0.0") + "s)");
        }
    }
}

using System;
using UnityEngine;

namespace Brivenex.Environment
{
    /// <summary>
    /// The city's clock and calendar. Advance runs the clock by game time: one game minute every
    /// MinuteLength seconds, so a day lasts 24 minutes at the default. Hours run 0-23 and the
    /// calendar is the Gregorian one, starting on day 1 of month 1 of year 1.
    /// </summary>
    [Serializable]
    public class WeatherSystem
    {
        [SerializeField]
        public int YearCounter = 1;
        [SerializeField]
        public int MonthCounter = 1;
        [SerializeField]
        public int DayCounter = 1;
        [SerializeField]
        public int HourCounter = 8;
        [SerializeField]
        public int MinuteCounter = 0;
        [SerializeField]
        public float MinuteLength = 1.0f;
        [SerializeField]
        public float Seconds;

        public void Advance(float deltaTime)
        {
            Seconds += deltaTime;
            while (MinuteLength > 0f && Seconds >= MinuteLength)
            {
                Seconds -= MinuteLength;
                if (++MinuteCounter < 60) continue;
                MinuteCounter = 0;
                if (++HourCounter < 24) continue;
                HourCounter = 0;
                int[] next = get_NextDay();
                YearCounter = next[0];
                MonthCounter = next[1];
                DayCounter = next[2];
            }
        }

        /// <summary>
        /// The date after today as { year, month, day }.
        /// </summary>
        public int[] get_NextDay()
        {
            DateTime next = new DateTime(YearCounter, MonthCounter, DayCounter).AddDays(1);
            return new int[] { next.Year, next.Month, next.Day };
        }
    }
}

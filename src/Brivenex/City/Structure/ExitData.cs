/*
 * Records when a pedestrian should leave a structure as a full date and time from the city's
 * weather clock, and check_Exit reports whether that moment has arrived.
 */
using System;
using Brivenex.Pedestrian;

namespace Brivenex.City.Structure
{
	[Serializable]
	public class ExitData
	{
	#region VARIABLES
		[UnityEngine.SerializeField]
		public Data StructureData;
		[UnityEngine.SerializeField]
		public Brivenex.Pedestrian.Data PedestrianData;
		[UnityEngine.SerializeField]
		public int Year;
		[UnityEngine.SerializeField]
		public int Month;
		[UnityEngine.SerializeField]
		public int Day;
		[UnityEngine.SerializeField]
		public int Hour;
		[UnityEngine.SerializeField]
		public int Minute;
	#endregion VARIABLES

		public ExitData () {}
		/// <summary>
		/// An hour of 24 or more rolls over to the next day given by get_NextDay, which supplies
		/// year, month and day in that order. For example, hour 26 stores the next day at hour 2.
		/// </summary>
		public ExitData(Data structureData, Brivenex.Pedestrian.Data pedestrianData, int hour, int minute)
		{
			StructureData = structureData;
			PedestrianData = pedestrianData;
			if (hour >= 24)
			{
				int[] param = CityControl.Instance.WeatherSystem.get_NextDay();
				Year = param[0];
				Month = param[1];
				Day = param[2];
				Hour = hour - 24;
				Minute = minute;
			}
			else
			{
				Year = CityControl.Instance.WeatherSystem.YearCounter;
				Month = CityControl.Instance.WeatherSystem.MonthCounter;
				Day = CityControl.Instance.WeatherSystem.DayCounter;
				Hour = hour;
				Minute = minute;
			}
		}

		/// <summary>
		/// Compares the fields from year down to minute, and the first field that differs decides
		/// the result. When the hours are equal, it returns true once the minute counter reaches
		/// Minute.
		/// </summary>
		public bool check_Exit()
		{
			if (CityControl.Instance.WeatherSystem.YearCounter != Year) return CityControl.Instance.WeatherSystem.YearCounter > Year;
			if (CityControl.Instance.WeatherSystem.MonthCounter != Month) return CityControl.Instance.WeatherSystem.MonthCounter > Month;
			if (CityControl.Instance.WeatherSystem.DayCounter != Day) return CityControl.Instance.WeatherSystem.DayCounter > Day;
			if (CityControl.Instance.WeatherSystem.HourCounter != Hour) return CityControl.Instance.WeatherSystem.HourCounter > Hour;
			if (CityControl.Instance.WeatherSystem.MinuteCounter < Minute) return false;
			return true;
		}
	}
}

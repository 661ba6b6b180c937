/*
 * Tunable minimum and maximum pairs that Personality draws from with Random.Range each time it
 * rolls a pedestrian's timing or destination chances. Speed, return time and exit time are then
 * scaled by mood and clamped. The destination pairs act as relative weights: Personality adds them
 * into running totals, so only their sizes against each other matter, not their sum. With the
 * defaults, Wander draws 40 to 70 against RecyclingPlant's 0.5 to 1.5, which makes recycling trips
 * rare.
 */
using UnityEngine;

namespace Brivenex.Pedestrian.Personality
{
	[System.Serializable]
	public class Data
	{
		/// <summary>
		/// The drawn speed is scaled by mood and then clamped to 2 through 6, so values outside
		/// that range are cut.
		/// </summary>
		[SerializeField]					public float							MovementSpeed_Minimum						= 2.5f;
		[SerializeField]					public float							MovementSpeed_Maximum						= 3.5f;
		/// <summary>
		/// Becomes Personality.ReturnTime; after mood scaling it is clamped between WakeTime and
		/// 23.
		/// </summary>
		[SerializeField]					public float							ReturnTime_Minimum							= 18f;
		[SerializeField]					public float							ReturnTime_Maximum							= 21f;
		/// <summary>
		/// Drawn into Personality.WakeTime; mood then scales it by factors from 0.7 to 1.5.
		/// </summary>
		[SerializeField]					public float							ExitTime_Minimum							= 7;
		[SerializeField]					public float							ExitTime_Maximum							= 9;
		/// <summary>
		/// Weight pairs from here down become cumulative thresholds in the order listed, which is
		/// also the order GetTask tests them.
		/// </summary>
		[SerializeField]					public float							Wander_Minimum								= 40;
		[SerializeField]					public float							Wander_Maximum								= 70;
		[SerializeField]					public float							Home_Minimum								= 40;
		[SerializeField]					public float							Home_Maximum								= 60;
		[SerializeField]					public float							GroceryStore_Minimum						= 40;
		[SerializeField]					public float							GroceryStore_Maximum						= 60;
		[SerializeField]					public float							DepartmentStore_Minimum						= 15;
		[SerializeField]					public float							DepartmentStore_Maximum						= 35;
		[SerializeField]					public float							PoliceStation_Minimum						= 1;
		[SerializeField]					public float							PoliceStation_Maximum						= 3;
		[SerializeField]					public float							FireStation_Minimum							= 1;
		[SerializeField]					public float							FireStation_Maximum							= 3;
		[SerializeField]					public float							Hospital_Minimum							= 2.5f;
		[SerializeField]					public float							Hospital_Maximum							= 7.5f;
		[SerializeField]					public float							RecyclingPlant_Minimum						= .5f;
		[SerializeField]					public float							RecyclingPlant_Maximum						= 1.5f;
		[SerializeField]					public float							Restaurant_Minimum							= 15;
		[SerializeField]					public float							Restaurant_Maximum							= 35;
		[SerializeField]					public float							Entertainment_Minimum						= 15;
		[SerializeField]					public float							Entertainment_Maximum						= 35;
		[SerializeField]					public float							Salon_Minimum								= 15;
		[SerializeField]					public float							Salon_Maximum								= 35;
		[SerializeField]					public float							School_Minimum								= 5;
		[SerializeField]					public float							School_Maximum								= 10;
		[SerializeField]					public float							Nature_Minimum								= 10;
		[SerializeField]					public float							Nature_Maximum								= 25;
	}
}

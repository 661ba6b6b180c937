/*
 * Rolls a pedestrian's timing and picks its next destination at random, weighted by mood and
 * motivation. Initialize must run first: it stores the Data ranges and rolls values for CONTENT
 * mood and WANDER motivation. UpdateTiming draws speed, return and wake times and scales them by
 * mood; UpdateChances draws one weight per destination, scales it by motivation and turns the list
 * into running totals that GetTask samples. UpdateHappiness moves Happiness, maps it to a mood
 * band and re-rolls timing only when the band changes.
 */
using UnityEngine;


namespace Brivenex.Pedestrian.Personality
{
	[System.Serializable]
	public class Personality
	{
		[SerializeField]					public Data							Data;

		[SerializeField]					public MoodState					MoodState;
		[SerializeField]					public MotivationState				MotivationState;

		/// <summary>
		/// Kept within 0 to 100 by UpdateHappiness, whose bands decide MoodState.
		/// </summary>
		[SerializeField]					public float						Happiness									= 50.00f;

		[SerializeField]					public float						Speed										= 3;
		[SerializeField]					public float						ReturnTime									= 20;
		[SerializeField]					public float						WakeTime									= 6;
		/// <summary>
		/// After UpdateChances these hold ascending cumulative thresholds, not single weights, and
		/// Chance_Nature is the total.
		/// </summary>
		[SerializeField]					public float						Chance_Wander								= 50;
		[SerializeField]					public float						Chance_Home									= 50;
		[SerializeField]					public float						Chance_GroceryStore							= 50;
		[SerializeField]					public float						Chance_DepartmentStore						= 50;
		[SerializeField]					public float						Chance_PoliceStation						= 50;
		[SerializeField]					public float						Chance_FireStation							= 50;
		[SerializeField]					public float						Chance_Hospital								= 50;
		[SerializeField]					public float						Chance_RecyclingPlant						= 50;
		[SerializeField]					public float						Chance_Restaurant							= 50;
		[SerializeField]					public float						Chance_Entertainment						= 50;
		[SerializeField]					public float						Chance_Salon								= 50;
		[SerializeField]					public float						Chance_School								= 50;
		[SerializeField]					public float						Chance_Nature								= 50;

		public Personality						()
		{

		}

		public void								Initialize									(Data data)
		{
			Data = data;
			UpdateValues (MoodState.CONTENT, MotivationState.WANDER);
		}

		public void								UpdateValues								(MoodState moodState, MotivationState motivationState)
		{
			UpdateTiming (moodState);
			UpdateChances (motivationState);
		}

		private void							UpdateTiming								(MoodState moodState)
		{
			// Every call re-draws from Data, so the values change even when the mood passed in is
			// the same.
			MoodState = moodState;

			Speed = Random.Range (Data.MovementSpeed_Minimum, Data.MovementSpeed_Maximum);
			ReturnTime = Random.Range (Data.ReturnTime_Minimum, Data.ReturnTime_Maximum);
			WakeTime = Random.Range (Data.ExitTime_Minimum, Data.ExitTime_Maximum);

			// A mood with no case here keeps the drawn values unscaled, the same as CONTENT.
			switch (MoodState)
			{
				case MoodState.LOVE:
				{
					Speed *= 1.3f;
					ReturnTime *= 1.3f;
					WakeTime *= 0.7f;
					break;
				}
				case MoodState.VERY_HAPPY:
				{
					Speed *= 1.2f;
					ReturnTime *= 1.2f;
					WakeTime *= 0.8f;
					break;
				}
				case MoodState.HAPPY:
				{
					Speed *= 1.1f;
					ReturnTime *= 1.1f;
					WakeTime *= 0.9f;
					break;
				}
				case MoodState.CONTENT:
				{
					Speed *= 1.0f;
					ReturnTime *= 1.0f;
					WakeTime *= 1.0f;
					break;
				}
				case MoodState.ANGRY:
				{
					Speed *= 0.75f;
					ReturnTime *= 0.75f;
					WakeTime *= 1.25f;
					break;
				}
				case MoodState.VERY_ANGRY:
				{
					Speed *= 0.5f;
					ReturnTime *= 0.5f;
					WakeTime *= 1.5f;
					break;
				}
			}

			// Example: VERY_ANGRY with a drawn speed of 3 gives 1.5, which is raised to 2 here.
			Speed 				= Mathf.Clamp (Speed, 2, 6);
			// ReturnTime is clamped first so it cannot fall below the wake time; with ReturnTime
			// 20 and WakeTime 8 both pass unchanged, while a ReturnTime of 5 would become 8.
			ReturnTime 			= Mathf.Clamp (ReturnTime, WakeTime, 23);
			WakeTime 			= Mathf.Clamp (WakeTime, 1, ReturnTime);
		}

		private void							UpdateChances								(MotivationState motivationState)
		{
			MotivationState = motivationState;

			// Fresh weights are drawn on every call, so repeated GetTask(motivation) calls each
			// sample a new distribution.
			Chance_Wander 			= Random.Range (Data.Wander_Minimum, Data.Wander_Maximum);
			Chance_Home 			= Random.Range (Data.Home_Minimum, Data.Home_Maximum);
			Chance_GroceryStore 	= Random.Range (Data.GroceryStore_Minimum, Data.GroceryStore_Maximum);
			Chance_DepartmentStore 	= Random.Range (Data.DepartmentStore_Minimum, Data.DepartmentStore_Maximum);
			Chance_PoliceStation 	= Random.Range (Data.PoliceStation_Minimum, Data.PoliceStation_Maximum);
			Chance_FireStation 		= Random.Range (Data.FireStation_Minimum, Data.FireStation_Maximum);
			Chance_Hospital 		= Random.Range (Data.Hospital_Minimum, Data.Hospital_Maximum);
			Chance_RecyclingPlant 	= Random.Range (Data.RecyclingPlant_Minimum, Data.RecyclingPlant_Maximum);
			Chance_Restaurant 		= Random.Range (Data.Restaurant_Minimum, Data.Restaurant_Maximum);
			Chance_Entertainment 	= Random.Range (Data.Entertainment_Minimum, Data.Entertainment_Maximum);
			Chance_Salon 			= Random.Range (Data.Salon_Minimum, Data.Salon_Maximum);
			Chance_School 			= Random.Range (Data.School_Minimum, Data.School_Maximum);
			Chance_Nature 			= Random.Range (Data.Nature_Minimum, Data.Nature_Maximum);

			switch (MotivationState)
			{
				case MotivationState.WANDER:
				{
					Chance_Wander 			*= 1;
					Chance_Home 			*= 1;
					Chance_GroceryStore 	*= 1;
					Chance_DepartmentStore 	*= 1;
					Chance_PoliceStation 	*= 1;
					Chance_FireStation 		*= 1;
					Chance_Hospital 		*= 1;
					Chance_RecyclingPlant 	*= 1;
					Chance_Restaurant 		*= 1;
					Chance_Entertainment 	*= 1;
					Chance_Salon 			*= 1;
					Chance_School 			*= 1;
					Chance_Nature 			*= 1;
					break;
				}
				case MotivationState.SHOP:
				{
					Chance_Wander 			*= .5f;
					Chance_Home 			*= .5f;
					Chance_GroceryStore 	*= 1.75f;
					Chance_DepartmentStore 	*= 2f;
					Chance_PoliceStation 	*= .25f;
					Chance_FireStation 		*= .25f;
					Chance_Hospital 		*= .25f;
					Chance_RecyclingPlant 	*= .25f;
					Chance_Restaurant 		*= 1.25f;
					Chance_Entertainment 	*= 1.5f;
					Chance_Salon 			*= 2f;
					Chance_School 			*= .25f;
					Chance_Nature 			*= .25f;
					break;
				}
				case MotivationState.HUNGER:
				{
					Chance_Wander 			*= .5f;
					Chance_Home 			*= 1.75f;
					Chance_GroceryStore 	*= 2f;
					Chance_DepartmentStore 	*= 1f;
					Chance_PoliceStation 	*= .1f;
					Chance_FireStation 		*= .1f;
					Chance_Hospital 		*= .5f;
					Chance_RecyclingPlant 	*= .1f;
					Chance_Restaurant 		*= 1.75f;
					Chance_Entertainment 	*= 1.25f;
					Chance_Salon 			*= .75f;
					Chance_School 			*= .5f;
					Chance_Nature 			*= .5f;
					break;
				}
			}

			// The running sum turns weights into thresholds. Example under WANDER: Wander 50, Home
			// 50 and GroceryStore 50 give thresholds 50, 100 and 150, and so on up to
			// Chance_Nature.
			Chance_Home 			+= Chance_Wander;
			Chance_GroceryStore 	+= Chance_Home;
			Chance_DepartmentStore 	+= Chance_GroceryStore;
			Chance_PoliceStation 	+= Chance_DepartmentStore;
			Chance_FireStation 		+= Chance_PoliceStation;
			Chance_Hospital 		+= Chance_FireStation;
			Chance_RecyclingPlant 	+= Chance_Hospital;
			Chance_Restaurant 		+= Chance_RecyclingPlant;
			Chance_Entertainment 	+= Chance_Restaurant;
			Chance_Salon 			+= Chance_Entertainment;
			Chance_School 			+= Chance_Salon;
			Chance_Nature 			+= Chance_School;
		}

		public Task									GetTask										(MoodState moodState, MotivationState motivationState)
		{
			// Re-rolls both timing and chances before picking, so speed, return and wake times
			// change as a side effect.
			UpdateValues (moodState, motivationState);

			return GetTask ();
		}

		public Task									GetTask										(MotivationState motivationState)
		{
			// Re-rolls only the chances; timing from the last mood is kept.
			UpdateChances (motivationState);

			return GetTask ();
		}

		public Task									GetTask										()
		{
			// Uses the current thresholds without re-rolling, so Initialize or UpdateValues must
			// have run before.
			float total = Chance_Nature;

			// The float overload is used because total is a float, and its draw can equal the
			// total.
			float random = Random.Range (0, total);

			// The first threshold above the draw wins: with thresholds 50, 100 and 150, a draw of
			// 120 fails the first two tests and returns GROCERY_STORE. If the draw equals
			// Chance_Nature, or every weight is zero, nothing matches and WANDER is returned
			// below.
			if (random < Chance_Wander)					{	return Task.WANDER;						}
			if (random < Chance_Home)					{	return Task.HOME;						}
			if (random < Chance_GroceryStore)			{	return Task.GROCERY_STORE;				}
			if (random < Chance_DepartmentStore)		{	return Task.DEPARTMENT_STORE;			}
			if (random < Chance_PoliceStation)			{	return Task.POLICE_STATION;				}
			if (random < Chance_FireStation)			{	return Task.FIRE_STATION;				}
			if (random < Chance_Hospital)				{	return Task.HOSPITAL;					}
			if (random < Chance_RecyclingPlant)			{	return Task.RECYCLING_PLANT;			}
			if (random < Chance_Restaurant)				{	return Task.RESTAURANT;					}
			if (random < Chance_Entertainment)			{	return Task.ENERTAINMENT;				}
			if (random < Chance_Salon)					{	return Task.SALON;						}
			if (random < Chance_School)					{	return Task.SCHOOL;						}
			if (random < Chance_Nature)					{	return Task.NATURE;						}

			return Task.WANDER;
		}

		public bool									UpdateHappiness							(float value)
		{
			// Returns true only when the mood band changes; timing is then re-rolled, but chances
			// stay as they were. Example: 50 plus 20 gives 70, the HAPPY band, so from CONTENT
			// this returns true.
			Happiness = Mathf.Clamp (Happiness + value, 0f, 100f);

			MoodState moodState;
			// Bands: below 15 VERY_ANGRY, below 30 ANGRY, below 60 CONTENT, below 75 HAPPY, below
			// 90 VERY_HAPPY, otherwise LOVE.
			if (Happiness < 15.0f)
			{
				moodState = MoodState.VERY_ANGRY;
			}
			else if (Happiness < 30.0f)
			{
				moodState = MoodState.ANGRY;
			}
			else if (Happiness < 60.0f)
			{
				moodState = MoodState.CONTENT;
			}
			else if (Happiness < 75.0f)
			{
				moodState = MoodState.HAPPY;
			}
			else if (Happiness < 90.0f)
			{
				moodState = MoodState.VERY_HAPPY;
			}
			else
			{
				moodState = MoodState.LOVE;
			}

			if (MoodState != moodState)
			{
				UpdateTiming (moodState);
				return true;
			}

			return false;
		}
	}
}

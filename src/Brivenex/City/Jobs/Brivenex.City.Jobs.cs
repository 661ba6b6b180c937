/*
 * Holds job definitions filled column by column from strings, and tracks progress on each job's
 * goals. Data.Check filters by job type and rank, advances each unfinished Goal through
 * Goal.Complete using the job's Method, then reports the job through JobAction.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Brivenex.City.Jobs
{
	[Serializable]
	public class Data
	{
		[SerializeField]
		public int Key;
		[SerializeField]
		public int Title_Key = -1;
		[SerializeField]
		public int Description_Key = -1;
		[SerializeField]
		public int Reward_Funds;
		[SerializeField]
		public Type Type;
		[SerializeField]
		public Method Method;
		[SerializeField]
		public bool Required = true;

		[SerializeField]
		public int Rank;
		[SerializeField]
		public int Status;
		[SerializeField]
		public List<Goal> Goals = new List<Goal>();

		/// <summary>
		/// Returns true only if every goal was already complete or completes with this value; an
		/// empty goal list gives true. Already-complete goals are not advanced, and JobAction runs
		/// whenever type and rank pass.
		/// </summary>
		public bool Check(Type type, Component component, int value)
		{
			if (type != Type || Rank > CityControl.Instance.Jobs.Rank)
				return false;

			bool result = true;

			for (int i = 0; i < Goals.Count; ++i)
			{
				if (!GoalComplete(Goals[i]) && !Goals[i].Complete(component, Method, value))
				{
					result = false;
				}
			}
			
			CityControl.Instance.Jobs.JobAction(this);

			return result;
		}

		/// <summary>
		/// DECREMENT counts as complete at or below the target, COMPARE on an exact match, and any
		/// other method at or above it.
		/// </summary>
		bool GoalComplete(Goal goal)
		{
			if (Method == Method.DECREMENT)
				return goal.CurrentAmount <= goal.GoalAmount;
			if (Method == Method.COMPARE)
				return goal.CurrentAmount == goal.GoalAmount;
			return goal.IsComplete();
		}

		public bool IsComplete()
		{
			return Status >= 2;
		}

		/// <summary>
		/// index is the column number. Column 3 is ignored, and columns 7 to 9 each add a goal from
		/// a '%'-separated component name and amount. Malformed values throw from Parse.
		/// </summary>
		public void SetData(int index, string value)
		{
			switch (index)
			{
				case 0:
					Key = Int32.Parse(value);
					break;
				case 1:
					Title_Key = Int32.Parse(value);
					break;
				case 2:
					Reward_Funds = Int32.Parse(value);
					break;
				case 3:
					break;
				case 4:
					Rank = Int32.Parse(value);
					break;
				case 5:
					Type = (Type)Enum.Parse(typeof(Type), value);
					break;
				case 6:
					Method = (Method)Enum.Parse(typeof(Method), value);
					break;
				case 7:
					SetGoal(value.Split('%'));
					break;
				case 8:
					SetGoal(value.Split('%'));
					break;
				case 9:
					SetGoal(value.Split('%'));
					break;
				case 10:
					Required = Boolean.Parse(value);
					break;
				case 11:
					Description_Key = Int32.Parse(value);
					break;
			}
		}

		void SetGoal(string[] split)
		{
			Goal goal = new Goal();

			goal.Component = (Component)Enum.Parse(typeof(Component), split[0].ToString());
			goal.GoalAmount = Int32.Parse(split[1]);

			Goals.Add(goal);
		}
	}

	[Serializable]
	public class Goal
	{
		[SerializeField]
		public Component Component;
		[SerializeField]
		public int GoalAmount;
		[SerializeField]
		public int CurrentAmount;

		/// <summary>
		/// Only a matching component changes CurrentAmount. For example, INCREMENT with goal 10,
		/// current 8 and value 3 gives 11 and returns true.
		/// </summary>
		public bool Complete(Component component, Method method, int value)
		{
			if (component == Component)
			{
				if (method == Method.INCREMENT)
				{
					CurrentAmount += value;

					if (CurrentAmount >= GoalAmount)
					{
						return true;
					}
				}
				else if (method == Method.DECREMENT)
				{
					CurrentAmount -= value;

					if (CurrentAmount <= GoalAmount)
					{
						return true;
					}
				}
				else if (method == Method.COMPARE)
				{
					CurrentAmount = value;

					if (CurrentAmount == GoalAmount)
					{
						return true;
					}
				}
			}

			return false;
		}

		public bool IsComplete()
		{
			return CurrentAmount >= GoalAmount;
		}
	}
}

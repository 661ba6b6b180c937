using UnityEngine;

namespace Brivenex.City.Construction
{
	/// <summary>
	/// A timed build step: the section is applied once its time has run out.
	/// </summary>
	[System.Serializable]
	public class Action
	{
		[SerializeField]
		public Section Section;
		[SerializeField]
		public float time_Duration;

		public Action() { }
		public Action(Section section, float duration)
		{
			this.Section = section;
			this.time_Duration = duration;
		}

		public bool check_Complete(float deltaTime)
		{
			this.time_Duration -= deltaTime;
			return (this.time_Duration <= 0);
		}
	}
}

/*
 * Stores a countdown duration and an integer state, and check_Complete counts the duration down.
 */
using UnityEngine;

namespace Brivenex.BuildTeam
{
	[System.Serializable]
	public class BlockAction
	{
		[SerializeField]
		public float time_Duration;

		[SerializeField]
		public int BlockState;

		public BlockAction() { }
		public BlockAction(float duration, int state = 0) 
		{
			this.time_Duration = duration;
			this.BlockState = state;
		}

		public bool check_Complete(float timer)
		{
			// Each call shrinks the stored duration, so 1.0 with calls of 0.6 then 0.5 completes
			// on the second call.
			this.time_Duration -= timer;
			return (this.time_Duration <=  0);
		}

	}
}

/*
 * Lists nine directions; FORWARD is zero and NONE is last, with value eight.
 */
namespace Brivenex
{
	public enum Direction
	{
		FORWARD,
		RIGHT,
		BACKWARD,
		LEFT,
		UP,
		DOWN,
		OUTWARD,
		INWARD,
		NONE
	}
}

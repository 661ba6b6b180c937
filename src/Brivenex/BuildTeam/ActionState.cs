/*
 * Declares four action phases; NONE is zero, so it is the default.
 */
namespace Brivenex.BuildTeam
{
	public enum ActionState
	{
		NONE,
		BEGIN_ACTION,
		MOVE_TO,
		DO_ACTION
	}
}

namespace Brivenex.City.Agents
{
	/// <summary>
	/// The tool an item needs to be removed: CITY the hammer, TREE the axe, STONE the pickaxe.
	/// </summary>
	public enum Removal
	{
		NONE,
		CITY,
		TREE,
		STONE
	}
}

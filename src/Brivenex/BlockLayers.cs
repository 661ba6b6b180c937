namespace Brivenex
{
	/// <summary>
	/// Level indices of a design, as Design.GetBlockAt_WorldPoint takes them.
	/// </summary>
	public static class BlockLayers
	{
		public const int Primary = 0;
	}
}

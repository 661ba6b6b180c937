namespace Brivenex
{
	/// <summary>
	/// Unity layers of the sidewalk section objects.
	/// </summary>
	public enum GameLayer
	{
		SidewalkStrip = 19,
		SidewalkIntersection = 20
	}
}

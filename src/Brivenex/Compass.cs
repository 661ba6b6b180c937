namespace Brivenex
{
	/// <summary>
	/// The eight headings in 45 degree steps, clockwise from north-west (as Brivenexf.GetUnitDirection
	/// numbers them), and Top for work done from above.
	/// </summary>
	public enum Compass
	{
		NorthWest,
		North,
		NorthEast,
		East,
		SouthEast,
		South,
		SouthWest,
		West,
		Top
	}
}

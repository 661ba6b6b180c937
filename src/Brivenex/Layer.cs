namespace Brivenex
{
	/// <summary>
	/// Unity layer numbers by role. CONSTRUCT is the ghost layer of structures under construction.
	/// </summary>
	public enum Layer
	{
		CONSTRUCT = 29
	}
}

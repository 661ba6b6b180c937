namespace Brivenex
{
	/// <summary>
	/// There is one member per BrivenexActions category, in a different order, so never map
	/// between them by index.
	/// </summary>
	public enum InputMethod
	{
		MENU,
		SYSTEM,
		CAMERA,
		BUILDANAUT,
		VEHICLE,
		DESIGN,
		INTERFACE,
		SCANNER
	}
}

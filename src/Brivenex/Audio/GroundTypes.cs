/*
 * Declares eight ground kinds; Unknown is zero, so it is the default.
 */
namespace Brivenex.Audio
{
	public enum GroundTypes
	{
		Unknown,
		Dirt,
		Grass,
		Gravel,
		Pavement,
		Snow,
		Stone,
		Wood
	}
}

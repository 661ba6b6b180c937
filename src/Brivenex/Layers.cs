namespace Brivenex
{
	/// <summary>
	/// Layer masks of the item library: design floors are ItemLibrary_Collider (26) and walls
	/// ItemLibrary_Ignore_Raycast (27). ToInt turns a one-layer mask back into its layer index.
	/// </summary>
	public static class Layers
	{
		public const int Ignore_Raycast = 1 << 2;
		public const int ItemLibrary_Collider = 1 << 26;
		public const int ItemLibrary_Ignore_Raycast = 1 << 27;
		public const int ItemLibrary_Mask = ItemLibrary_Collider | ItemLibrary_Ignore_Raycast;

		public static int ToInt(int mask)
		{
			for (int layer = 0; layer < 32; layer++)
			{
				if ((mask & (1 << layer)) != 0)
				{
					return layer;
				}
			}
			return 0;
		}
	}
}

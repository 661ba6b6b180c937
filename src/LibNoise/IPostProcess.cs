/*
 * Base step in a chain of post-processing passes over biome data and a height map; by default it
 * only forwards Process to the Input step, if one is set.
 */
namespace LibNoise
{
	public class IPostProcess
	{
		public IPostProcess Input;

		public IPostProcess()
		{
		}

		public virtual void Process(BiomeData Biomes, TerrainEngine.HeightMapContainer Container)
		{
			if (Input != null)
			{
				Input.Process(Biomes, Container);
			}
		}
	}
}

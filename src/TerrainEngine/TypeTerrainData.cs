/*
 * A TerrainDatas subclass whose Clear does nothing.
 */
namespace TerrainEngine
{
	public class TypeTerrainData : TerrainDatas
	{
		public TypeTerrainData()
		{

		}

		public override void Clear()
		{
		}
	}

}

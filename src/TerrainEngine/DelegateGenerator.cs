/*
 * Generator that hands OnGenerate to a delegate and reports a settable generator type, TERRAIN by
 * default.
 */
using System;
using System.Xml.Serialization;

namespace TerrainEngine
{
    /// <summary>
    /// Generator wrapping a processor's own Generate method.
    /// </summary>
    [Serializable]
    public class DelegateGenerator : IWorldGenerator
    {
        /// <summary>
        /// The delegate is kept out of XML and binary serialization, so a deserialized instance has
        /// none until one is assigned.
        /// </summary>
        [XmlIgnore, NonSerialized]
        public GenerateDelegate Generate;
        public GeneratorTypes GeneratorType = GeneratorTypes.TERRAIN;

        public DelegateGenerator()
        {
        }

        public DelegateGenerator(GenerateDelegate Generate)
        {
            this.Generate = Generate;
        }

        public override GeneratorTypes GetGeneratorType()
        {
            return GeneratorType;
        }

        public override bool OnGenerate(ActionThread Thread, IWorldGenerator Parent, TerrainBlockServer BlockServer, TerrainDatas Block, BiomeData Data, int ChunkId, int ChunkX, int ChunkZ)
        {
            // With no delegate the step counts as succeeded.
            return Generate == null || Generate(Thread, Parent, BlockServer, Block, Data, ChunkId, ChunkX, ChunkZ);
        }
    }
}

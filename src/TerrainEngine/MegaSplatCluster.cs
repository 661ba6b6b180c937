/*
 * Turns a noise value sampled at a position into an entry of the Indexes table, returned as a 0 to
 * 1 float. Init must run first: it builds Module from Type and the noise settings and caches the
 * table length that GenerateColor scales by. A Type matching no case leaves Module unchanged.
 */
using UnityEngine;
using LibNoise;
namespace TerrainEngine
{
    /// <summary>
    /// Mega splat cluster. Works with the MegaSplat terrain layering method
    /// </summary>
    public class MegaSplatCluster : IColorGenerator
    {
        public override void Init(IVoxelPalette Palette)
        {
            switch (Type)
            {
                // FASTPERLIN and PERLIN build the same Perlin module with identical settings.
                case NoiseTypes.FASTPERLIN:
                    Module = new Perlin();
                    ((Perlin)Module).Seed = Seed;
                    ((Perlin)Module).Frequency = Frequency;
                    ((Perlin)Module).Lacunarity = Lacunarity;
                    ((Perlin)Module).OctaveCount = Octaves;
                    ((Perlin)Module).NoiseQuality = Quality;
                    break;

                case NoiseTypes.FRACTAL:
                    Module = new FastRidgedMultifractal();
                    ((FastRidgedMultifractal)Module).Seed = Seed;
                    ((FastRidgedMultifractal)Module).Frequency = Frequency;
                    ((FastRidgedMultifractal)Module).Lacunarity = Lacunarity;
                    ((FastRidgedMultifractal)Module).OctaveCount = Octaves;
                    ((FastRidgedMultifractal)Module).NoiseQuality = Quality;
                    break;
                case NoiseTypes.PERLIN:
                    Module = new Perlin();
                    ((Perlin)Module).Seed = Seed;
                    ((Perlin)Module).Frequency = Frequency;
                    ((Perlin)Module).Lacunarity = Lacunarity;
                    ((Perlin)Module).OctaveCount = Octaves;
                    ((Perlin)Module).NoiseQuality = Quality;
                    break;
            }
            // Cached once; a different Indexes array is only taken into account after Init runs
            // again.
            Lenght = Indexes.Length;
        }
        public override float GenerateColor(float vx, float vy, float vz)
        {
            // Shifts noise from about -1..1 to 0..1 and scales by the table length, e.g. length 4
            // and noise 0.3 give (1.3)*0.5*4 = 2.6, truncated to 2. Use2DNoise ignores vy.
            var Value = (int)(((Use2DNoise ? Module.GetValue(vx, vz) : Module.GetValue(vx, vy, vz)) + 1) * 0.5 * Lenght);
            // Clamping keeps noise outside -1..1 inside the table bounds.
            if (Value < 0) Value = 0;
            if (Value > Lenght - 1) Value = Lenght - 1; 
            // Dividing by 255 maps table entries of 0..255 onto 0..1.
            return (float)(Indexes[Value]) / 255;
        }

        public enum NoiseTypes
        {
            PERLIN = 0,
            FASTPERLIN = 1,
            FRACTAL = 2,
        }
        public int[] Indexes;
        private int Lenght;
        #region Module
        public  NoiseTypes Type;
        public bool Use2DNoise = false;
        public  int Seed = 0;
        public IModule Module = null;
        public double Frequency = 1.0;
        public int Octaves = 1;
        public double Lacunarity = 1.0;
        public NoiseQuality Quality = NoiseQuality.Standard;
        #endregion
    }
}

/*
 * Simulates water and sediment flowing downhill over a height map for a fixed number of passes.
 * Every rain_freq passes rain_map is added to the water layer. Each interior cell then spreads its
 * water and carried sediment over its lower four neighbours, weighted by drop, and the moving
 * water picks up terrain at each receiving cell. The sweep writes only into the scratch maps d, d2
 * and f2, which are applied after it, so every cell reads the same state. Vaporization and
 * sediment settling then close the pass.
 */
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using TerrainEngine;

namespace LibNoise
{
    /// <summary>
    /// Test shreds of code
    /// </summary>
    public class Erode3PostProcess : IPostProcess
    {
        /// <summary>
        /// Added to the water layer on every rain pass.
        /// </summary>
        public HeightMapContainer rain_map;
        public float vaporization;
        /// <summary>
        /// Rain falls on passes where k is a multiple of this value, so 1 means rain every pass; it
        /// must be nonzero, because k % 0 throws.
        /// </summary>
        public int rain_freq;
        public int iterations;

        public Erode3PostProcess()
            : base()
        { 

        }

        public override void Process(BiomeData Biomes, HeightMapContainer Container)
        {
            base.Process(Biomes, Container);

            HeightMapContainer rain = rain_map.copy().Multiply(0.5f);
            HeightMapContainer d = new HeightMapContainer(Container.width, Container.height).Fill(0f);
            HeightMapContainer water = new HeightMapContainer(Container.width, Container.height).Fill(0f);
            HeightMapContainer f2 = new HeightMapContainer(Container.width, Container.height).Fill(0f);
            HeightMapContainer sediment = new HeightMapContainer(Container.width, Container.height).Fill(0f);
            HeightMapContainer d2 = new HeightMapContainer(Container.width, Container.height).Fill(0f);
            for (int k = 0; k < iterations; k++)
            {
                if ((k % rain_freq) == 0)
                {
                    water.ContainerAdd(rain_map);
                }

                // Edge rows and columns are skipped as sources so the four neighbour reads stay
                // inside the map, but they can still receive water, sediment and terrain changes.
                for (float i = 1f; i < Container.height - 1f; i++)
                {
                    for (float j = 1f; j < Container.width - 1f; j++)
                    {
                        // The centre surface is terrain plus water, while each neighbour surface
                        // also counts its sediment.
                        float h1 = Container.Get((int)j, (int)i) + water.Get((int)j, (int)i);
                        float h2 = Container.Get((int)j, (int)i + 1) + water.Get((int)j, (int)i + 1) + sediment.Get((int)j, (int)i + 1);
                        float h3 = Container.Get((int)j - 1, (int)i) + water.Get((int)j - 1, (int)i) + sediment.Get((int)j - 1, (int)i);
                        float h4 = Container.Get((int)j + 1, (int)i) + water.Get((int)j + 1, (int)i) + sediment.Get((int)j + 1, (int)i);
                        float h5 = Container.Get((int)j, (int)i - 1) + water.Get((int)j, (int)i - 1) + sediment.Get((int)j, (int)i - 1);

                        float f1 = h1 - h2;
                        float f1_2 = h1 - h3;
                        float f1_3 = h1 - h4;
                        float f1_4 = h1 - h5;
                        float total = 0f;
                        float totall = 0f;
                        // Starts at 1, so the average below divides the summed lower-neighbour
                        // surfaces by their count plus one; a value still at 1 after the checks
                        // means no neighbour is lower.
                        int flux_count = 1;

                        if (f1 > 0f)
                        {
                            totall += f1;
                            total += h2;
                            flux_count++;
                        }

                        if (f1_2 > 0f)
                        {
                            totall += f1_2;
                            total += h3;
                            flux_count++;
                        }

                        if (f1_3 > 0f)
                        {
                            totall += f1_3;
                            total += h4;
                            flux_count++;
                        }

                        if (f1_4 > 0f)
                        {
                            totall += f1_4;
                            total += h5;
                            flux_count++;
                        }

                        if (flux_count == 1)
                        {
                            // No flux
                            continue;
                        }

                        float average = total / (float)flux_count;

                        // This caps the move at the water the cell holds. Example: h1 1.0 with one
                        // lower neighbour at 0.6 gives average 0.6 / 2 = 0.3, so up to 0.7 water
                        // leaves.
                        float total_flux = Mathf.Min(water.Get((int)j, (int)i), (h1 - average));
                        d2.Set((int)j, (int)i, d2.Get((int)j, (int)i) - total_flux);

                        // Each lower neighbour gets its drop times this, so the shares add up to
                        // total_flux and water is conserved across the move.
                        float tescale = total_flux / totall;

                        float old_sediment = sediment.Get((int)j, (int)i);
                        // All of the cell's sediment leaves, even when total_flux is zero, and
                        // scale splits it over the lower neighbours by drop.
                        f2.Set((int)j, (int)i, f2.Get((int)j, (int)i) - old_sediment);
                        float scale = old_sediment / totall;

                        float capacity;
                        if (f1 > 0f)
                        {
                            d2.Set((int)j, (int)i + 1, d2.Get((int)j, (int)i + 1) + f1 * tescale);
                            // This is terrain picked up at the receiving cell: it is taken from
                            // that cell's terrain through d and added to its sediment through f2,
                            // scaled by both the drop and the water moved.
                            capacity = 10f * f1 * total_flux;
                            f2.Set((int)j, (int)i + 1, f2.Get((int)j, (int)i + 1) + f1 * scale + capacity);
                            d.Set((int)j, (int)i + 1, d.Get((int)j, (int)i + 1) - capacity);
                        }

                        if (f1_2 > 0f)
                        {
                            d2.Set((int)j - 1, (int)i, d2.Get((int)j - 1, (int)i) + f1_2 * tescale);
                            capacity = 10f * f1_2 * total_flux;
                            f2.Set((int)j - 1, (int)i, f2.Get((int)j - 1, (int)i) + f1_2 * scale + capacity);
                            d.Set((int)j - 1, (int)i, d.Get((int)j - 1, (int)i) - capacity);
                        }

                        if (f1_3 > 0f)
                        {
                            d2.Set((int)j + 1, (int)i, d2.Get((int)j + 1, (int)i) + f1_3 * tescale);
                            capacity = 10f * f1_3 * total_flux;
                            f2.Set((int)j + 1, (int)i, f2.Get((int)j + 1, (int)i) + f1_3 * scale + capacity);
                            d.Set((int)j + 1, (int)i, d.Get((int)j + 1, (int)i) - capacity);
                        }

                        if (f1_4 > 0f)
                        {
                            d2.Set((int)j, (int)i - 1, d2.Get((int)j, (int)i - 1) + f1_4 * tescale);
                            capacity = 10f * f1_4 * total_flux;
                            f2.Set((int)j, (int)i - 1, f2.Get((int)j, (int)i - 1) + f1_4 * scale + capacity);
                            d.Set((int)j, (int)i - 1, d.Get((int)j, (int)i - 1) - capacity);
                        }
                    }
                }

                // The scratch maps are applied only after the sweep, so the result does not depend
                // on the order in which cells are visited.
                water.ContainerAdd(d2);
                sediment.ContainerAdd(f2);
                Container.ContainerAdd(d);

                // Vaporization is taken off the water layer before the settling step compares
                // sediment with water.
                water.AddClip(-vaporization);
                // f2 is reused as scratch here: sediment above the water, clipped at 0, is the
                // amount moved from sediment back onto terrain, which leaves their sum unchanged.
                f2 = sediment.copy().ContainerSubtract(water).AddClip(0f);

                sediment.ContainerSubtract(f2);
                Container.ContainerAdd(f2);

                // Each pass accumulates into the scratch maps from zero, so they have to be
                // cleared here.
                d2.Fill(0f);
                d.Fill(0f);
                f2.Fill(0f);
            }
        }
    }
}

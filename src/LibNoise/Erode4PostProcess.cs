/*
 * Runs a simpler rain-and-runoff erosion on a height map that has no sediment layer. On rain
 * passes each cell gets water equal to its own height times rain_amount, so higher ground receives
 * more. Each interior cell passes water to its lower four neighbours in proportion to their drops,
 * and every receiving cell loses terrain equal to a tenth of the water it gains. Moves collect in
 * d and d2 and are applied after the sweep. Half of the water removed by vaporization, and half of
 * the water left at the end, is added to the terrain.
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
    public class Erode4PostProcess : IPostProcess
    {
        public float rain_amount;
        public float vaporization;
        public int rain_freq;
        public int iterations;

        public Erode4PostProcess()
            : base()
        { 

        }

        public override void Process(BiomeData Biomes, HeightMapContainer Container)
        {
            base.Process(Biomes, Container);

            HeightMapContainer water = new HeightMapContainer(Container.width, Container.height).Fill(0f);
            HeightMapContainer d = new HeightMapContainer(Container.width, Container.height).Fill(0f);
            HeightMapContainer d2 = new HeightMapContainer(Container.width, Container.height).Fill(0f);

            for (int k = 0; k < iterations; k++)
            {
                // rain_freq must be nonzero, because k % 0 throws.
                if ((k % rain_freq) == 0)
                {
                    water.ContainerAdd( Container.copy().Multiply(rain_amount) );
                }

                for(float i=1f;i<Container.height-1f;i++)
			    {
				    for(float j=1f;j<Container.width-1f;j++)
				    {
					    float h1 = Container.Get((int)j, (int)i) + water.Get((int)j, (int)i);
					    float h2 = Container.Get((int)j, (int)i+1) + water.Get((int)j, (int)i+1);
					    float h3 = Container.Get((int)j-1, (int)i) + water.Get((int)j-1, (int)i);
					    float h4 = Container.Get((int)j+1, (int)i) + water.Get((int)j+1, (int)i);
					    float h5 = Container.Get((int)j, (int)i-1) + water.Get((int)j, (int)i-1);
					
					    float f1 = h1-h2;
					    float f1_2 = h1-h3;
					    float f1_3 = h1-h4;
					    float f1_4 = h1-h5;
					    float total = 0f;
					    float totall = 0f;
					    int flux_count = 1;
					
					    if(f1 > 0f)
					    {
						    totall += f1;
						    total += h2;
						    flux_count++;
					    }
					
					    if(f1_2 > 0f)
					    {
						    totall += f1_2;
						    total += h3;
						    flux_count++;
					    }
					
					    if(f1_3 > 0f)
					    {
						    totall += f1_3;
						    total += h4;
						    flux_count++;
					    }
					
					    if(f1_4 > 0f)
					    {
						    totall += f1_4;
						    total += h5;
						    flux_count++;
					    }
					
					    if(flux_count == 1)
					    {
						    continue;
					    }
					
					    float average = total / (float)flux_count;
					
					    // Example: h1 0.8 with lower neighbours at 0.5 and 0.3 gives average 0.8 /
					    // 3 ≈ 0.27, so up to 0.53 water leaves, split 0.3 : 0.5 between them.
					    float total_flux = Mathf.Min(water.Get((int)j, (int)i), (h1 - average));
					    d.Set((int)j, (int)i, d.Get((int)j, (int)i) - total_flux);
					
					    float tescale = total_flux / totall;
					
					    float capacity;
					    if(f1 > 0f)
					    {
						    capacity = f1 * tescale;
						    d.Set((int)j, (int)i+1, d.Get((int)j, (int)i+1) + capacity);
						    // The receiver's terrain drops by a tenth of the water it gains, and
						    // this material is not stored in any other map.
						    d2.Set((int)j, (int)i+1, d2.Get((int)j, (int)i+1) - capacity * 0.1f);
					    }
					
					    if(f1_2 > 0f)
					    {
						    capacity = f1_2 * tescale;
						    d.Set((int)j-1, (int)i, d.Get((int)j-1, (int)i) + capacity);
						    d2.Set((int)j-1, (int)i, d2.Get((int)j-1, (int)i) - capacity * 0.1f);
					    }
					
					    if(f1_3 > 0f)
					    {
						    capacity = f1_3 * tescale;
						    d.Set((int)j+1, (int)i, d.Get((int)j+1, (int)i) + capacity);
						    d2.Set((int)j+1, (int)i, d2.Get((int)j+1, (int)i) - capacity * 0.1f);
					    }
					
					    if(f1_4 > 0f)
					    {
						    capacity = f1_4 * tescale;
						    d.Set((int)j, (int)i-1, d.Get((int)j, (int)i-1) + capacity);
						    d2.Set((int)j, (int)i-1, d2.Get((int)j, (int)i-1) - capacity * 0.1f);
					    }
				    }
			    }

                water.ContainerAdd(d);
                d.Fill(0f);
                Container.ContainerAdd(d2);
                d2.Fill(0f);

                // The copy is taken before AddClip changes water in place, so the subtraction
                // gives the water that vaporization removed, and half of that goes onto the
                // terrain.
                Container.ContainerAdd( water.copy().ContainerSubtract( water.AddClip(-vaporization) ).Multiply(0.5f) );
            }

            // After the last pass, half of the remaining water is added to the terrain.
            Container.ContainerAdd( water.Multiply(0.5f) );
        }
    }
}

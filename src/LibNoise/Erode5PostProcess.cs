/*
 * Erodes a height map with rain, dissolved material and runoff that wraps around the map edges.
 * Every ipr passes rain is added. Each pass then moves erosion_water times the water from the
 * terrain into the carried layer f. Water next flows from every cell to its lower four neighbours,
 * and edge neighbours are read and written with wrap-around so the map acts as a torus. Finally
 * the water is scaled by evaporation, and any carried material beyond what the water can hold is
 * put back on the terrain.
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
    public class Erode5PostProcess : IPostProcess
    {
        public HeightMapContainer rain;
        public float erosion_water;
        public float erosion_flow;
        public float evaporation;
        public float water_threshold;
        public float solulibility;
        public int ipr;
        public int iterations;

        public Erode5PostProcess()
            : base()
        { 

        }

        public override void Process(BiomeData Biomes, HeightMapContainer Container)
        {
            base.Process(Biomes, Container);

            HeightMapContainer water = new HeightMapContainer(Container.width, Container.height);
            HeightMapContainer d = new HeightMapContainer(Container.width, Container.height);
            HeightMapContainer f = new HeightMapContainer(Container.width, Container.height);
            HeightMapContainer d2 = new HeightMapContainer(Container.width, Container.height);

            for (int k = 0; k < iterations; k++)
            {
                // ipr must be nonzero, because k % 0 throws.
                if ((k % ipr) == 0)
                {
                    water.ContainerAdd(rain);
                }

                // The same amount is taken from the terrain and added to f, so terrain plus f
                // stays unchanged by this step.
                Container.ContainerSubtract( water.copy().Multiply(erosion_water) );
                f.ContainerAdd(water.copy().Multiply(erosion_water));

			    for(int i=0; i<Container.height; i++)
			    {
				    for(int j=0; j<Container.width; j++)
				    {
					    // Heights count terrain, water and carried material, for the centre and
					    // for each neighbour alike.
					    float h1 = Container.Get((int)j, (int)i) + water.Get((int)j, (int)i) + f.Get((int)j, (int)i);
					    float h2 = Container.GetWrap((int)j, (int)i+1) + water.GetWrap((int)j, (int)i+1) + f.GetWrap((int)j, (int)i+1);
					    float h3 = Container.GetWrap((int)j-1, (int)i) + water.GetWrap((int)j-1, (int)i) + f.GetWrap((int)j-1, (int)i);
					    float h4 = Container.GetWrap((int)j+1, (int)i) + water.GetWrap((int)j+1, (int)i) + f.GetWrap((int)j+1, (int)i);
					    float h5 = Container.GetWrap((int)j, (int)i-1) + water.GetWrap((int)j, (int)i-1) + f.GetWrap((int)j, (int)i-1);
					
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
						    // No flux
						    continue;
					    }
					
					    float average = total / (float)flux_count;
					
					    // The move is capped by the cell's own water, and the shares below are
					    // drop times scale, so they sum to total_water; only water moves here,
					    // while f stays in place.
					    float total_water = Mathf.Min(water.Get((int)j, (int)i), (h1 - average));
					    d.Set((int)j, (int)i, d.Get((int)j, (int)i) - total_water);
					
					    float scale = total_water / totall;
					
					    if(f1 > 0)
					    {
						    d.SetWrap((int)j, (int)i+1, d.GetWrap((int)j, (int)i+1) + f1 * scale);
					    }
					
					    if(f1_2 > 0)
					    {
						    d.SetWrap((int)j-1, (int)i, d.GetWrap((int)j-1, (int)i) + f1_2 * scale);
					    }
					
					    if(f1_3 > 0)
					    {
						    d.SetWrap((int)j+1, (int)i, d.GetWrap((int)j+1, (int)i) + f1_3 * scale);
					    }
					
					    if(f1_4 > 0)
					    {
						    d.SetWrap((int)j, (int)i-1, d.GetWrap((int)j, (int)i-1) + f1_4 * scale);
					    }

				    }
			    }

                water.ContainerAdd(d);
                f.ContainerAdd(d2);
                d.Fill(0f);
                d2.Fill(0f);
                // This multiplies rather than subtracts, so evaporation is the fraction of water
                // kept each pass; for example, 0.9 keeps 90 percent.
                water.Multiply(evaporation);

                for (int i = 0; i < Container.height; i++)
                {
                    for (int j = 0; j < Container.width; j++)
                    {
                        // Example: f 0.05, water 0.2 and solulibility 0.1 give 0.05 - 0.02 = 0.03
                        // deposited on the terrain, leaving f at the 0.02 the water can hold.
                        float wat = f.Get(j, i) - ( water.Get(j, i) * solulibility );
                        if (wat > 0f)
                        {
                            f.Set(j, i, f.Get(j, i) - wat);

                            Container.Set(j, i, Container.Get(j, i) + wat);
                        }
                    }
                }
            }
        }
    }
}

/*
 * Erodes a height map by moving a water layer between cells over a fixed number of sweeps. Every
 * rain_freq sweeps, starting at sweep 0, the terrain drops by half of rain_map and the water layer
 * rises by all of it. Each interior cell sends water to whichever of its four edge neighbours has
 * a lower terrain-plus-water level, and all moves are applied together after the sweep. After each
 * sweep, half the water difference made by AddClip goes back to the terrain. Once all sweeps end,
 * half of the remaining water is added as well.
 */
using UnityEngine;

namespace LibNoise
{
public class Erode2PostProcess : LibNoise.IPostProcess
{
	public TerrainEngine.HeightMapContainer rain_map;
	public float vaporization;
	public int rain_freq;
	public int iterations;

	public Erode2PostProcess ()
	{
	}

	public override void Process (BiomeData Biomes, TerrainEngine.HeightMapContainer Container)
	{
		base.Process (Biomes, Container);

		TerrainEngine.HeightMapContainer water = new TerrainEngine.HeightMapContainer(Container.width, Container.height).Fill(0f);

		TerrainEngine.HeightMapContainer rain = this.rain_map.copy ().Multiply (0.5f);

		TerrainEngine.HeightMapContainer sediment = new TerrainEngine.HeightMapContainer (Container.width, Container.height).Fill (0f);

		for (int it = 0; it < iterations; it++) {

			if(it % rain_freq == 0){
				Container.ContainerSubtract(rain);
				water.ContainerAdd(rain_map);
			}

			for (int y = 1; y< Container.height-1; y++) {
				for (int x = 1; x< Container.width-1; x++) {
					// Levels include water, so a cell with a deep pool can flow toward a neighbour
					// whose ground is higher than its own.
					float height = Container.Get (x, y) + water.Get (x, y);
					float height_up    = Container.Get (x, y+1) + water.Get (x, y+1);
					float height_left  = Container.Get (x-1, y) + water.Get (x-1, y);
					float height_right = Container.Get (x+1, y) + water.Get (x+1, y);
					float height_down  = Container.Get (x, y-1) + water.Get (x, y-1);

					float d_up    = height - height_up;
					float d_left  = height - height_left;
					float d_right = height - height_right;
					float d_down  = height - height_down;

					float d_sum = 0f;
					float h_sum = 0f;
					// This cell counts in the divisor but not in h_sum: with one lower neighbour
					// at 4 below a level of 10, h_average is 2 and the outflow cap is 8.
					int   h_num = 1;

					if(d_up > 0f){
						d_sum += d_up;
						h_sum += height_up; ++h_num;
					}
					if(d_left > 0f){
						d_sum += d_left;
						h_sum += height_left; ++h_num;
					}
					if(d_right > 0f){
						d_sum += d_right;
						h_sum += height_right; ++h_num;
					}
					if(d_down > 0f){
						d_sum += d_down;
						h_sum += height_down; ++h_num;
					}

					if (h_num == 1){
						continue;
					}

					var h_average = h_sum / h_num;

					var w = Mathf.Min(water.Get(x, y), height - h_average);

					sediment.Set (x, y, sediment.Get (x, y)-w);

					// Shares proportional to each drop add up to w, so the water grid loses
					// nothing in the move; d_sum is positive because at least one drop was.
					var w_sed = w/d_sum;

					if (d_up > 0f){
						sediment.Set (x, y+1, sediment.Get (x, y+1) + d_up * w_sed);
					}

					if (d_left > 0f){
						sediment.Set (x-1, y, sediment.Get (x-1, y) + d_left * w_sed);
					}

					if (d_right > 0f){
						sediment.Set (x+1, y, sediment.Get (x+1, y) + d_right * w_sed);
					}

					if (d_down > 0f){
						sediment.Set (x, y-1, sediment.Get (x, y-1) + d_down * w_sed);
					}
				}
			}

			water.ContainerAdd(sediment);
			sediment.Fill(0f);

			Container.ContainerAdd(water.copy().ContainerSubtract(water.AddClip(-vaporization)).Multiply(0.5f));

		}
		
		// Folds the water left after the last sweep back into the terrain at half weight.
		Container.ContainerAdd(water.Multiply(0.5f));
	}
}
}

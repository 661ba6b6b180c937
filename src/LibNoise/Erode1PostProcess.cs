/*
 * Simulates water moving over a height map for a set number of sweeps. On each rain step the
 * terrain is lowered by half of rain_map and the water layer gains all of it. In each sweep, every
 * interior cell compares its terrain-plus-water level with its eight neighbours and sends water to
 * the lower ones. These moves are gathered in a separate grid and applied only after the sweep.
 * The terrain then gets back half the difference between the water layer before and after
 * AddClip(-vaporization).
 */
using UnityEngine;

namespace LibNoise
{
public class Erode1PostProcess : LibNoise.IPostProcess
{
	/// <summary>
	/// Rain per cell: on each rain step the water layer gains the full amount and the terrain loses
	/// half of it.
	/// </summary>
	public TerrainEngine.HeightMapContainer rain_map;
	public float vaporization;
	/// <summary>
	/// Rain falls at sweep 0 and every rain_freq-th sweep after that; a value of 0 makes the int
	/// modulo throw DivideByZeroException.
	/// </summary>
	public int rain_freq;
	public int iterations;

	public Erode1PostProcess ()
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
			
			// Border rows and columns are skipped as sources so all eight neighbour reads stay in
			// bounds; border cells can still receive water.
			for (int y = 1; y< Container.height-1; y++) {
				for (int x = 1; x< Container.width-1; x++) {
					float height = Container.Get (x, y) + water.Get (x, y);
					float height_up    = Container.Get (x, y+1) + water.Get (x, y+1);
					float height_left  = Container.Get (x-1, y) + water.Get (x-1, y);
					float height_right = Container.Get (x+1, y) + water.Get (x+1, y);
					float height_down  = Container.Get (x, y-1) + water.Get (x, y-1);
					float height_downleft  	 = Container.Get (x-1, y+1) + water.Get (x-1, y+1);
					float height_downright 	 = Container.Get (x+1, y+1) + water.Get (x+1, y+1);
					float height_upleft  	 = Container.Get (x-1, y-1) + water.Get (x-1, y-1);
					float height_upright 	 = Container.Get (x+1, y-1) + water.Get (x+1, y-1);

					float d_up    = height - height_up;
					float d_left  = height - height_left;
					float d_right = height - height_right;
					float d_down  = height - height_down;
					float d_downleft  	   = height - height_downleft;
					float d_downright 	   = height - height_downright;
					float d_upleft  	   = height - height_upleft;
					float d_upright 	   = height - height_upright;

					float d_sum = 0f;
					float h_sum = 0f;
					// h_num starts at 1 although h_sum leaves out this cell's own level, so the
					// divisor is the number of lower neighbours plus one.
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
					if(d_downleft > 0f){
						d_sum += d_downleft;
						h_sum += height_downleft; ++h_num;
					}
					if(d_downright > 0f){
						d_sum += d_downright;
						h_sum += height_downright; ++h_num;
					}
					if(d_upleft > 0f){
						d_sum += d_upleft;
						h_sum += height_upleft; ++h_num;
					}
					if(d_upright > 0f){
						d_sum += d_upright;
						h_sum += height_upright; ++h_num;
					}

					// No neighbour is lower, so no water leaves this cell.
					if (h_num == 1){
						continue;
					}

					var h_average = h_sum / h_num;

					// Outflow is capped by the water present and by how far the level stands above
					// h_average. Example: level 10 with lower neighbours at 8 and 6 gives d_sum 6,
					// h_average 14/3 ≈ 4.67 and a cap of ≈ 5.33; with 3 units of water, w is 3.
					var w = Mathf.Min(water.Get(x, y), height - h_average);

					sediment.Set (x, y, sediment.Get (x, y)-w);

					// d_sum is positive here because at least one drop was. Shares proportional to
					// each drop add up to w: in the example, w_sed is 0.5, sending 1 to the
					// neighbour at 8 and 2 to the one at 6.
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

					if (d_downleft > 0f){
						sediment.Set (x-1, y+1, sediment.Get (x-1, y+1) + d_downleft * w_sed);
					}

					if (d_downright > 0f){
						sediment.Set (x+1, y+1, sediment.Get (x+1, y+1) + d_downright * w_sed);
					}

					if (d_upleft > 0f){
						sediment.Set (x-1, y-1, sediment.Get (x-1, y-1) + d_upleft * w_sed);
					}

					if (d_upright > 0f){
						sediment.Set (x+1, y-1, sediment.Get (x+1, y-1) + d_upright * w_sed);
					}
				}
			}
			
			// Moves are applied only now, so every cell in the sweep read the same water levels;
			// the grid is then cleared so moves do not carry into the next sweep.
			water.ContainerAdd(sediment);
			sediment.Fill(0f);
			
			// copy() is evaluated before AddClip runs, so the subtraction compares the water as it
			// stood with the result of AddClip; half that difference is added to the terrain.
			Container.ContainerAdd(water.copy().ContainerSubtract(water.AddClip(-vaporization)).Multiply(0.5f));
		}
	}
}
}

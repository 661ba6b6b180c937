/*
 * Applies thermal erosion in place on a height map, using Get and Set over the interior cells.
 * Each cell finds its steepest lower four-neighbour. When that drop is at least talus, half of the
 * drop moves onto that neighbour, so steep steps collapse while gentle slopes are left alone.
 * Moves take effect at once, so the sweep order affects the result.
 */
using System.Xml.Serialization;
using UnityEngine;
using TerrainEngine;

namespace LibNoise
{
    /// <summary>
    /// Test shreds of code
    /// </summary>
    public class FastErodeThermalPostProcess : IPostProcess
    {
        public float talus;
        public int iterations;

        public FastErodeThermalPostProcess()
            : base()
        { 

        }

        public override void Process(BiomeData Biomes, HeightMapContainer Container)
        {
            base.Process(Biomes, Container);

            for (int i = 0; i < iterations; i++)
            {
                for (int rows = 1; rows < Container.height - 1; rows++)
                {
                    for (int columns = 1; columns < Container.width - 1; columns++)
                    {
                        float height = Container.Get(columns, rows);
                        float heightE = Container.Get(columns, rows + 1);
                        float heightN = Container.Get(columns - 1, rows);
                        float heightS = Container.Get(columns + 1, rows);
                        float heightW = Container.Get(columns, rows - 1);
                        float diffE = height - heightE;
                        float diffN = height - heightN;
                        float diffS = height - heightS;
                        float diffW = height - heightW;
                        int offset1 = 0;
                        // offset2 shifts the column and offset1 the row of the receiving cell;
                        // both stay 0 when no neighbour is lower.
                        int offset2 = 0;

                        float max = 0.0f;

                        if (diffE > max)
                        {
                            max = diffE;
                            offset2 = 0;
                            offset1 = 1;
                        }
                        if (diffN > max)
                        {
                            max = diffN;
                            offset2 = -1;
                            offset1 = 0;
                        }
                        if (diffS > max)
                        {
                            max = diffS;
                            offset2 = 1;
                            offset1 = 0;
                        }
                        if (diffW > max)
                        {
                            max = diffW;
                            offset2 = 0;
                            offset1 = -1;
                        }
                        // If we're not within scope, keep going!
                        if (max < talus)
                        {
                            continue;
                        }
                        // Example: a cell at 0.6 with its lowest neighbour at 0.2 and talus 0.3
                        // has a drop of 0.4, which passes the check, so 0.2 moves and both end at
                        // 0.4.
                        max = max * 0.5f;
                        Container.Set(columns, rows, Container.Get(columns, rows) - max);
                        Container.Set(columns + offset2, rows + offset1, Container.Get(columns + offset2, rows + offset1) + max);
                    }
                }
            }

        }
    }
}

/*
 * Smooths a square height map in place by moving material downhill in a flat, row-major height
 * array. For each interior cell it finds the steepest lower of its four neighbours. When that drop
 * does not exceed talus, half of the drop moves to that neighbour, which levels the pair. Changes
 * are written straight back, so cells visited later in a pass see earlier moves.
 */
using System.Xml.Serialization;
using UnityEngine;
using TerrainEngine;

namespace LibNoise
{
    /// <summary>
    /// Test shreds of code
    /// </summary>
    public class FastErodePostProcess : IPostProcess
    {
        public float talus;
        public int iterations;

        public FastErodePostProcess()
            : base()
        { 

        }

        public override void Process(BiomeData Biomes, HeightMapContainer Container)
        {
            base.Process(Biomes, Container);

            // Size serves as both dimensions and as the row stride, so the map is treated as
            // square.
            int size = Container.Size;
            int A = 0;
            for (int i = 0; i < iterations; i++)
            {
                for (int columns = 1; columns < size - 1; columns++)
                {
                    for (int rows = 1; rows < size - 1; rows++)
                    {
                        A = rows * size + columns;

                        float height = Container.Heights[A];
                        float heightE = Container.Heights[A + 1];
                        float heightN = Container.Heights[A - size];
                        float heightS = Container.Heights[A + size];
                        float heightW = Container.Heights[A - 1];
                        float diffE = height - heightE;
                        float diffN = height - heightN;
                        float diffS = height - heightS;
                        float diffW = height - heightW;
                        int offset1 = 0;
                        int offset2 = 0;

                        // Only a strictly larger drop replaces the current pick, so on ties the
                        // first of E, N, S and W wins; with no lower neighbour, max stays 0 and
                        // nothing moves.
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
                        if (max > talus)
                        {
                            continue;
                        }
                        // Example: a cell at 0.5 with its steepest neighbour at 0.3 and talus 0.25
                        // moves 0.1, leaving both at 0.4.
                        max = max * 0.5f;
                        Container.Heights[A] = Container.Heights[A] - max;
                        Container.Heights[A + offset2 * size + offset1] = Container.Heights[A + offset2 * size + offset1] + max;
                    }
                }
            }

        }
    }
}

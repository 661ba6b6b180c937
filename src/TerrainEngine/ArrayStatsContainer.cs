/*
 * Counts how many arrays of each type label and length have been reported, keeping one entry per
 * distinct pair. The list is locked during each add, so several threads can report at once. The
 * debug GUI reads Stats to build its array table.
 */
using System;

namespace TerrainEngine
{
    /// <summary>
    /// Container for debugging array stats
    /// </summary>
    public class ArrayStatsContainer
    {
        public FList<ArrayInfo> Stats = new FList<ArrayInfo>(32);
        public struct ArrayInfo
        {
            public string Type;
            public int Lenght;
            public int Count;
        }
        /// <summary>
        /// Add a new instance to informations, simple here to avoid adding functions on each array class
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="Lenght"></param>
        public void Add(string Type, int Lenght)
        {
            // Locking on the list serialises concurrent Add calls, so a search and the following
            // insert cannot interleave.
            lock (Stats)
            {
                // A linear search finds an existing pair; adding ("UV", 64) twice leaves a single
                // entry with Count 2.
                for (int i = Stats.Count - 1; i >= 0; i--)
                {
                    if (Stats.array[i].Lenght == Lenght && Stats.array[i].Type == Type)
                    {
                        Stats.array[i].Count++;
                        return;
                    }
                }
                ArrayInfo Info = new ArrayInfo();
                Info.Type = Type;
                Info.Lenght = Lenght;
                Info.Count = 1;
                Stats.Add(Info);
            }
        }
        public void Add<T>(string Type,T[] Array)
        {
            // A null array is ignored, so missing mesh channels are not counted.
            if (Array == null)
                return;
            Add(Type, Array.Length);
        }
        public void Add(IMeshData Data)
        {
            // Each mesh channel is recorded under a fixed label, grouped by its array length.
            Add("Vertices", Data.Vertices);
            Add("UV", Data.UVs);
            Add("Tangents", Data.Tangents);
            Add("Colors", Data.Colors);
            Add("Indices", Data.Indices);
            Add("Materials", Data.Materials);
        }
    }
}

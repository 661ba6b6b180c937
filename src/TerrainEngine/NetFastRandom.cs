namespace TerrainEngine
{
    /// <summary>
    /// Reseedable xorshift generator with the System.Random style calls. Reinitialise with the
    /// same seed gives the same sequence, so generation is repeatable per chunk.
    /// </summary>
    public class NetFastRandom
    {
        private uint x, y, z, w;

        public NetFastRandom()
        {
            Reinitialise(System.Environment.TickCount);
        }

        public void Reinitialise(int Seed)
        {
            ulong s = (ulong)(uint)Seed;
            x = Mix(ref s);
            y = Mix(ref s);
            z = Mix(ref s);
            w = Mix(ref s) | 1;
        }

        private static uint Mix(ref ulong s)
        {
            s += 0x9E3779B97F4A7C15UL;
            ulong r = (s ^ (s >> 30)) * 0xBF58476D1CE4E5B9UL;
            r = (r ^ (r >> 27)) * 0x94D049BB133111EBUL;
            return (uint)(r ^ (r >> 31));
        }

        private uint NextUInt()
        {
            uint t = x ^ (x << 11);
            x = y;
            y = z;
            z = w;
            return w = w ^ (w >> 19) ^ t ^ (t >> 8);
        }

        public int Next()
        {
            return (int)(NextUInt() & 0x7FFFFFFF);
        }

        /// <summary>
        /// Value in [0, Max); 0 when Max is not positive.
        /// </summary>
        public int Next(int Max)
        {
            return Max <= 0 ? 0 : (int)(NextDouble() * Max);
        }

        /// <summary>
        /// Value in [0, 1).
        /// </summary>
        public double NextDouble()
        {
            return NextUInt() * (1.0 / 4294967296.0);
        }
    }
}

namespace TerrainEngine
{
    /// <summary>
    /// Neighbour offsets of a voxel. The first six entries are the faces (x-, x+, top, bottom,
    /// z+, z-), then the 12 edge and 8 corner neighbours. facesEnum gives the face kind of each of
    /// the six face directions.
    /// </summary>
    public static class BlockHelper
    {
        public enum BlockFace : byte
        {
            Top = 0,
            Side = 1,
            Bottom = 2
        }

        public static readonly VectorI3[] direction = BuildDirections();

        public static readonly BlockFace[] facesEnum =
        {
            BlockFace.Side, BlockFace.Side, BlockFace.Top, BlockFace.Bottom, BlockFace.Side, BlockFace.Side
        };

        private static VectorI3[] BuildDirections()
        {
            VectorI3[] d = new VectorI3[26];
            d[0] = new VectorI3(-1, 0, 0);
            d[1] = new VectorI3(1, 0, 0);
            d[2] = new VectorI3(0, 1, 0);
            d[3] = new VectorI3(0, -1, 0);
            d[4] = new VectorI3(0, 0, 1);
            d[5] = new VectorI3(0, 0, -1);
            int n = 6;
            for (int x = -1; x <= 1; x++)
                for (int y = -1; y <= 1; y++)
                    for (int z = -1; z <= 1; z++)
                    {
                        int Axes = (x != 0 ? 1 : 0) + (y != 0 ? 1 : 0) + (z != 0 ? 1 : 0);
                        if (Axes >= 2)
                            d[n++] = new VectorI3(x, y, z);
                    }
            return d;
        }
    }
}

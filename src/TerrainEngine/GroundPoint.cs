namespace TerrainEngine
{
    /// <summary>
    /// A surface voxel found in a chunk column: local x and z, world-block y, and its voxel type.
    /// </summary>
    public struct GroundPoint
    {
        public byte x;
        public ushort y;
        public byte z;
        public byte Type;
    }
}

namespace TerrainEngine
{
    /// <summary>
    /// One voxel change as it is applied: the block and voxel, its chunk, the old and new type and
    /// volume, and the kind of edit.
    /// </summary>
    public struct VoxelFlush
    {
        public ITerrainBlock Block;
        public int ChunkId;
        public int x, y, z;
        public byte OldType;
        public byte NewType;
        public float OldVolume;
        public float NewVolume;
        public VoxelModificationType ModType;

        public void Init(ITerrainBlock Block, int ChunkId, int x, int y, int z, byte OldType, byte NewType, float OldVolume, float NewVolume, VoxelModificationType ModType)
        {
            this.Block = Block;
            this.ChunkId = ChunkId;
            this.x = x;
            this.y = y;
            this.z = z;
            this.OldType = OldType;
            this.NewType = NewType;
            this.OldVolume = OldVolume;
            this.NewVolume = NewVolume;
            this.ModType = ModType;
        }
    }
}

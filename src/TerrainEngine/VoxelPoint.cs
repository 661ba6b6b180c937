/*
 * Two edit records, each addressed by block id and block-local voxel. VoxelPoint carries type,
 * volume, kind of edit and a Network flag, while ComplexVoxelPoint carries only the type.
 */
namespace TerrainEngine
{
    /// <summary>
    /// One voxel edit in block-local coordinates.
    /// </summary>
    public struct VoxelPoint
    {
        public ushort BlockId;
        public int x, y, z;
        public byte Type;
        public float Volume;
        public VoxelModificationType ModType;
        /// <summary>
        /// Stored as given; the short constructor sets it to false.
        /// </summary>
        public bool Network;

        /// <summary>
        /// Short form: a non-zero Type gets volume 1 and type 0 gets volume 0, applied as
        /// SET_TYPE_SET_VOLUME; e.g. Type 5 gives volume 1.
        /// </summary>
        public VoxelPoint(ushort BlockId, int x, int y, int z, byte Type)
            : this(BlockId, x, y, z, Type, Type != 0 ? 1f : 0f, VoxelModificationType.SET_TYPE_SET_VOLUME, false)
        {
        }

        public VoxelPoint(ushort BlockId, int x, int y, int z, byte Type, float Volume, VoxelModificationType ModType, bool Network)
        {
            this.BlockId = BlockId;
            this.x = x;
            this.y = y;
            this.z = z;
            this.Type = Type;
            this.Volume = Volume;
            this.ModType = ModType;
            this.Network = Network;
        }
    }

    /// <summary>
    /// A generated voxel change: sets type and a full (or empty, for type 0) volume.
    /// </summary>
    public struct ComplexVoxelPoint
    {
        public ushort BlockId;
        public int x, y, z;
        public byte Type;

        public ComplexVoxelPoint(ushort BlockId, int x, int y, int z, byte Type)
        {
            this.BlockId = BlockId;
            this.x = x;
            this.y = y;
            this.z = z;
            this.Type = Type;
        }
    }
}

/*
 * Byte-sized terrain block state flags; each member uses one bit, so states combine.
 */
namespace TerrainEngine
{
    [System.Flags]
    public enum TerrainBlockStates : byte
    {
        NONE = 0,
        GENERATED = 1 << 0,
        LOADED = 1 << 1,
        VISIBLE = 1 << 2,
        CLOSED = 1 << 3
    }
}

namespace TerrainEngine
{
    /// <summary>
    /// Surface a decorator is placed on.
    /// </summary>
    public enum DecoratorSide : byte
    {
        TOP,
        BOTTOM
    }
}

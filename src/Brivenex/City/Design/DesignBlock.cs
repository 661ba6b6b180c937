namespace Brivenex.City.Design
{
    /// <summary>
    /// Shape code of a Block (Block.Value). A CORNER_n block is a triangle that leaves out one
    /// corner: CORNER_0 Vertex_2, CORNER_1 Vertex_3, CORNER_2 Vertex_0, CORNER_3 Vertex_1.
    /// VOID marks the border rows, which can never be built on.
    /// </summary>
    public enum DesignBlock
    {
        VOID = -1,
        CLEAR = 0,
        WALL = 1,
        CORNER_0 = 2,
        CORNER_1 = 3,
        CORNER_2 = 4,
        CORNER_3 = 5
    }
}

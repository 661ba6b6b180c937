/// <summary>
/// Which surface an object sits on: the top of the ground (TOP) or the underside of a ceiling
/// (BOTTOM). Le_Bas is the same side as BOTTOM.
/// </summary>
public enum HeightSides : byte
{
    TOP = 0,
    BOTTOM = 1,
    Le_Bas = BOTTOM
}

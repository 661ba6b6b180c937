/// <summary>
/// Which side of an object touches the terrain: its BOTTOM (Le_Bas) stands on the ground, its TOP
/// hangs from a ceiling. The generators' sides name the ground's faces, so a BOTTOM object grows
/// on the TOP face of the ground.
/// </summary>
public enum HeightSides : byte
{
    TOP = 0,
    BOTTOM = 1,
    Le_Bas = BOTTOM
}

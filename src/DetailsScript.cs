using TerrainEngine;

/// <summary>
/// Sub object that draws the detail mesh of one chunk and LOD. It fades in exactly like a grass
/// chunk, so it is a GrassScript under the details' own type.
/// </summary>
public class DetailsScript : GrassScript
{
}

using UnityEngine;

/// <summary>
/// Map colour of one biome. BiomeNameHash caches Name's hash for the per-pixel biome test.
/// </summary>
[System.Serializable]
public class BiomeColour
{
    public string Name;
    public Color Color = Color.white;
    public int BiomeNameHash;
}

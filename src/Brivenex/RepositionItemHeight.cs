/*
 * Halves the height limits of the noise objects in the assigned biome objects container. It is run
 * from an inspector button that also works in the editor. Each noise object's MinHeight above 100
 * and MaxHeight above 250 is divided by two and rounded.
 */
using UnityEngine;
using TerrainEngine;

namespace Brivenex
{
    public class RepositionItemHeight : MonoBehaviour
    {
        [InspectorButton ("Set Object Heights", isActiveInEditor = true)]
        public BiomeObjectsContainer BiomeObjectsContainer;

        public void SetObjectHeights ()
        {
            foreach (NoiseObjects noiseObjects in BiomeObjectsContainer.Objects.NoisesObjects)
            {
                foreach (NoiseObject noiseObject in noiseObjects.Objects)
                {
                    // Each press halves the value again while it stays above its limit. For
                    // example, a MinHeight of 400 becomes 200, then 100, and then stays at 100. A
                    // MinHeight of 101 gives 50.5, which RoundToInt takes to the even 50.
                    if (noiseObject.MinHeight > 100)
                    {
                        noiseObject.MinHeight = Mathf.RoundToInt (noiseObject.MinHeight / 2f);
                    }

                    if (noiseObject.MaxHeight > 250)
                    {
                        noiseObject.MaxHeight = Mathf.RoundToInt (noiseObject.MaxHeight / 2f);
                    }
                }
            }
        }
    }
}

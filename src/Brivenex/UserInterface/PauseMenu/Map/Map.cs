/*
 * Draws a top-down preview of the terrain around the player into a texture shown by the map
 * material. On start it takes the player transform and the terrain height map. UpdateTexture then
 * samples the generator's main noise on a grid centred on the player. Each sample is coloured as
 * water, as a matching biome or with a green fallback, and lower ground is darkened. The texture,
 * height buffer and biome buffer are created on the first drawing and reused. UpdateMap redraws
 * only when Scale changes or the player has moved farther than UpdateDistance since the last
 * drawing.
 */
namespace Brivenex.UserInterface.PauseMenu.Map
{
    using System;
    using System.Collections.Generic;

    using UnityEngine;

    using Brivenex.TerrainEngineExpanded;

    public class Map : Interface
    {
                            public AdvancedHeightMap HeightMap;
                            public Vector2 Size = new Vector2(100, 100);
                            public float Scale = 15f;

                            /// <summary>
                            /// Colours matched against the biomes reported for each sample. When
                            /// several match, the entry latest in the list wins.
                            /// </summary>
                            public List<BiomeColour> BiomeColours = new List<BiomeColour>();

                            /// <summary>
                            /// Set by UpdateTexture when the height map, its generator or the
                            /// generator's global noise is missing.
                            /// </summary>
                            public string ErrorMessage = String.Empty;

                            public Transform TargetTransform;

                            public Material Material;
                            public Texture2D PreviewTexture;
                            private BiomeData Biome;
                            public LibNoise.IModule Noises;
                            public VoxelTypeOuput VoxelOutput;

                            private Vector3 Position;
                            private Vector3 PreviousPosition;

                            private float PreviousScale;

                            private float[,] Heights;

                            /// <summary>
                            /// Distance in terrain units the player must move before UpdateMap
                            /// redraws. It is recomputed on each drawing.
                            /// </summary>
                            public float UpdateDistance;

        public Map() : base() { }




        private void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Makes each colour opaque and caches a hash of its name, which UpdateTexture looks up
            // in the sampled biome data.
            foreach (BiomeColour biome in BiomeColours)
            {
                biome.Color.a = 1.0f;
                biome.BiomeNameHash = biome.Name.GetHashCode();
            }

            TargetTransform = Player.Player.Instance.transform;
            HeightMap = TerrainEngineExpanded.Manager.Instance.AdvancedHeightMap;

            UpdateMap();
        }




        private void UpdateMap()
        {
            //NO PLAYER
            if (TargetTransform == null) { return; }

            //TERRAIN NOT READY
            if(TerrainManager.Instance == null || TerrainManager.Instance.isInited == false) { return; }

            //NO HEIGHTMAP
            if(HeightMap == null) { return; }



            // Converts the world position to terrain units so it matches the noise coordinates and
            // UpdateDistance.
            Position = TargetTransform.position / TerrainManager.Instance.Informations.Scale;

            // A scale change or a missing texture forces a redraw; otherwise only movement past
            // UpdateDistance does.
            if (Scale != PreviousScale || PreviewTexture == null)
            {
                PreviousScale = Scale;
                UpdateTexture();
            }
            else if(PreviewTexture != null && Vector3.Distance(PreviousPosition, Position) > UpdateDistance)
            {
                UpdateTexture();
            }
        }

        public void UpdateTexture()
        {
            if(HeightMap == null)
            {
                ErrorMessage = "No HeightMap";
                return;
            }
            else if(HeightMap.Gen == null)
            {
                ErrorMessage = "No Generator on HeightMap";
                return;
            }
            else if(HeightMap.Gen.GlobalNoises == null)
            {
                ErrorMessage = "No GlobalNoise on HeightMap Generator";
                return;
            }

            // The first drawing creates the texture, height buffer and biome buffer at Size. They
            // are reused afterwards, so a later change to Size does not resize them.
            if (PreviewTexture == null)
            {
                PreviewTexture = new Texture2D((int)Size.x, (int)Size.y);
                Material.SetTexture("_MainTex", PreviewTexture);

                Heights = new float[(int)Size.x, (int)Size.y];
                Biome = new BiomeData();
            }

            // The main noise and voxel output are fetched from the generator once and then kept.
            if (Noises == null) { HeightMap.Gen.GetMainNoises(ref Noises, ref VoxelOutput); }

            // The redraw distance grows with the sampled area. A 100-pixel texture at Scale 15
            // gives 1500 / 48 = 31.25, while Scale 1 gives 100 / 6, about 16.7, which is raised to
            // the 30 minimum.
            UpdateDistance = (PreviewTexture.width * Scale) / (3.0f + (Scale * 3.0f));
            if (UpdateDistance < 30) { UpdateDistance = 30f; }
            PreviousPosition = Position;

            double value;

            float lowestHeight = float.MaxValue;
            float highestHeight = float.MinValue;

            bool foundBiome = false;

            Vector3 noisePos;
            noisePos = new Vector3();

            for (int y = 0; y < PreviewTexture.width; y++)
            {
                // Samples are spaced Scale apart and centred on the player. With width 100 and
                // Scale 15, x runs from Position.x - 750 to Position.x + 735. The loop variable y
                // indexes texture columns and x indexes rows.
                noisePos.x = Position.x - ((PreviewTexture.width / 2) * Scale) + (y * Scale);

                for (int x = 0; x < PreviewTexture.height; x++)
                {
                    noisePos.z = Position.z - ((PreviewTexture.height / 2) * Scale) + (x * Scale);

                    // Biome data is collected only around this sample's GetValue call and cleared
                    // once the pixel is coloured.
                    Biome.Start();

                    value = Noises.GetValue(noisePos.x, noisePos.z, Biome);
                    Heights[y, x] = (float)value;

                    if (value < lowestHeight) { lowestHeight = (float)value; }
                    if (value > highestHeight) { highestHeight = (float)value; }

                    Biome.End();

                    foundBiome = false;

                    //water check
                    if (value <= 0)
                    {
                        // Samples at or below zero are drawn as water and skip the biome lookup.
                        PreviewTexture.SetPixel(y, x, Color.cyan);
                        foundBiome = true;
                    }
                    else
                    {
                        //biome
                        for (int i = BiomeColours.Count - 1; i >= 0; i--)
                        {
                            // The list is searched from the end, so a later BiomeColours entry
                            // takes priority.
                            if (Biome.Contains(BiomeColours[i].BiomeNameHash))
                            {
                                PreviewTexture.SetPixel(y, x, BiomeColours[i].Color);
                                foundBiome = true;
                                break;
                            }
                        }
                    }

                    //invalid default
                    if (foundBiome == false) { PreviewTexture.SetPixel(y, x, Color.green); }

                    Biome.CleanNoises();
                }
            }
            
            Color shade;
            shade = new Color();

            float shadeFactor = 0.0f;
            shade.a = 1.0f;

            // In the second pass, brightness scales from 0.5 at the lowest sample to 1.0 at the
            // highest, and a flat area gives 0.5 everywhere. The shade's alpha is 1, so each pixel
            // keeps its own alpha.
            float heightRange = highestHeight - lowestHeight;

            for (int y = 0; y < PreviewTexture.width; y++)
            {
                for(int x = 0; x < PreviewTexture.height; x++)
                {
                    shadeFactor = heightRange > 0 ? (Heights[y, x] - lowestHeight) / heightRange : 0.0f;

                    shade.r = shade.g = shade.b = 0.5f + (shadeFactor * 0.5f);

                    PreviewTexture.SetPixel(y, x, PreviewTexture.GetPixel(y, x) * shade);
                }
            }

            // Uploads all SetPixel changes to the GPU; without this the material keeps showing the
            // old image.
            PreviewTexture.Apply();
        }
    }
}

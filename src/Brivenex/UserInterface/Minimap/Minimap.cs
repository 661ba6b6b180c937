/*
 * Renders a top-down terrain preview around a target into a RawImage texture and handles zoom for
 * a simple and a complex minimap mode. In simple mode Update redraws when the zoom changes or the
 * target moves beyond UpdateDistance, sampling the height map's main noise per pixel, colouring by
 * water, biome or green, then shading by normalised height. In complex mode nothing is drawn here;
 * zoom raises static events that MinimapCamera follows, and closing options reapplies the mode.
 */
using Brivenex.UserInterface.Options;

namespace Brivenex.UserInterface.Minimap
{
    using System.Collections.Generic;
    using LibNoise;
    using UnityEngine;

    using UnityEngine.UI;

    public class Minimap : MonoBehaviour
    {
        /// <summary>
        /// Pixel size of the preview, read only when the texture is first created, so later changes
        /// do not resize it.
        /// </summary>
        public Vector2 Size = new Vector2(100, 100);
        /// <summary>
        /// Spacing between neighbouring samples in the same coordinates as Position, stepped by
        /// zoom and reset per mode.
        /// </summary>
        public float Scale = 25;
        public AdvancedHeightMap HeightMap;

        public Transform Target;

        public RawImage RawImage;
        public List<BiomeColour> BiomeColours = new List<BiomeColour>();

        public Texture2D PreviewTexture;
        public string ErrorMessage = string.Empty;

        BiomeData Biome;

        public IModule Noises;
        public VoxelTypeOuput VoxelOutput;
        Vector3 Position;
        Vector3 PreviousPosition;
        float PreviousScale;

        float[,] Heights;

        /// <summary>
        /// Distance Position must move before a redraw, recomputed by UpdateTexture from texture
        /// width and Scale.
        /// </summary>
        public float UpdateDistance = 0;

        public UIButton BTN_ZoomIn;
        public UIButton BTN_ZoomOut;

        public GameObject SimpleContainer;
        public GameObject ComplexContainer;
        public bool SimpleMinimap = true;

        public delegate void MinimapEvent();
        public static event MinimapEvent OnZoomIn;
        public static event MinimapEvent OnZoomOut;

        void OnEnable()
        {
            Options.Options.OnOptionsClose += ApplyMinimapSettings;
        }

        void OnDisable()
        {
            Options.Options.OnOptionsClose -= ApplyMinimapSettings;
        }

        // Use this for initialization
        void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
            ApplyMinimapSettings();

            BTN_ZoomIn.AddInputDelegate(Interaction_ZoomIn);
            BTN_ZoomOut.AddInputDelegate(Interaction_ZoomOut);

            // Alpha is forced opaque and the name hash cached once, so the per-pixel biome lookup
            // compares hashes instead of strings.
            foreach (BiomeColour colour in BiomeColours)
            {
                colour.Color.a = 1;
                colour.BiomeNameHash = colour.Name.GetHashCode();
            }

            Target = Player.Player.Instance.transform;
            HeightMap = Brivenex.TerrainEngineExpanded.Manager.Instance.AdvancedHeightMap;
        }

        // Update is called once per frame
        void Update()
        {
            if (SimpleMinimap)
            {
                if (Target == null)
                {
                    return;
                }

                if (TerrainManager.Instance == null || !TerrainManager.Instance.isInited)
                {
                    return;
                }

                if (HeightMap == null)
                {
                    return;
                }

                // Dividing by the terrain scale puts Position in the coordinates the noise is
                // sampled in.
                Position = Target.position / TerrainManager.Instance.Informations.Scale;

                // PreviousScale starts at zero, so the first eligible frame always redraws;
                // afterwards a zoom forces a redraw, otherwise only movement beyond UpdateDistance
                // does.
                if (Scale != PreviousScale || PreviewTexture == null)
                {
                    PreviousScale = Scale;
                    UpdateTexture();
                }
                else if (PreviewTexture != null && Vector3.Distance(PreviousPosition, Position) > UpdateDistance)
                {
                    UpdateTexture();
                }

            }
        }

        public void UpdateTexture()
        {
            // Each missing link sets ErrorMessage and skips drawing; a successful draw leaves the
            // previous message in place.
            if (HeightMap == null)
            {
                ErrorMessage = "No HeightMap";
                return;
            }
            if (HeightMap.Gen == null)
            {
                ErrorMessage = "No Generator on HeightMap";
                return;
            }
            if (HeightMap.Gen.GlobalNoises == null)
            {
                ErrorMessage = "No GlobalNoise on HeightMap Generator";
                return;
            }

            if (PreviewTexture == null)
            {
                PreviewTexture = new Texture2D((int)Size.x, (int)Size.y);
                RawImage.texture = PreviewTexture;

                Heights = new float[(int)Size.x, (int)Size.y];
                Biome = new BiomeData();
            }

            if (Noises == null)
            {
                HeightMap.Gen.GetMainNoises(ref Noises, ref VoxelOutput);
            }

            // Example: width 100 at Scale 25 gives 2500 / 78, about 32.05; at Scale 5 it is 500 /
            // 18, about 27.8, raised to the floor of 30.
            UpdateDistance = PreviewTexture.width * Scale / (3.0f + Scale * 3.0f);
            if (UpdateDistance < 30) UpdateDistance = 30;

            PreviousPosition = Position;

            double value;
            float min = float.MaxValue, max = float.MinValue;
            bool pass = false;
            Vector3 point = new Vector3();

            for (int x = 0; x < PreviewTexture.width; x++)
            {
                // Samples are centred on Position: width 100 at Scale 25 spans Position.x - 1250
                // to Position.x + 1225, with integer halving of the width.
                point.x = Position.x - (PreviewTexture.width / 2) * Scale + x * Scale;

                for (int z = 0; z < PreviewTexture.height; z++)
                {
                    point.z = Position.z - (PreviewTexture.height / 2) * Scale + z * Scale;

                    // Biome is bracketed by Start and End around the noise call and queried with
                    // Contains before CleanNoises runs at the end of the sample.
                    Biome.Start();
                    value = Noises.GetValue(point.x, point.z, Biome);
                    Heights[x, z] = (float)value;
                    if (value < min) { min = (float)value; }
                    if (value > max) { max = (float)value; }
                    Biome.End();

                    pass = false;
                    // Values at or below zero are painted cyan regardless of biome.
                    if (value <= (double)0)
                    {
                        PreviewTexture.SetPixel(x, z, Color.cyan);
                        pass = true;
                    }
                    else
                    {
                        // Scanning from the end means a later list entry wins when several biomes
                        // match; no match leaves the green default below.
                        for (int i = BiomeColours.Count - 1; i >= 0; i--)
                        {
                            if (Biome.Contains(BiomeColours[i].BiomeNameHash))
                            {
                                PreviewTexture.SetPixel(x, z, BiomeColours[i].Color);
                                pass = true;
                                break;
                            }
                        }
                    }

                    if (!pass)
                    {
                        PreviewTexture.SetPixel(x, z, Color.green);
                    }

                    Biome.CleanNoises();
                }
            }

            Color hcolor = new Color();
            float hvalue = 0;
            hcolor.a = 1;

            for (int x = 0; x < PreviewTexture.width; x++)
            {
                for (int z = 0; z < PreviewTexture.height; z++)
                {
                    // Heights are normalised to 0..1 over this draw's min and max, giving a
                    // brightness multiplier from 0.5 at the lowest sample to 1.0 at the highest.
                    hvalue = (Heights[x, z] - min) / (max - min);
                    hcolor.r = hcolor.g = hcolor.b = 0.5f + hvalue * 0.5f;
                    PreviewTexture.SetPixel(x, z, PreviewTexture.GetPixel(x, z) * hcolor);
                }
            }

            PreviewTexture.Apply();
        }

        void Interaction_ZoomIn(ref POINTER_INFO pointer)
        {
            // Only release or tap events act, and nothing happens while the UI manager blocks
            // input.
            if (!UIManager.instance.blockInput)
            {
                if (pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE || pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
                {
                    Zoom(-5);
                    if (!SimpleMinimap)
                    {
                        // The camera event is raised only in complex mode and only while Scale
                        // stays above 50 after clamping; for example 60 becomes 55 and fires, 55
                        // becomes 50 and does not.
                        if (OnZoomIn != null && Scale > 50) OnZoomIn();
                    }
                }
            }
        }

        void Interaction_ZoomOut(ref POINTER_INFO pointer)
        {
            if (!UIManager.instance.blockInput)
            {
                if (pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE || pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
                {
                    Zoom(5);
                    if (!SimpleMinimap)
                    {
                        if (OnZoomOut != null && Scale < 150) OnZoomOut();
                    }
                }
            }
        }

        void Zoom(float value)
        {
            if (SimpleMinimap)
            {
                // Simple mode keeps Scale within 5..100, complex within 50..150.
                Scale = Mathf.Clamp(Scale + value, 5, 100);
            }
            else
            { 
                Scale = Mathf.Clamp(Scale + value, 50, 150);
            }
        }

        void ApplyMinimapSettings()
        {
            SetState(Brivenex.Data.DataManager.GameSettings.SimpleMinimap);
        }

        // true = simple minimap
        void SetState(bool state)
        {
            // Resetting Scale here also triggers a redraw on the next simple-mode Update when it
            // differs from PreviousScale.
            SimpleMinimap = state;

            if (SimpleMinimap)
            {
                Scale = 25;
                SimpleContainer.SetActive(true);
                ComplexContainer.SetActive(false);
            }
            else
            {
                Scale = 100;
                SimpleContainer.SetActive(false);
                ComplexContainer.SetActive(true);
            }
        }
    }
}

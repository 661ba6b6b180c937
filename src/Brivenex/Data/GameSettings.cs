/*
 * Holds the player's options (language, general toggles, Unity quality values, audio volumes,
 * water, performance and many camera post-effect parameters) as public fields that XmlSerializer
 * writes to and reads from an XML file. Quality options exist twice: as enum fields here and as
 * Unity's QualitySettings. Each option has a pair of methods: one takes a Unity value and maps it
 * into the field, and the one with no arguments pushes the field back to Unity. Set_QualityValues
 * ties the pairs together by selecting a Unity quality level, copying that level's values into the
 * fields, then writing every field back. Audio volumes follow the same store-then-push split, with
 * the push going to MasterAudio's persistent settings.
 */
using System;
using UnityEngine;
using Prism.Utils;
using PrismEffects;
using DarkTonic.MasterAudio;
using Brivenex.Effects.Water;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Brivenex.Data;

namespace Brivenex.Data
{
    /// <summary>
    /// XmlSerializer writes each public field as an element named after it, so renaming a field
    /// changes the file format. When an older file is loaded, its element for a renamed field is
    /// ignored and the field keeps its initializer value.
    /// </summary>
    [System.Serializable]
    [XmlRoot("GameSettings")]
    public class GameSettings
    {
        //General
        [SerializeField]
        public Data.Language Language;
        [SerializeField]
        public bool RunInBackground;
        [SerializeField]
        public bool DefaultRun;
        [SerializeField]
        public bool VibrateEnabled;
        [SerializeField]
        public bool TrackNewJobs;

        //Quality
        [SerializeField]
        public Quality quality_Quality;
        [SerializeField]
        public Quality_TextureQuality quality_TextureQuality;
        [SerializeField]
        public Quality_AnisotropicTextures quality_AnisotropicTextures;
        [SerializeField]
        public Quality_AntiAliasing quality_AntiAliasing;
        [SerializeField]
        public Quality_ShadowQuality quality_ShadowQuality;
        [SerializeField]
        public Quality_ShadowResolution quality_ShadowResolution;
        [SerializeField]
        public Quality_ShadowProjection quality_ShadowProjection;
        [SerializeField]
        public float quality_ShadowDistance;
        [SerializeField]
        public Quality_ShadowCascades quality_ShadowCascades;
        [SerializeField]
        public Quality_BlendWeights quality_BlendWeights;
        [SerializeField]
        public bool quality_UseVSync;
        [SerializeField]
        public float quality_LevelOfDetail;

        //Audio
        [SerializeField]
        public float audio_MusicVolume = 1f;
        [SerializeField]
        public float audio_MixerVolume = 1f;

        //Water
        [SerializeField]
        public WaterQuality water_WaterQuality = WaterQuality.HIGH;
        [SerializeField]
        public bool water_UseWaterReflection = true;
        [SerializeField]
        public bool water_UseWaterDisplacement = true;

        //Performance Options
        [SerializeField]
        public bool SimpleMinimap = true;
        [SerializeField]
        public bool ActiveTownLights = true;

        #region CAMERA SETTINGS

        //Bloom
        [SerializeField]
        public bool Bloom = true;
        [SerializeField]
        public BloomType BloomType;
        [SerializeField]
        public float Bloom_Intensity = 0.2f;
        [SerializeField]
        public BloomThreshholdType BloomThresholdMethod;
        [SerializeField]
        public float Bloom_Threshold = 0.8f;
        [SerializeField]
        public float Bloom_Knee = 1f;
        [SerializeField]
        public int Bloom_BlurPasses = 3;
        [SerializeField]
        public float Bloom_Radius = 1f;
        [SerializeField]
        public bool BloomStabilityBuffer = true;
        [SerializeField]
        public BloomDownsampleAmount BloomDownsample = BloomDownsampleAmount.Quarter;
        [SerializeField]
        public bool BloomUseScreenBlend;
        [SerializeField]
        public bool BloomFlares;
        [SerializeField]
        public float Bloom_FlareIntensity = 1.9f;
        [SerializeField]
        public float Bloom_FlareHaloWidth = 0.5f;
        [SerializeField]
        public float Bloom_FlareGhostSpacing = 0.11f;
        [SerializeField]
        public float Bloom_FlareChromaticAberration = 1.03f;
        [SerializeField]
        public int Bloom_FlareNumberOfGhosts = 6;

        //Vignette
        [SerializeField]
        public bool Vignette;
        [SerializeField]
        public float Vignette_Intensity = 1f;
        [SerializeField]
        public float Vignette_Start = 0.9f;
        [SerializeField]
        public float Vignette_End = 0.4f;

        //Noise
        [SerializeField]
        public bool FilmicNoise;
        [SerializeField]
        public float Noise_Intensity = 0.2f;

        //Chromatic Aberration
        [SerializeField]
        public bool ChromaticAberration;
        [SerializeField]
        public AberrationType AberrationType;
        [SerializeField]
        public float Chromatic_Intensity = 0.05f;
        [SerializeField]
        public float Chromatic_Start = 0.25f;
        [SerializeField]
        public float Chromatic_End = 0.8f;
        [SerializeField]
        public bool ChromaticBlurEdges;
        [SerializeField]
        public float Chromatic_EdgeBlurAmount = 1f;

        //Tonemapping
        [SerializeField]
        public bool Tonemap;
        [SerializeField]
        public TonemapType TonemapType = TonemapType.RomB;

        //Brightness Control
        [SerializeField]
        public bool Brightness = true;
        [SerializeField]
        public float Brightness_Intensity = 0.018f;
        [SerializeField]
        public float Brightness_Cutoff = 0.2f;
        [SerializeField]
        public float Brightness_CutoffSoftness = 0.1f;

        //Exposure Adaptation
        [SerializeField]
        public bool ExposureAdaptation = true;
        [SerializeField]
        public float Exposure_Speed = 1f;
        [SerializeField]
        public float Exposure_Offset = 0.38f;
        [SerializeField]
        public float Exposure_MinimumExposure = -10;
        [SerializeField]
        public float Exposure_MaximumExposure = 0.7f;

        //Gamma Correction
        [SerializeField]
        public bool GammaCorrection;
        [SerializeField]
        public float Gamma_Value = 1.8f;

        //Depth of Field
        [SerializeField]
        public bool DepthOfField = true;
        [SerializeField]
        public float DoF_Radius = 0.25f;
        [SerializeField]
        public DoFSamples DoFSampleAmount;
        [SerializeField]
        public float DoF_BokehFactor = 5f;
        [SerializeField]
        public float DoF_FocusPoint = 50f;
        [SerializeField]
        public float DoF_FocusRange = 70f;
        [SerializeField]
        public bool DofBlurSkybox;
        //Near
        [SerializeField]
        public bool NearDofBlur = true;
        [SerializeField]
        public float DoF_NearFocusPoint = 5f;
        [SerializeField]
        public float DoF_NearFocusRange = 80f;
        //Downsample
        [SerializeField]
        public BloomDownsampleAmount DoFDownsample = BloomDownsampleAmount.Half;

        //Color Correction LUT
        [SerializeField]
        public bool ColorCorrectionLUT = true;

        //Color Enhancement
        [SerializeField]
        public bool ColorEnhance = true;
        [SerializeField]
        public float ColorEnhance_Intensity = 0.1f;

        //Sharpen
        [SerializeField]
        public bool Sharpen;
        [SerializeField]
        public float Sharpen_Intensity = 0.65f;

        //Ambient Obscurance
        [SerializeField]
        public bool AmbientObscurance;
        [SerializeField]
        public float AO_Intensity = 1f;
        [SerializeField]
        public float AO_Radius = 1f;
        [SerializeField]
        public SampleCount AOSampleCount = SampleCount.Low;
        [SerializeField]
        public int AO_BlurPasses = 1;
        [SerializeField]
        public OcclusionSource DepthMethod = OcclusionSource.DepthTexture;
        [SerializeField]
        public bool AODownsample;
        [SerializeField]
        public float AO_LightingContribution = 1f;
        [SerializeField]
        public float AO_Bias = 0.1f;
        [SerializeField]
        public AOBlurType AOBlurType = AOBlurType.Fast;
        [SerializeField]
        public bool AODistanceCutoff;
        [SerializeField]
        public float AO_DistanceCutoffStart = 800f;
        [SerializeField]
        public float AO_DistanceCutoffRange = 50f;
        [SerializeField]
        public float AO_Contrast = 0.6f;

        //Godrays
        [SerializeField]
        public bool Godrays = true;
        [SerializeField]
        public float Godrays_Weight = 1f;
        [SerializeField]
        public float Godrays_Decay = 0.96815f;
        [SerializeField]
        public float Godrays_Exposure = 0.2f;
        [SerializeField]
        public float Godrays_Density = 0.926f;
        [SerializeField]
        public RaysDownsampleAmount GodrayDownsample = RaysDownsampleAmount.Quarter;
        #endregion

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor and builds the object with it.
        /// Field initializers therefore run first, and any element missing from the XML keeps its
        /// initializer value.
        /// </summary>
        public GameSettings()
        {

        }

        /// <summary>
        /// General values are set first, then the quality fields are read from Unity's active
        /// level. Nothing is written to Unity here.
        /// </summary>
        public void Initialize()
        {
            Initialize_General();
            Initialize_QualitySettings();
        }


        //General
        public void Initialize_General()
        {
            //Game Language
            switch (Application.systemLanguage)
            {
                // Only seven system languages have a case. For example, SystemLanguage.Italian
                // reaches default and becomes ENGLISH, and ChineseTraditional also becomes ENGLISH
                // because only ChineseSimplified is matched.
                case SystemLanguage.English:
                    Language = Language.ENGLISH;

                    break;
                case SystemLanguage.German:
                    Language = Language.GERMAN;

                    break;
                case SystemLanguage.French:
                    Language = Language.FRENCH;

                    break;
                case SystemLanguage.Russian:
                    Language = Language.RUSSIAN;

                    break;
                case SystemLanguage.Spanish:
                    Language = Language.SPANISH;

                    break;
                case SystemLanguage.Japanese:
                    Language = Language.JAPANESE;

                    break;
                case SystemLanguage.ChineseSimplified:
                    Language = Language.CHINESE_SIMPLIFIED;

                    break;
                default:
                    Language = Language.ENGLISH;

                    break;
            }

            //Run in background
            RunInBackground = Application.runInBackground;

            // These five fields get fixed values every time Initialize_General runs. Calling it on
            // an instance returned by Load therefore replaces the values read from the file.
            DefaultRun = true;
            VibrateEnabled = false;
            TrackNewJobs = true;
            SimpleMinimap = true;
            ActiveTownLights = true;
        }

        //Audio
        public void Set_Audio_MusicVolume()
        {
            // Pushes the stored field into MasterAudio's PersistentAudioSettings. The overload
            // that takes a value only updates the field, so code changing the volume must call
            // this afterwards for the change to be heard.
            PersistentAudioSettings.MusicVolume = audio_MusicVolume;
        }

        public void Set_Audio_MusicVolume(float value)
        {
            audio_MusicVolume = value;
        }

        public void Set_Audio_MixerVolume()
        {
            // Same split as the music volume: this is the step that makes the stored mixer value
            // take effect.
            PersistentAudioSettings.MixerVolume = audio_MixerVolume;
        }

        public void Set_Audio_MixerVolume(float value)
        {
            audio_MixerVolume = value;
        }

        #region DEFAULT_SETTINGS

        private void Initialize_QualitySettings()
        {
            // Reads Unity's active quality values into the fields without changing Unity.
            Set_QualitySettings();
        }
        #endregion

        public void Apply_QualitySettings()
        {
            // Hands the stored level to Set_QualityValues, whose guard decides whether anything is
            // applied.
            Set_QualityValues(quality_Quality);
        }

        /// <summary>
        /// applyExpensiveChanges is passed to QualitySettings.SetQualityLevel, where it controls
        /// whether costly changes such as anti-aliasing are applied immediately.
        /// </summary>
        public void Set_QualityValues(Quality quality, bool applyExpensiveChanges = true)
        {
            // Runs only on a change of level, or whenever CUSTOM is passed. For example, calling
            // with HIGH while HIGH is stored does nothing, while CUSTOM always passes so that
            // edited individual fields can be pushed.
            if (quality_Quality != quality || quality_Quality == Quality.CUSTOM)
            {
                quality_Quality = quality;

                //Set unity quality
                switch (quality_Quality)
                {
                    // The presets map to Unity quality indices 0 to 4 in enum order, which assumes
                    // Unity's quality list has entries at those indices. After each
                    // SetQualityLevel, Set_QualitySettings copies the new level's values into the
                    // fields. This step has to come first so that the write-back below reapplies
                    // the preset and not older field values.
                    case Quality.MINIMUM:
                        QualitySettings.SetQualityLevel(0,applyExpensiveChanges);
                        Set_QualitySettings();

                        break;
                    case Quality.LOW:
                        QualitySettings.SetQualityLevel(1, applyExpensiveChanges);
                        Set_QualitySettings();

                        break;
                    case Quality.MEDIUM:
                        QualitySettings.SetQualityLevel(2, applyExpensiveChanges);
                        Set_QualitySettings();

                        break;
                    case Quality.HIGH:
                        QualitySettings.SetQualityLevel(3, applyExpensiveChanges);
                        Set_QualitySettings();

                        break;
                    case Quality.ULTRA:
                        QualitySettings.SetQualityLevel(4, applyExpensiveChanges);
                        Set_QualitySettings();

                        break;

                    // CUSTOM leaves Unity's level unchanged, so only the field values written
                    // below take effect.
                    case Quality.CUSTOM:

                        break;

                }

                // Writes the fields to Unity. This is the only step through which CUSTOM values
                // reach QualitySettings.
                Update_QualitySettings();
            }
        }

        #region QUALITY SETTINGS

        /// <summary>
        /// Reads Unity into the fields through the value-taking overloads. Shadow quality and
        /// shadow resolution are given a fixed 2 instead of a Unity value, which maps to SOFT and
        /// HIGH.
        /// </summary>
        private void Set_QualitySettings()
        {
            Set_Quality_TextureQuality(QualitySettings.masterTextureLimit);
            Set_Quality_AnisotropicTextures(QualitySettings.anisotropicFiltering);
            Set_Quality_AntiAliasing(QualitySettings.antiAliasing);
            Set_Quality_ShadowQuality(2);
            Set_Quality_ShadowResolution(2);
            Set_Quality_ShadowProjection(QualitySettings.shadowProjection);
            Set_Quality_ShadowDistance(QualitySettings.shadowDistance);
            Set_Quality_ShadowCascades(QualitySettings.shadowCascades);
            Set_Quality_BlendWeights(QualitySettings.blendWeights);
            Set_Quality_UseVSync(QualitySettings.vSyncCount);
            Set_Quality_LevelOfDetail(QualitySettings.lodBias);
        }

        /// <summary>
        /// Counterpart of Set_QualitySettings: it calls each no-argument overload so the fields are
        /// written to QualitySettings.
        /// </summary>
        public void Update_QualitySettings()
        {
            Set_Quality_TextureQuality();
            Set_Quality_AnisotropicTextures();
            Set_Quality_AntiAliasing();
            Set_Quality_ShadowQuality();
            Set_Quality_ShadowResolution();
            Set_Quality_ShadowProjection();
            Set_Quality_ShadowDistance();
            Set_Quality_ShadowCascades();
            Set_Quality_BlendWeights();
            Set_Quality_UseVSync();
            Set_Quality_LevelOfDetail();
        }

        /// <summary>
        /// Sets masterTextureLimit, the number of top mip levels skipped. 0 keeps full resolution
        /// and 3 gives an eighth; an enum value outside these four leaves Unity unchanged.
        /// </summary>
        public void Set_Quality_TextureQuality()
        {
            if (quality_TextureQuality == Quality_TextureQuality.FULL_RESOLUTION)
                QualitySettings.masterTextureLimit = 0;
            else if (quality_TextureQuality == Quality_TextureQuality.HALF_RESOLUTION)
                QualitySettings.masterTextureLimit = 1;
            else if (quality_TextureQuality == Quality_TextureQuality.QUARTER_RESOLUTION)
                QualitySettings.masterTextureLimit = 2;
            else if (quality_TextureQuality == Quality_TextureQuality.EIGHTH_RESOLUTION)
                QualitySettings.masterTextureLimit = 3;
        }
        /// <summary>
        /// Maps by thresholds, so any limit of 3 or more (5, say) becomes EIGHTH_RESOLUTION, and 0
        /// or a negative becomes FULL_RESOLUTION.
        /// </summary>
        public void Set_Quality_TextureQuality(int value)
        {
            if (value >= 3)
                quality_TextureQuality = Quality_TextureQuality.EIGHTH_RESOLUTION;
            else if (value >= 2)
                quality_TextureQuality = Quality_TextureQuality.QUARTER_RESOLUTION;
            else if (value >= 1)
                quality_TextureQuality = Quality_TextureQuality.HALF_RESOLUTION;
            else
                quality_TextureQuality = Quality_TextureQuality.FULL_RESOLUTION;
        }

        public void Set_Quality_AnisotropicTextures()
        {
            // FORCED_ON forces anisotropic filtering on every texture, PERTEXTURE follows each
            // texture's own setting, and OFF disables it.
            if (quality_AnisotropicTextures == Quality_AnisotropicTextures.FORCED_ON)
                QualitySettings.anisotropicFiltering = AnisotropicFiltering.ForceEnable;
            else if (quality_AnisotropicTextures == Quality_AnisotropicTextures.PERTEXTURE)
                QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;
            else if (quality_AnisotropicTextures == Quality_AnisotropicTextures.OFF)
                QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
        }

        public void Set_Quality_AnisotropicTextures(AnisotropicFiltering value)
        {
            // Any value other than the two enabled modes becomes OFF.
            if (value == AnisotropicFiltering.ForceEnable)
                quality_AnisotropicTextures = Quality_AnisotropicTextures.FORCED_ON;
            else if (value == AnisotropicFiltering.Enable)
                quality_AnisotropicTextures = Quality_AnisotropicTextures.PERTEXTURE;
            else
                quality_AnisotropicTextures = Quality_AnisotropicTextures.OFF;
        }

        /// <summary>
        /// Writes the MSAA sample count, which is only ever 0, 2, 4 or 8.
        /// </summary>
        public void Set_Quality_AntiAliasing()
        {
            if (quality_AntiAliasing == Quality_AntiAliasing.AA_8X)
                QualitySettings.antiAliasing = 8;
            else if (quality_AntiAliasing == Quality_AntiAliasing.AA_4X)
                QualitySettings.antiAliasing = 4;
            else if (quality_AntiAliasing == Quality_AntiAliasing.AA_2X)
                QualitySettings.antiAliasing = 2;
            else if (quality_AntiAliasing == Quality_AntiAliasing.OFF)
                QualitySettings.antiAliasing = 0;
        }
        /// <summary>
        /// Rounds down to the nearest supported step: 6 becomes AA_4X and 1 becomes OFF.
        /// </summary>
        public void Set_Quality_AntiAliasing(int value)
        {
            if (value >= 8)
                quality_AntiAliasing = Quality_AntiAliasing.AA_8X;
            else if (value >= 4)
                quality_AntiAliasing = Quality_AntiAliasing.AA_4X;
            else if (value >= 2)
                quality_AntiAliasing = Quality_AntiAliasing.AA_2X;
            else
                quality_AntiAliasing = Quality_AntiAliasing.OFF;
        }

        public void Set_Quality_ShadowQuality()
        {
        }
        /// <summary>
        /// Only exactly 2 and 1 are recognised; any other value, including 3, becomes OFF.
        /// </summary>
        public void Set_Quality_ShadowQuality(int value)
        {
            if (value == 2)
                quality_ShadowQuality = Quality_ShadowQuality.SOFT;
            else if (value == 1)
                quality_ShadowQuality = Quality_ShadowQuality.HARD;
            else
                quality_ShadowQuality = Quality_ShadowQuality.OFF;
        }

        public void Set_Quality_ShadowResolution()
        {
        }

        /// <summary>
        /// Exact matches only: 3 is VERY_HIGH, 2 is HIGH and 1 is MEDIUM. Anything else, including
        /// negatives, is LOW.
        /// </summary>
        public void Set_Quality_ShadowResolution(int value)
        {
            if (value == 3)
                quality_ShadowResolution = Quality_ShadowResolution.VERY_HIGH;
            else if (value == 2)
                quality_ShadowResolution = Quality_ShadowResolution.HIGH;
            else if (value == 1)
                quality_ShadowResolution = Quality_ShadowResolution.MEDIUM;
            else
                quality_ShadowResolution = Quality_ShadowResolution.LOW;
        }

        public void Set_Quality_ShadowProjection()
        {
            if (quality_ShadowProjection == Quality_ShadowProjection.STABLE_FIT)
                QualitySettings.shadowProjection = ShadowProjection.StableFit;
            else if (quality_ShadowProjection == Quality_ShadowProjection.CLOSE_FIT)
                QualitySettings.shadowProjection = ShadowProjection.CloseFit;
        }

        /// <summary>
        /// Any projection other than StableFit is stored as CLOSE_FIT.
        /// </summary>
        public void Set_Quality_ShadowProjection(ShadowProjection value)
        {
            if (value == ShadowProjection.StableFit)
                quality_ShadowProjection = Quality_ShadowProjection.STABLE_FIT;
            else
                quality_ShadowProjection = Quality_ShadowProjection.CLOSE_FIT;
        }

        public void Set_Quality_ShadowDistance()
        {
            QualitySettings.shadowDistance = quality_ShadowDistance;
        }

        public void Set_Quality_ShadowDistance(float value)
        {
            quality_ShadowDistance = value;
        }

        public void Set_Quality_ShadowCascades()
        {
            // Only 4, 2 or 0 cascades are ever written.
            if (quality_ShadowCascades == Quality_ShadowCascades.FOUR)
                QualitySettings.shadowCascades = 4;
            else if (quality_ShadowCascades == Quality_ShadowCascades.TWO)
                QualitySettings.shadowCascades = 2;
            else if (quality_ShadowCascades == Quality_ShadowCascades.OFF)
                QualitySettings.shadowCascades = 0;
        }

        /// <summary>
        /// Rounds down: 3 becomes TWO and 1 becomes OFF. A Unity value of 1 that is read in and
        /// written back therefore comes out as 0.
        /// </summary>
        public void Set_Quality_ShadowCascades(int value)
        {
            if (value >= 4)
                quality_ShadowCascades = Quality_ShadowCascades.FOUR;
            else if (value >= 2)
                quality_ShadowCascades = Quality_ShadowCascades.TWO;
            else
                quality_ShadowCascades = Quality_ShadowCascades.OFF;
        }

        public void Set_Quality_BlendWeights()
        {
            // Sets how many bones may influence each skinned vertex: HIGH is four, MEDIUM two and
            // LOW one.
            if (quality_BlendWeights == Quality_BlendWeights.HIGH)
                QualitySettings.blendWeights = BlendWeights.FourBones;
            else if (quality_BlendWeights == Quality_BlendWeights.MEDIUM)
                QualitySettings.blendWeights = BlendWeights.TwoBones;
            else if (quality_BlendWeights == Quality_BlendWeights.LOW)
                QualitySettings.blendWeights = BlendWeights.OneBone;
        }

        public void Set_Quality_BlendWeights(BlendWeights value)
        {
            // Any value other than four or two bones becomes LOW.
            if (value == BlendWeights.FourBones)
                quality_BlendWeights = Quality_BlendWeights.HIGH;
            else if (value == BlendWeights.TwoBones)
                quality_BlendWeights = Quality_BlendWeights.MEDIUM;
            else
                quality_BlendWeights = Quality_BlendWeights.LOW;
        }

        /// <summary>
        /// Writes only 1 or 0. A level using vSyncCount 2 is read as true and comes back as 1.
        /// </summary>
        public void Set_Quality_UseVSync()
        {
            if (quality_UseVSync)
                QualitySettings.vSyncCount = 1;
            else
                QualitySettings.vSyncCount = 0;
        }
        public void Set_Quality_UseVSync(int value)
        {
            // Any positive count counts as on.
            if (value > 0)
                quality_UseVSync = true;
            else
                quality_UseVSync = false;
        }

        public void Set_Quality_LevelOfDetail()
        {
            QualitySettings.lodBias = quality_LevelOfDetail;
        }

        public void Set_Quality_LevelOfDetail(float value)
        {
            quality_LevelOfDetail = value;
        }

        /// <summary>
        /// Restores every camera post-effect field. The numeric values repeat the field
        /// initializers above, so a change to one default belongs in both places. Quality, audio,
        /// water, performance and general fields are left untouched.
        /// </summary>
        public void ResetCameraValues()
        {
            //Bloom
            Bloom = true;
            // BloomType, BloomThresholdMethod, AberrationType and DoFSampleAmount have no
            // initializer on their fields, so this method is the only place they get an explicit
            // value.
            BloomType = BloomType.Simple;
            Bloom_Intensity = 0.2f;
            BloomThresholdMethod = BloomThreshholdType.Gradual;
            Bloom_Threshold = 0.8f;
            Bloom_Knee = 1f;
            Bloom_BlurPasses = 3;
            Bloom_Radius = 1f;
            BloomStabilityBuffer = true;
            BloomDownsample = BloomDownsampleAmount.Quarter;
            BloomUseScreenBlend = false;
            BloomFlares = false;
            Bloom_FlareIntensity = 1.9f;
            Bloom_FlareHaloWidth = 0.5f;
            Bloom_FlareGhostSpacing = 0.11f;
            Bloom_FlareChromaticAberration = 1.03f;
            Bloom_FlareNumberOfGhosts = 6;

            //Vignette
            Vignette = false;
            Vignette_Intensity = 1f;
            Vignette_Start = 0.9f;
            Vignette_End = 0.4f;

            //Noise
            FilmicNoise = false;
            Noise_Intensity = 0.2f;

            //Chromatic Aberration
            ChromaticAberration = false;
            AberrationType = AberrationType.Vignette;
            Chromatic_Intensity = 0.05f; ;
            Chromatic_Start = 0.25f;
            Chromatic_End = 0.8f;
            ChromaticBlurEdges = false;
            Chromatic_EdgeBlurAmount = 1f;

            //Tonemapping
            Tonemap = false;
            TonemapType = TonemapType.RomB;

            //Brightness Control
            Brightness = true;
            Brightness_Intensity = 0.018f;
            Brightness_Cutoff = 0.2f;
            Brightness_CutoffSoftness = 0.1f;

            //Exposure Adaptation
            ExposureAdaptation = true;
            Exposure_Speed = 1f;
            Exposure_Offset = 0.38f;
            Exposure_MinimumExposure = -10;
            Exposure_MaximumExposure = 0.7f;

            //Gamma Correction
            GammaCorrection = false;
            Gamma_Value = 1.8f;

            //Depth of Field
            DepthOfField = true;
            DoF_Radius = 0.25f;
            DoFSampleAmount = DoFSamples.Low;
            DoF_BokehFactor = 5f;
            DoF_FocusPoint = 50f;
            DoF_FocusRange = 70f;
            DofBlurSkybox = false;
            //Near
            NearDofBlur = true;
            DoF_NearFocusPoint = 5f;
            DoF_NearFocusRange = 80f;
            //Downsample
            DoFDownsample = BloomDownsampleAmount.Half;

            //Color Correction LUT
            ColorCorrectionLUT = true;

            //Color Enhancement
            ColorEnhance = true;
            ColorEnhance_Intensity = 0.1f;

            //Sharpen
            Sharpen = false;
            Sharpen_Intensity = 0.65f;

            //Ambient Obscurance
            AmbientObscurance = false;
            AO_Intensity = 1f;
            AO_Radius = 1f;
            AOSampleCount = SampleCount.Low;
            AO_BlurPasses = 1;
            DepthMethod = OcclusionSource.DepthTexture;
            AODownsample = false;
            AO_LightingContribution = 1f;
            AO_Bias = 0.1f;
            AOBlurType = AOBlurType.Fast;
            AODistanceCutoff = false;
            AO_DistanceCutoffStart = 800f;
            AO_DistanceCutoffRange = 50f;
            AO_Contrast = 0.6f;

            //Godrays
            Godrays = true;
            Godrays_Weight = 1f;
            Godrays_Decay = 0.96815f;
            Godrays_Exposure = 0.2f;
            Godrays_Density = 0.926f;
            GodrayDownsample = RaysDownsampleAmount.Quarter;
        }

        #endregion

        public void Save()
        {
            // The path is built from the process working directory.
            Save(Directory.GetCurrentDirectory() + "/" + DataManager.GameDataDirectory + "/GameSettings.xml");
        }

        /// <summary>
        /// Writing is delegated to DataManager.SaveXMLFile, with this instance as the object to
        /// serialize.
        /// </summary>
        public void Save(string path)
        {
            DataManager.SaveXMLFile(path, this);
        }

        /// <summary>
        /// Returns a new instance and leaves this one unchanged, so callers must use the result.
        /// FileMode.Open throws if the file does not exist, and malformed XML makes Deserialize
        /// throw InvalidOperationException.
        /// </summary>
        public GameSettings Load(string path)
        {
            XmlSerializer x = new XmlSerializer(typeof(GameSettings));
            using (FileStream fs = new FileStream(path, FileMode.Open))
            {
                XmlTextReader reader = new XmlTextReader(fs);
                // Clearing the resolver stops the reader from fetching external DTDs or entities
                // referenced in the file.
                reader.XmlResolver = null;
                return x.Deserialize(reader) as GameSettings;
            }
        }

        /// <summary>
        /// Works like Load, but parses XML already held in a string; it also returns a new
        /// instance.
        /// </summary>
        public GameSettings LoadFromText(string text)
        {
            XmlSerializer x = new XmlSerializer(typeof(GameSettings));
            XmlTextReader reader = new XmlTextReader(new StringReader(text));
            reader.XmlResolver = null;
            return x.Deserialize(reader) as GameSettings;
        }
    }
}

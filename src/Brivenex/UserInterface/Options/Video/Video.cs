/*
 * Connects the video options panel to DataManager.GameSettings. Each setting handler steps an
 * enum, flips a boolean, or turns a slider position into a number within a range. It writes the
 * result into the shared settings object and then redraws its own widget from that stored value.
 * On enable, the selection list is cleared and repopulated, and then the quality, water and camera
 * groups are read back from the settings in that order. The quality group is tied to a preset:
 * choosing a preset rewrites the per-item quality settings, while changing any single quality item
 * marks the preset as CUSTOM.
 */
using Brivenex.Data;
using Brivenex.Effects.Water;
using Brivenex.UserInterface.Item;
using Brivenex.UserInterface.Options.Selection;
using Prism.Utils;
using PrismEffects;
using UnityEngine;

namespace Brivenex.UserInterface.Options.Video {

	/// <summary>
	/// The class holds no setting values of its own. Every value lives in DataManager.GameSettings
	/// and is read back from there whenever a widget is redrawn, so the widgets only show what was
	/// last stored.
	/// </summary>
	public class Video : Interface {

		/// <summary>
		/// Supplies GetValueFromSlider, GetSliderValue and Round. Every slider handler below uses
		/// them, passing the same min and max when reading a slider and when redrawing it, so the
		/// two directions of each slider agree.
		/// </summary>
		[SerializeField] public Options					    Options;
		/// <summary>
		/// The navigable list for this panel. It is cleared and repopulated on every enable,
		/// cleared again by Close, and receives every up and down press that has a true state.
		/// </summary>
		[SerializeField] public Selection.Selection					Selection;

		/// <summary>
		/// Rows that show an enum choice. The matching Set_ method rewrites text_Details.Text with
		/// the enum member name, so each label shows the value last written through that method.
		/// </summary>
		public Selection.Item                               selection_Quality;
        public Selection.Item                               selection_TextureQuality;
        public Selection.Item                               selection_AnisotropicTextures;
        public Selection.Item                               selection_AntiAliasing;
        public Selection.Item                               selection_ShadowQuality;
        public Selection.Item                               selection_ShadowResolution;
        public Selection.Item                               selection_ShadowProjection;
        /// <summary>
        /// Slider rows. Each one is positioned with SetSliderValue from the stored value, and is
        /// labelled through Text[0] only when its Text array has at least one entry.
        /// </summary>
        public Slider                                       slider_Quality_Shadow_Distance;
        public Selection.Item                               selection_ShadowCascades;
        public Selection.Item                               selection_BlendWeights;
        /// <summary>
        /// Typed as Selection.Item but used as on/off switches. In this class the toggle_ fields
        /// are only ever driven through SetToggleState with the stored boolean.
        /// </summary>
        public Selection.Item                               toggle_VSync;
        public Slider                                       slider_Quality_Other_LevelOfDetail;
        /// <summary>
        /// Water rows. Unlike the quality rows above, changing any of these never calls
        /// Set_Quality, so the quality preset is left as it is.
        /// </summary>
        public Selection.Item                               selection_WaterQuality;
        public Selection.Item                               toggle_useWaterReflection;
        public Selection.Item                               toggle_useWaterDisplacement;
        /// <summary>
        /// The camera effect rows run from here to the end of the list. InitializeCameraValues
        /// refreshes all of them together, both on enable and after Reset.
        /// </summary>
        public Selection.Item                               toggle_Bloom;
        public Selection.Item                               selection_BloomType;
        public Slider                                       slider_Camera_Bloom_Intensity;
        public Selection.Item                               selection_BloomThresholdMethod;
        public Slider                                       slider_Camera_Bloom_Threshold;
        public Slider                                       slider_Camera_Bloom_Knee;
        public Slider                                       slider_Camera_Bloom_BlurPasses;
        public Slider                                       slider_Camera_Bloom_Radius;
        public Selection.Item                               toggle_BloomStabilityBuffer;
        public Selection.Item                               selection_BloomDownsample;
        public Selection.Item                               toggle_BloomUseScreenBlend;
        public Selection.Item                               toggle_BloomFlares;
        public Slider                                       slider_Camera_Bloom_FlareIntensity;
        public Slider                                       slider_Camera_Bloom_FlareHaloWidth;
        public Slider                                       slider_Camera_Bloom_FlareGhostSpacing;
        public Slider                                       slider_Camera_Bloom_FlareChromaticAberration;
        public Slider                                       slider_Camera_Bloom_FlareNumberOfGhosts;
        public Selection.Item                               toggle_Vignette;
        public Slider                                       slider_Camera_Vignette_Intensity;
        public Slider                                       slider_Camera_Vignette_Start;
        public Slider                                       slider_Camera_Vignette_End;
        public Selection.Item                               toggle_FilmicNoise;
        public Slider                                       slider_Camera_Noise_Intensity;
        public Selection.Item                               toggle_ChromaticAberration;
        public Selection.Item                               selection_AberrationType;
        public Slider                                       slider_Camera_Chromatic_Intensity;
        public Slider                                       slider_Camera_Chromatic_Start;
        public Slider                                       slider_Camera_Chromatic_End;
        public Selection.Item                               toggle_ChromaticBlurEdges;
        public Slider                                       slider_Camera_Chromatic_EdgeBlurAmount;
        public Selection.Item                               toggle_Tonemap;
        public Selection.Item                               selection_TonemapType;
        public Selection.Item                               toggle_Brightness;
        public Slider                                       slider_Camera_Brightness_Intensity;
        public Slider                                       slider_Camera_Brightness_Cutoff;
        public Slider                                       slider_Camera_Brightness_CutoffSoftness;
        public Selection.Item                               toggle_ExposureAdaptation;
        public Slider                                       slider_Camera_Exposure_Speed;
        public Slider                                       slider_Camera_Exposure_Offset;
        public Slider                                       slider_Camera_Exposure_MinimumExposure;
        public Slider                                       slider_Camera_Exposure_MaximumExposure;
        public Selection.Item                               toggle_GammaCorrection;
        public Slider                                       slider_Camera_Gamma_Value;
        public Selection.Item                               toggle_DepthOfField;
        public Slider                                       slider_Camera_DoF_Radius;
        public Selection.Item                               selection_DoFSampleAmount;
        public Slider                                       slider_Camera_DoF_BokehFactor;
        public Slider                                       slider_Camera_DoF_FocusPoint;
        public Slider                                       slider_Camera_DoF_FocusRange;
        public Selection.Item                               toggle_DofBlurSkybox;
        public Selection.Item                               toggle_NearDofBlur;
        public Slider                                       slider_Camera_DoF_NearFocusPoint;
        public Slider                                       slider_Camera_DoF_NearFocusRange;
        public Selection.Item                               selection_DoFDownsample;
        public Selection.Item                               toggle_ColorCorrectionLUT;
        public Selection.Item                               toggle_ColorEnhance;
        public Slider                                       slider_Camera_ColorEnhance_Intensity;
        public Selection.Item                               toggle_Sharpen;
        public Slider                                       slider_Camera_Sharpen_Intensity;
        public Selection.Item                               toggle_AmbientObscurance;
        public Slider                                       slider_Camera_AO_Intensity;
        public Slider                                       slider_Camera_AO_Radius;
        public Selection.Item                               selection_AOSampleCount;
        public Slider                                       slider_Camera_AO_BlurPasses;
        public Selection.Item                               selection_DepthMethod;
        public Selection.Item                               toggle_AODownsample;
        public Slider                                       slider_Camera_AO_LightingContribution;
        public Slider                                       slider_Camera_AO_Bias;
        public Selection.Item                               selection_AOBlurType;
        public Selection.Item                               toggle_AODistanceCutoff;
        public Slider                                       slider_Camera_AO_DistanceCutoffStart;
        public Slider                                       slider_Camera_AO_DistanceCutoffRange;
        public Slider                                       slider_Camera_AO_Contrast;
        public Selection.Item                               toggle_Godrays;
        public Slider                                       slider_Camera_Godrays_Weight;
        public Slider                                       slider_Camera_Godrays_Decay;
        public Slider                                       slider_Camera_Godrays_Exposure;
        public Slider                                       slider_Camera_Godrays_Density;
        public Selection.Item                               selection_GodrayDownsample;

		#region Enable / Setup

		/// <summary>
		/// Unity calls this each time the component becomes enabled. Every reopening of the panel
		/// therefore rebuilds the selection and redraws every widget from the stored settings.
		/// </summary>
		private void OnEnable() {
			Initialize ();
		}

		/// <summary>
		/// Selection.Clear runs before Selection.Populate, so Populate always starts after a clear.
		/// The quality preset is then drawn before its per-item rows, and only after that are the
		/// water and camera groups drawn.
		/// </summary>
		private void Initialize() {
			Clear ();
			Selection.Populate ();
			InitializeQualityValues ();
			InitializeWaterValues ();
			InitializeCameraValues ();
		}

        #endregion

        #region Input

        /// <summary>
        /// Up is acted on only when state is true; a false state is ignored. The true state is
        /// passed on to Selection unchanged.
        /// </summary>
        public override void NavigateUp(bool state) {
            if (state) { Selection.NavigateUp (state); }
		}

        /// <summary>
        /// Same rule as NavigateUp: only a true state moves the selection down.
        /// </summary>
        public override void NavigateDown(bool state) {
			if (state) { Selection.NavigateDown (state); }
		}

        /// <summary>
        /// Unlike up and down, left and right forward both true and false states to Target. Nothing
        /// happens while no item is targeted.
        /// </summary>
        public override void NavigateRight(bool state) {
            if (Target != null) { Target.NavigateRight (state); }
		}

        /// <summary>
        /// Mirror of NavigateRight: every state value is forwarded to Target when one is set.
        /// </summary>
        public override void NavigateLeft(bool state) {
			if (Target != null) { Target.NavigateLeft (state); }
		}

        /// <summary>
        /// Confirm needs both a true state and a current Target. The state handed to Action is
        /// therefore always true at that point.
        /// </summary>
        public override void Confirm(bool state) {
			if (state && Target != null) { Target.Action (state); }
		}

		#endregion

        #region Buttons

        /// <summary>
        /// Resets only the camera group. ResetCameraValues changes the stored camera values, and
        /// InitializeCameraValues then redraws every camera widget from the values now stored.
        /// Quality and water settings and their rows are not touched.
        /// </summary>
        public void Reset() {
			DataManager.GameSettings.ResetCameraValues ();
			InitializeCameraValues ();
		}

		#endregion

		#region Quality

		/// <summary>
		/// Draws the preset label from the stored preset, then every per-item row. The value passed
		/// equals the stored preset, so Set_Quality skips its preset branch here. The saved
		/// per-item values are shown as they are, not replaced by the preset's values.
		/// </summary>
		private void InitializeQualityValues() {
			Set_Quality (DataManager.GameSettings.quality_Quality);
			SetQualityValues ();
		}

		/// <summary>
		/// Reads each per-item quality setting and redraws its row. It runs at start-up and again
		/// after Set_Quality has loaded a preset. It calls only the Set_ and private setters, never
		/// the Increase_/Decrease_ or slider handlers, so a refresh never switches the preset to
		/// CUSTOM.
		/// </summary>
		private void SetQualityValues() {
			Set_TextureQuality (DataManager.GameSettings.quality_TextureQuality);
			Set_AnisotropicTextures (DataManager.GameSettings.quality_AnisotropicTextures);
			Set_AntiAliasing (DataManager.GameSettings.quality_AntiAliasing);
			Set_ShadowQuality (DataManager.GameSettings.quality_ShadowQuality);
			Set_ShadowResolution (DataManager.GameSettings.quality_ShadowResolution);
			Set_ShadowProjection (DataManager.GameSettings.quality_ShadowProjection);
			SetQuality_Shadow_Distance (DataManager.GameSettings.quality_ShadowDistance);
			Set_ShadowCascades (DataManager.GameSettings.quality_ShadowCascades);
			Set_BlendWeights (DataManager.GameSettings.quality_BlendWeights);
			SetToggle_VSync (DataManager.GameSettings.quality_UseVSync);
			SetQuality_Other_LevelOfDetail (DataManager.GameSettings.quality_LevelOfDetail);
		}

        /// <summary>
        /// Steps the preset up one level: MINIMUM to LOW, LOW to MEDIUM, MEDIUM to HIGH, HIGH to
        /// ULTRA. ULTRA has no case and stays where it is. CUSTOM jumps to MEDIUM, which loads
        /// MEDIUM's per-item values through Set_Quality.
        /// </summary>
        public void Increase_Quality() {
			Quality value = DataManager.GameSettings.quality_Quality;
            switch (value) {
                case Quality.HIGH:      Set_Quality (Quality.ULTRA); break;
				case Quality.MEDIUM:    Set_Quality (Quality.HIGH); break;
				case Quality.LOW:       Set_Quality (Quality.MEDIUM);   break;
                case Quality.MINIMUM:   Set_Quality (Quality.LOW);      break;
                case Quality.CUSTOM:    Set_Quality (Quality.MEDIUM);   break;
            }
		}

        /// <summary>
        /// Steps the preset down one level from ULTRA towards MINIMUM, and MINIMUM stays put. As in
        /// Increase_Quality, CUSTOM goes to MEDIUM rather than to a neighbouring level.
        /// </summary>
        public void Decrease_Quality() {
            Quality value = DataManager.GameSettings.quality_Quality;
            switch (value) {
				case Quality.ULTRA:     Set_Quality (Quality.HIGH); break;
                case Quality.HIGH:      Set_Quality (Quality.MEDIUM); break;
				case Quality.MEDIUM:    Set_Quality (Quality.LOW);  break;
                case Quality.LOW:       Set_Quality (Quality.MINIMUM);  break;
                case Quality.CUSTOM:    Set_Quality (Quality.MEDIUM);   break;
            }
		}

		/// <summary>
		/// Applies a preset and records it. For a real preset that differs from the stored one,
		/// Set_QualityValues rewrites the per-item settings and SetQualityValues redraws their
		/// rows. For CUSTOM, or for the preset already stored, only the stored preset and its label
		/// are written.
		/// </summary>
		public void Set_Quality(Quality value) {

			// The comparison must read the stored preset before the assignment below; storing
			// first would make the two equal, and no preset would ever load. Example: stored HIGH
			// with value LOW gives true, so LOW's items load; stored LOW with value LOW gives
			// false, so nothing loads.
			if (value != Quality.CUSTOM && DataManager.GameSettings.quality_Quality != value) {
				DataManager.GameSettings.Set_QualityValues (value, false);
				SetQualityValues ();
			}
			
			// Stored even when unchanged or CUSTOM. This lets the per-item handlers call
			// Set_Quality(CUSTOM) just to record CUSTOM and relabel the row, without reloading
			// anything.
			DataManager.GameSettings.quality_Quality = value;
			// Concatenating an enum with an empty string gives its member name, so a stored
			// Quality.CUSTOM appears as the text CUSTOM.
			selection_Quality.text_Details.Text = ""+value;
		}

		#region Textures

		/// <summary>
		/// Raises texture quality one step along EIGHTH, QUARTER, HALF, FULL and stops at FULL,
		/// which has no case. A step that happens marks the preset CUSTOM. Pressing at FULL changes
		/// nothing and keeps the current preset.
		/// </summary>
		public void Increase_TextureQuality() {
			Quality_TextureQuality value = DataManager.GameSettings.quality_TextureQuality;
			switch (value) {
				// The guard only avoids a repeated Set_Quality when the preset is already CUSTOM.
				// Set_Quality with CUSTOM never reloads preset values, so it cannot undo the step
				// made just before it.
				case Quality_TextureQuality.HALF_RESOLUTION:    Set_TextureQuality (Quality_TextureQuality.FULL_RESOLUTION); if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
				case Quality_TextureQuality.QUARTER_RESOLUTION: Set_TextureQuality (Quality_TextureQuality.HALF_RESOLUTION);    if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
				case Quality_TextureQuality.EIGHTH_RESOLUTION:  Set_TextureQuality (Quality_TextureQuality.QUARTER_RESOLUTION);  if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
			}
		}

		/// <summary>
		/// Lowers texture quality one step from FULL towards EIGHTH and stops at EIGHTH. The preset
		/// becomes CUSTOM only when a step was taken.
		/// </summary>
		public void Decrease_TextureQuality() {
			Quality_TextureQuality value = DataManager.GameSettings.quality_TextureQuality;
			switch (value) {
				case Quality_TextureQuality.FULL_RESOLUTION:   Set_TextureQuality (Quality_TextureQuality.HALF_RESOLUTION);  if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
				case Quality_TextureQuality.HALF_RESOLUTION:   Set_TextureQuality (Quality_TextureQuality.QUARTER_RESOLUTION);   if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
				case Quality_TextureQuality.QUARTER_RESOLUTION: Set_TextureQuality (Quality_TextureQuality.EIGHTH_RESOLUTION);    if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
			}
		}

		/// <summary>
		/// Writes the setting and label without touching the preset. That is what lets
		/// SetQualityValues reuse it after a preset load without marking CUSTOM.
		/// </summary>
		public void Set_TextureQuality(Quality_TextureQuality value) {
			DataManager.GameSettings.quality_TextureQuality = value;
			selection_TextureQuality.text_Details.Text = ""+value;
		}

		#endregion

		#region Anisotropics

		/// <summary>
		/// Only two steps exist: OFF to PERTEXTURE, then PERTEXTURE to FORCED_ON. FORCED_ON is left
		/// unchanged, and each real step marks the preset CUSTOM.
		/// </summary>
		public void Increase_AnisotropicTextures() {
			Quality_AnisotropicTextures value = DataManager.GameSettings.quality_AnisotropicTextures;
			switch (value) {
				case Quality_AnisotropicTextures.PERTEXTURE:    Set_AnisotropicTextures (Quality_AnisotropicTextures.FORCED_ON);    if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
				case Quality_AnisotropicTextures.OFF:           Set_AnisotropicTextures (Quality_AnisotropicTextures.PERTEXTURE);   if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
			}
		}

		/// <summary>
		/// Reverse path, FORCED_ON to PERTEXTURE to OFF, ending at OFF with no wrap.
		/// </summary>
		public void Decrease_AnisotropicTextures() {
			Quality_AnisotropicTextures value = DataManager.GameSettings.quality_AnisotropicTextures;
			switch (value) {
				case Quality_AnisotropicTextures.FORCED_ON:   Set_AnisotropicTextures (Quality_AnisotropicTextures.PERTEXTURE);   if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
				case Quality_AnisotropicTextures.PERTEXTURE:   Set_AnisotropicTextures (Quality_AnisotropicTextures.OFF);   if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
			}
		}

		/// <summary>
		/// Plain setter shared by the step handlers and SetQualityValues; it never changes the
		/// preset.
		/// </summary>
		public void Set_AnisotropicTextures(Quality_AnisotropicTextures value) {
			DataManager.GameSettings.quality_AnisotropicTextures = value;
			selection_AnisotropicTextures.text_Details.Text = ""+value;
		}

		#endregion

		#region Antialiasing

		/// <summary>
		/// Anti-aliasing climbs OFF, AA_2X, AA_4X, AA_8X and stops at AA_8X. Each step taken
		/// switches the preset to CUSTOM.
		/// </summary>
		public void Increase_AntiAliasing() {
			Quality_AntiAliasing value = DataManager.GameSettings.quality_AntiAliasing;
			switch (value) {
				case Quality_AntiAliasing.AA_4X:    Set_AntiAliasing (Quality_AntiAliasing.AA_8X);  if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
				case Quality_AntiAliasing.AA_2X:    Set_AntiAliasing (Quality_AntiAliasing.AA_4X);  if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
				case Quality_AntiAliasing.OFF:      Set_AntiAliasing (Quality_AntiAliasing.AA_2X);  if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
			}
		}

		/// <summary>
		/// Descends AA_8X, AA_4X, AA_2X, OFF and stops at OFF.
		/// </summary>
		public void Decrease_AntiAliasing() {
			Quality_AntiAliasing value = DataManager.GameSettings.quality_AntiAliasing;
			switch (value) {
				case Quality_AntiAliasing.AA_8X:   Set_AntiAliasing (Quality_AntiAliasing.AA_4X);  if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
				case Quality_AntiAliasing.AA_4X:   Set_AntiAliasing (Quality_AntiAliasing.AA_2X);  if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
				case Quality_AntiAliasing.AA_2X:   Set_AntiAliasing (Quality_AntiAliasing.OFF);    if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
			}
		}

		/// <summary>
		/// Writes the setting and label only; the preset is left to the callers.
		/// </summary>
		public void Set_AntiAliasing(Quality_AntiAliasing value) {
			DataManager.GameSettings.quality_AntiAliasing = value;
			selection_AntiAliasing.text_Details.Text = ""+value;
		}

		#endregion

		#region Shadows

		/// <summary>
		/// Shadow quality climbs OFF, HARD, SOFT and stops at SOFT.
		/// </summary>
		public void Increase_ShadowQuality() {
			Quality_ShadowQuality value = DataManager.GameSettings.quality_ShadowQuality;
			switch (value) {
				case Quality_ShadowQuality.HARD:     Set_ShadowQuality (Quality_ShadowQuality.SOFT); if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
				case Quality_ShadowQuality.OFF:      Set_ShadowQuality (Quality_ShadowQuality.HARD); if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
			}
		}

		/// <summary>
		/// Shadow quality descends SOFT, HARD, OFF and stops at OFF.
		/// </summary>
		public void Decrease_ShadowQuality() {
			Quality_ShadowQuality value = DataManager.GameSettings.quality_ShadowQuality;
			switch (value) {
				case Quality_ShadowQuality.SOFT:   Set_ShadowQuality (Quality_ShadowQuality.HARD); if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
				case Quality_ShadowQuality.HARD:   Set_ShadowQuality (Quality_ShadowQuality.OFF);  if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
			}
		}

		/// <summary>
		/// Plain setter, also used by SetQualityValues after a preset load.
		/// </summary>
		public void Set_ShadowQuality(Quality_ShadowQuality value) {
			DataManager.GameSettings.quality_ShadowQuality = value;
			selection_ShadowQuality.text_Details.Text = ""+value;
		}

		/// <summary>
		/// Shadow resolution climbs LOW, MEDIUM, HIGH, VERY_HIGH with no wrap, marking CUSTOM on
		/// each step.
		/// </summary>
		public void Increase_ShadowResolution() {
			Quality_ShadowResolution value = DataManager.GameSettings.quality_ShadowResolution;
			switch (value) {
				case Quality_ShadowResolution.HIGH:	        Set_ShadowResolution (Quality_ShadowResolution.VERY_HIGH);  if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
				case Quality_ShadowResolution.MEDIUM:	    Set_ShadowResolution (Quality_ShadowResolution.HIGH);       if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
				case Quality_ShadowResolution.LOW:	        Set_ShadowResolution (Quality_ShadowResolution.MEDIUM);     if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
			}
		}

		/// <summary>
		/// Descends VERY_HIGH to LOW and stops at LOW.
		/// </summary>
		public void Decrease_ShadowResolution() {
			Quality_ShadowResolution value = DataManager.GameSettings.quality_ShadowResolution;
			switch (value) {
				case Quality_ShadowResolution.VERY_HIGH:	Set_ShadowResolution (Quality_ShadowResolution.HIGH);   if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
				case Quality_ShadowResolution.HIGH:		    Set_ShadowResolution (Quality_ShadowResolution.MEDIUM); if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
				case Quality_ShadowResolution.MEDIUM:	    Set_ShadowResolution (Quality_ShadowResolution.LOW);    if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
			}
		}

		/// <summary>
		/// Plain setter for the shadow resolution row.
		/// </summary>
		public void Set_ShadowResolution(Quality_ShadowResolution value) {
			DataManager.GameSettings.quality_ShadowResolution = value;
			selection_ShadowResolution.text_Details.Text = ""+value;
		}

		/// <summary>
		/// Only CLOSE_FIT has a case, so increasing from STABLE_FIT does nothing. Together with
		/// Decrease_ShadowProjection, this makes the row a two-position switch.
		/// </summary>
		public void Increase_ShadowProjection() {
			Quality_ShadowProjection value = DataManager.GameSettings.quality_ShadowProjection;
			switch (value) {
				case Quality_ShadowProjection.CLOSE_FIT:    Set_ShadowProjection (Quality_ShadowProjection.STABLE_FIT); if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
			}
		}

		/// <summary>
		/// Only STABLE_FIT has a case; decreasing from CLOSE_FIT leaves it unchanged.
		/// </summary>
		public void Decrease_ShadowProjection() {
			Quality_ShadowProjection value = DataManager.GameSettings.quality_ShadowProjection;
			switch (value) {
				case Quality_ShadowProjection.STABLE_FIT:   Set_ShadowProjection (Quality_ShadowProjection.CLOSE_FIT); if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
			}
		}

		/// <summary>
		/// Plain setter for the shadow projection row.
		/// </summary>
		public void Set_ShadowProjection(Quality_ShadowProjection value) {
			DataManager.GameSettings.quality_ShadowProjection = value;
			selection_ShadowProjection.text_Details.Text = ""+value;
		}

		/// <summary>
		/// Slider callback. GetValueFromSlider maps the slider position into 0 to 200, and
		/// Mathf.Round drops the fraction, so 137.6 becomes 138; an exact half goes to the even
		/// neighbour, so 136.5 gives 136. Unlike the private overload, this one also marks the
		/// preset CUSTOM.
		/// </summary>
		public void SetQuality_Shadow_Distance(UISlider slider) {
			SetQuality_Shadow_Distance (Mathf.Round (Options.GetValueFromSlider (slider.Value, 0f, 200f)));
			if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }
		}

        /// <summary>
        /// Stores the value and redraws the slider with the same 0 to 200 range used to read it, so
        /// the handle moves to the rounded position. Text[0] is written only when the Text array is
        /// non-empty, which avoids an index error on a slider without a label. The ""+value text
        /// uses the float's culture-dependent ToString.
        /// </summary>
        private void SetQuality_Shadow_Distance(float value) {
            DataManager.GameSettings.quality_ShadowDistance = value;
            slider_Quality_Shadow_Distance.SetSliderValue (Options.GetSliderValue (value, 0f, 200f));
            if (slider_Quality_Shadow_Distance.Text.Length > 0) { slider_Quality_Shadow_Distance.Text[0].SetText (""+value); }
        }

		public void Increase_ShadowCascades() {
			Quality_ShadowCascades value = DataManager.GameSettings.quality_ShadowCascades;
			switch (value) {
				case Quality_ShadowCascades.TWO:    Set_ShadowCascades (Quality_ShadowCascades.FOUR);   if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
				case Quality_ShadowCascades.OFF:    Set_ShadowCascades (Quality_ShadowCascades.TWO);    if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
			}
		}

		public void Decrease_ShadowCascades() {
			Quality_ShadowCascades value = DataManager.GameSettings.quality_ShadowCascades;
			switch (value) {
				case Quality_ShadowCascades.FOUR:   Set_ShadowCascades (Quality_ShadowCascades.TWO);    if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
				case Quality_ShadowCascades.TWO:    Set_ShadowCascades (Quality_ShadowCascades.OFF);    if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
			}
		}

		public void Set_ShadowCascades(Quality_ShadowCascades value) {
			DataManager.GameSettings.quality_ShadowCascades = value;
			selection_ShadowCascades.text_Details.Text = ""+value;
		}

		#endregion

		#region Blending

		public void Increase_BlendWeights() {
			Quality_BlendWeights value = DataManager.GameSettings.quality_BlendWeights;
			switch (value) {
				case Quality_BlendWeights.MEDIUM:   Set_BlendWeights (Quality_BlendWeights.HIGH);   if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
				case Quality_BlendWeights.LOW:      Set_BlendWeights (Quality_BlendWeights.MEDIUM); if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
			}
		}

		public void Decrease_BlendWeights() {
			Quality_BlendWeights value = DataManager.GameSettings.quality_BlendWeights;
			switch (value) {
				case Quality_BlendWeights.HIGH:     Set_BlendWeights (Quality_BlendWeights.MEDIUM); if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
				case Quality_BlendWeights.MEDIUM:   Set_BlendWeights (Quality_BlendWeights.LOW);    if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }   break;
			}
		}

		public void Set_BlendWeights(Quality_BlendWeights value) {
			DataManager.GameSettings.quality_BlendWeights = value;
			selection_BlendWeights.text_Details.Text = ""+value;
		}

		#endregion

		/// <summary>
		/// Widget callback for VSync. SetToggle_VSync does the store and the redraw, and this
		/// wrapper adds the switch to CUSTOM even when the state did not change.
		/// </summary>
		public void Toggle_VSync(bool state) {
			SetToggle_VSync (state); 
			if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }
		}

        /// <summary>
        /// Store-and-redraw half of the VSync pair. It has no preset side effect, so
        /// SetQualityValues can call it.
        /// </summary>
        private void SetToggle_VSync(bool state) {
			DataManager.GameSettings.quality_UseVSync = state;
			toggle_VSync.SetToggleState (state);
		}

		/// <summary>
		/// Maps the slider into 0 to 2 and passes it through Options.Round with precision argument
		/// 2 before storing. Because this is a user change to a quality item, it then marks the
		/// preset CUSTOM.
		/// </summary>
		public void SetQuality_Other_LevelOfDetail(UISlider slider) {
			SetQuality_Other_LevelOfDetail (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 2f), 2));
			if (DataManager.GameSettings.quality_Quality != Quality.CUSTOM) { Set_Quality (Quality.CUSTOM); }
		}

        /// <summary>
        /// Stores the level of detail and redraws its slider over the same 0 to 2 range.
        /// </summary>
        private void SetQuality_Other_LevelOfDetail(float value) {
            DataManager.GameSettings.quality_LevelOfDetail = value;
            slider_Quality_Other_LevelOfDetail.SetSliderValue (Options.GetSliderValue (value, 0f, 2f));
            if (slider_Quality_Other_LevelOfDetail.Text.Length > 0) { slider_Quality_Other_LevelOfDetail.Text[0].SetText (""+value); }
        }

		#endregion

		#region Water

		/// <summary>
		/// Draws the three water rows straight from the stored settings; no preset logic is
		/// involved in this group.
		/// </summary>
		private void InitializeWaterValues() {
			Set_WaterQuality (DataManager.GameSettings.water_WaterQuality);
			SetToggle_useWaterReflection (DataManager.GameSettings.water_UseWaterReflection);
			SetToggle_useWaterDisplacement (DataManager.GameSettings.water_UseWaterDisplacement);
		}

		/// <summary>
		/// Water quality climbs LOW, MEDIUM, HIGH and stops at HIGH.
		/// </summary>
		public void Increase_WaterQuality() {
			WaterQuality value = DataManager.GameSettings.water_WaterQuality;
			switch (value) {
				case WaterQuality.MEDIUM:   Set_WaterQuality (WaterQuality.HIGH);   break;
				case WaterQuality.LOW:      Set_WaterQuality (WaterQuality.MEDIUM); break;
			}
		}

		/// <summary>
		/// Water quality descends HIGH, MEDIUM, LOW and stops at LOW.
		/// </summary>
		public void Decrease_WaterQuality() {
			WaterQuality value = DataManager.GameSettings.water_WaterQuality;
			switch (value) {
				case WaterQuality.HIGH:     Set_WaterQuality (WaterQuality.MEDIUM); break;
				case WaterQuality.MEDIUM:   Set_WaterQuality (WaterQuality.LOW);    break;
			}
		}

		/// <summary>
		/// Writes the water quality setting and shows its enum name.
		/// </summary>
		public void Set_WaterQuality(WaterQuality value) {
			DataManager.GameSettings.water_WaterQuality = value;
			selection_WaterQuality.text_Details.Text = ""+value;
		}

		/// <summary>
		/// The public handler only forwards. Water toggles carry no preset bookkeeping, so both
		/// layers have the same effect.
		/// </summary>
		public void Toggle_useWaterReflection(bool state) {
			SetToggle_useWaterReflection(state);
		}

        /// <summary>
        /// Stores the reflection flag and sets the row's toggle state.
        /// </summary>
        private void SetToggle_useWaterReflection(bool state) {
			DataManager.GameSettings.water_UseWaterReflection = state;
			toggle_useWaterReflection.SetToggleState (state);
		}

		/// <summary>
		/// Forwards the displacement toggle with no extra work.
		/// </summary>
		public void Toggle_useWaterDisplacement(bool state) {
			SetToggle_useWaterDisplacement(state);
		}
	
        /// <summary>
        /// Stores the displacement flag and sets the row's toggle state.
        /// </summary>
        private void SetToggle_useWaterDisplacement(bool state) {
			DataManager.GameSettings.water_UseWaterDisplacement = state;
			toggle_useWaterDisplacement.SetToggleState (state);
		}

		#endregion

		#region Camera

		/// <summary>
		/// Reads every camera setting and pushes it into its widget through the private or Set_
		/// methods. None of these read the widgets back, so running this again, as Reset does, only
		/// redraws. Several setters use names that differ from the settings they write; the pairs
		/// are noted at each setter.
		/// </summary>
		private void InitializeCameraValues() {
			SetToggle_Bloom (DataManager.GameSettings.Bloom);
			Set_BloomType (DataManager.GameSettings.BloomType);
			SetCamera_Bloom_Intensity (DataManager.GameSettings.Bloom_Intensity);
			Set_BloomThreshType (DataManager.GameSettings.BloomThresholdMethod);
			SetCamera_Bloom_Threshold (DataManager.GameSettings.Bloom_Threshold);
			SetCamera_Bloom_Knee (DataManager.GameSettings.Bloom_Knee);
			SetCamera_Bloom_BlurPasses (DataManager.GameSettings.Bloom_BlurPasses);
			SetCamera_Bloom_Radius (DataManager.GameSettings.Bloom_Radius);
			SetToggle_BloomStability (DataManager.GameSettings.BloomStabilityBuffer);
			Set_BloomDownsampleEnum (DataManager.GameSettings.BloomDownsample);
			SetToggle_BloomUseScreenBlend (DataManager.GameSettings.BloomUseScreenBlend);
			SetToggle_BloomFlares (DataManager.GameSettings.BloomFlares);
			// Bloom_FlareIntensity is drawn by the FlareStrength setter, and the next two lines
			// show FlareGhostSpacing and FlareChromaticAberration through the GhostDispersal and
			// ChromaticDistortion setters.
			SetCamera_Bloom_FlareStrength (DataManager.GameSettings.Bloom_FlareIntensity);
			SetCamera_Bloom_FlareHaloWidth (DataManager.GameSettings.Bloom_FlareHaloWidth);
			SetCamera_Bloom_FlareGhostDispersal (DataManager.GameSettings.Bloom_FlareGhostSpacing);
			SetCamera_Bloom_FlareChromaticDistortion (DataManager.GameSettings.Bloom_FlareChromaticAberration);
			SetCamera_Bloom_FlareNumberGhosts (DataManager.GameSettings.Bloom_FlareNumberOfGhosts);
			SetToggle_Vignette (DataManager.GameSettings.Vignette);
			// Vignette_Intensity is drawn by SetCamera_Vignette_Strength.
			SetCamera_Vignette_Strength (DataManager.GameSettings.Vignette_Intensity);
			SetCamera_Vignette_Start (DataManager.GameSettings.Vignette_Start);
			SetCamera_Vignette_End (DataManager.GameSettings.Vignette_End);
			SetToggle_Noise (DataManager.GameSettings.FilmicNoise);
			SetCamera_Noise_Intensity (DataManager.GameSettings.Noise_Intensity);
			SetToggle_ChromaticAberration (DataManager.GameSettings.ChromaticAberration);
			Set_AberrationType (DataManager.GameSettings.AberrationType);
			SetCamera_Chromatic_Intensity (DataManager.GameSettings.Chromatic_Intensity);
			// Chromatic_Start and Chromatic_End are drawn by the DistanceOne and DistanceTwo
			// setters respectively.
			SetCamera_Chromatic_DistanceOne (DataManager.GameSettings.Chromatic_Start);
			SetCamera_Chromatic_DistanceTwo (DataManager.GameSettings.Chromatic_End);
			SetToggle_ChromaticBlur (DataManager.GameSettings.ChromaticBlurEdges);
			SetCamera_Chromatic_BlurWidth (DataManager.GameSettings.Chromatic_EdgeBlurAmount);
            SetToggle_Tonemap(DataManager.GameSettings.Tonemap);
            Set_TonemapType(DataManager.GameSettings.TonemapType);
            SetToggle_Brightness(DataManager.GameSettings.Brightness);
            SetCamera_Brightness_Intensity(DataManager.GameSettings.Brightness_Intensity);
            SetCamera_Brightness_Cutoff(DataManager.GameSettings.Brightness_Cutoff);
            SetCamera_Brightness_Softness(DataManager.GameSettings.Brightness_CutoffSoftness);
            SetToggle_Exposure(DataManager.GameSettings.ExposureAdaptation);
            SetCamera_Exposure_Speed(DataManager.GameSettings.Exposure_Speed);
            // Exposure_Offset is drawn by the MiddleGrey setter, and the next two lines show the
            // minimum and maximum through the LowerLimit and UpperLimit setters.
            SetCamera_Exposure_MiddleGrey(DataManager.GameSettings.Exposure_Offset);
            SetCamera_Exposure_LowerLimit(DataManager.GameSettings.Exposure_MinimumExposure);
            SetCamera_Exposure_UpperLimit(DataManager.GameSettings.Exposure_MaximumExposure);
            SetToggle_GammaCorrection(DataManager.GameSettings.GammaCorrection);
            SetCamera_Gamma_Value(DataManager.GameSettings.Gamma_Value);
            SetToggle_Dof(DataManager.GameSettings.DepthOfField);
            SetCamera_DoF_Radius(DataManager.GameSettings.DoF_Radius);
            Set_DoFSampleAmount(DataManager.GameSettings.DoFSampleAmount);
            SetCamera_DoF_BokehFactor(DataManager.GameSettings.DoF_BokehFactor);
            SetCamera_DoF_FocusPoint(DataManager.GameSettings.DoF_FocusPoint);
            // DoF_FocusRange is drawn by SetCamera_DoF_FocusDistance; the near range below follows
            // the same naming.
            SetCamera_DoF_FocusDistance(DataManager.GameSettings.DoF_FocusRange);
            SetToggle_DofBlurSkybox(DataManager.GameSettings.DofBlurSkybox);
            SetToggle_NearDofBlur(DataManager.GameSettings.NearDofBlur);
            SetCamera_DoF_NearFocusPoint(DataManager.GameSettings.DoF_NearFocusPoint);
            SetCamera_DoF_NearFocusDistance(DataManager.GameSettings.DoF_NearFocusRange);
            Set_DoFDownsample(DataManager.GameSettings.DoFDownsample);
            SetToggle_LUT(DataManager.GameSettings.ColorCorrectionLUT);
            // The ColorEnhance settings are handled by the Colorify methods.
            SetToggle_Colorify(DataManager.GameSettings.ColorEnhance);
            SetCamera_Colorify_Amount(DataManager.GameSettings.ColorEnhance_Intensity);
            SetToggle_Sharpen(DataManager.GameSettings.Sharpen);
            SetCamera_Sharpen_Amount(DataManager.GameSettings.Sharpen_Intensity);
            SetToggle_AmbientObscurance(DataManager.GameSettings.AmbientObscurance);
            SetCamera_AO_Intensity(DataManager.GameSettings.AO_Intensity);
            SetCamera_AO_Radius(DataManager.GameSettings.AO_Radius);
            Set_AOSampleCount(DataManager.GameSettings.AOSampleCount);
            // AO_BlurPasses is drawn by SetCamera_AO_BlurIterations, and DepthMethod on the next
            // line goes through Set_OcclusionSource.
            SetCamera_AO_BlurIterations(DataManager.GameSettings.AO_BlurPasses);
            Set_OcclusionSource(DataManager.GameSettings.DepthMethod);
            SetToggle_AODownsample(DataManager.GameSettings.AODownsample);
            SetCamera_AO_LightingContribution(DataManager.GameSettings.AO_LightingContribution);
            SetCamera_AO_Bias(DataManager.GameSettings.AO_Bias);
            Set_AOBlurType(DataManager.GameSettings.AOBlurType);
            SetToggle_AODistanceCutoff(DataManager.GameSettings.AODistanceCutoff);
            SetCamera_AO_DistanceCutoffStart(DataManager.GameSettings.AO_DistanceCutoffStart);
            SetCamera_AO_DistanceCutoffLength(DataManager.GameSettings.AO_DistanceCutoffRange);
            SetCamera_AO_Contrast(DataManager.GameSettings.AO_Contrast);
            SetToggle_Godrays(DataManager.GameSettings.Godrays);
            SetCamera_Godrays_Weight(DataManager.GameSettings.Godrays_Weight);
            SetCamera_Godrays_Decay(DataManager.GameSettings.Godrays_Decay);
            SetCamera_Godrays_Exposure(DataManager.GameSettings.Godrays_Exposure);
            SetCamera_Godrays_Density(DataManager.GameSettings.Godrays_Density);
            Set_GodrayDownsample(DataManager.GameSettings.GodrayDownsample);
		}

        /// <summary>
        /// Every camera toggle pair has this shape: the public method is the widget callback, and
        /// the private one stores the boolean and sets the toggle, so InitializeCameraValues can
        /// reuse it.
        /// </summary>
        public void Toggle_Bloom(bool state) {
			SetToggle_Bloom (state);
		}

        /// <summary>
        /// Stores the bloom flag and sets the toggle state.
        /// </summary>
        private void SetToggle_Bloom(bool state) {
			DataManager.GameSettings.Bloom = state;
			toggle_Bloom.SetToggleState (state);
		}

		/// <summary>
		/// Widget callback for the screen-blend toggle.
		/// </summary>
		public void Toggle_BloomUseScreenBlend(bool state) {
			SetToggle_BloomUseScreenBlend (state);
		}

        /// <summary>
        /// Stores BloomUseScreenBlend and sets the toggle state.
        /// </summary>
        private void SetToggle_BloomUseScreenBlend(bool state) {
			DataManager.GameSettings.BloomUseScreenBlend = state;
			toggle_BloomUseScreenBlend.SetToggleState (state);
		}

		/// <summary>
		/// With only two cases, both increasing and decreasing flip between HDR and Simple.
		/// </summary>
		public void Increase_BloomType() {
			BloomType value = DataManager.GameSettings.BloomType;
			switch (value) {
			    case BloomType.HDR:     Set_BloomType (BloomType.Simple);   break;
                case BloomType.Simple:  Set_BloomType (BloomType.HDR);   break;
			}
		}

		/// <summary>
		/// Identical effect to Increase_BloomType: each press swaps the two bloom types.
		/// </summary>
		public void Decrease_BloomType() {
			BloomType value = DataManager.GameSettings.BloomType;
			switch (value) {
                case BloomType.Simple:  Set_BloomType (BloomType.HDR);   break;
			    case BloomType.HDR:     Set_BloomType (BloomType.Simple);   break;
			}
		}

		/// <summary>
		/// Writes the bloom type and shows its enum name.
		/// </summary>
		public void Set_BloomType(BloomType value) {
			DataManager.GameSettings.BloomType = value;
			selection_BloomType.text_Details.Text = ""+value;
		}

		/// <summary>
		/// Cycles forward Gradual, Highlights, Quadratic and then wraps back to Gradual, so the
		/// last option leads to the first.
		/// </summary>
		public void Increase_BloomThreshType() {
			BloomThreshholdType value = DataManager.GameSettings.BloomThresholdMethod;
			switch (value) {
                case BloomThreshholdType.Gradual:   Set_BloomThreshType (BloomThreshholdType.Highlights);   break;
                case BloomThreshholdType.Highlights:	Set_BloomThreshType (BloomThreshholdType.Quadratic);    break;
				case BloomThreshholdType.Quadratic:	Set_BloomThreshType (BloomThreshholdType.Gradual);      break;
			}
		}

		/// <summary>
		/// Same cycle backwards: Quadratic to Highlights to Gradual, and Gradual wraps to
		/// Quadratic.
		/// </summary>
		public void Decrease_BloomThreshType() {
			BloomThreshholdType value = DataManager.GameSettings.BloomThresholdMethod;
			switch (value) {
                case BloomThreshholdType.Gradual:   Set_BloomThreshType (BloomThreshholdType.Quadratic);  break;
				case BloomThreshholdType.Highlights:	Set_BloomThreshType (BloomThreshholdType.Gradual);  break;
				case BloomThreshholdType.Quadratic:	Set_BloomThreshType (BloomThreshholdType.Highlights);    break;
			}
		}

		/// <summary>
		/// Writes BloomThresholdMethod and labels the threshold-method row.
		/// </summary>
		public void Set_BloomThreshType(BloomThreshholdType value) {
			DataManager.GameSettings.BloomThresholdMethod = value;
			selection_BloomThresholdMethod.text_Details.Text = ""+value;
		}

		/// <summary>
		/// Wrapping cycle None, Half, Quarter, Eighth and back to None.
		/// </summary>
		public void Increase_BloomDownsampleEnum() {
			BloomDownsampleAmount value = DataManager.GameSettings.BloomDownsample;
			switch (value) {
                case BloomDownsampleAmount.None:    Set_BloomDownsampleEnum (BloomDownsampleAmount.Half);   break;
                case BloomDownsampleAmount.Half:    Set_BloomDownsampleEnum (BloomDownsampleAmount.Quarter);    break;
                case BloomDownsampleAmount.Quarter: Set_BloomDownsampleEnum (BloomDownsampleAmount.Eighth);    break;
                case BloomDownsampleAmount.Eighth:  Set_BloomDownsampleEnum (BloomDownsampleAmount.None); break;
			}
		}

		/// <summary>
		/// Reverse of the cycle above, so None goes to Eighth.
		/// </summary>
		public void Decrease_BloomDownsampleEnum() {
			BloomDownsampleAmount value = DataManager.GameSettings.BloomDownsample;
			switch (value) {
                case BloomDownsampleAmount.None:    Set_BloomDownsampleEnum (BloomDownsampleAmount.Eighth);   break;
                case BloomDownsampleAmount.Half:    Set_BloomDownsampleEnum (BloomDownsampleAmount.None);    break;
                case BloomDownsampleAmount.Quarter:    Set_BloomDownsampleEnum (BloomDownsampleAmount.Half);    break;
                case BloomDownsampleAmount.Eighth: Set_BloomDownsampleEnum (BloomDownsampleAmount.Quarter);    break;
			}
		}

		/// <summary>
		/// Writes BloomDownsample and shows its enum name.
		/// </summary>
		public void Set_BloomDownsampleEnum(BloomDownsampleAmount value) {
			DataManager.GameSettings.BloomDownsample = value;
			selection_BloomDownsample.text_Details.Text = ""+value;
		}
            
		/// <summary>
		/// Blur passes are whole numbers. The 0 to 3 reading is rounded by Mathf.RoundToInt, so 2.4
		/// gives 2 and 2.6 gives 3, and the int overload below is chosen.
		/// </summary>
		public void SetCamera_Bloom_BlurPasses(UISlider slider) {
			SetCamera_Bloom_BlurPasses (Mathf.RoundToInt (Options.GetValueFromSlider (slider.Value, 0f, 3f)));
		}

        /// <summary>
        /// Stores the integer and redraws the slider over the same 0 to 3 range.
        /// </summary>
        private void SetCamera_Bloom_BlurPasses(int value) {
			DataManager.GameSettings.Bloom_BlurPasses = value;
			slider_Camera_Bloom_BlurPasses.SetSliderValue (Options.GetSliderValue (value, 0, 3));
			if (slider_Camera_Bloom_BlurPasses.Text.Length > 0) { slider_Camera_Bloom_BlurPasses.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Maps the slider into 0 to 5 and applies Options.Round with precision argument 1 before
		/// storing.
		/// </summary>
		public void SetCamera_Bloom_Intensity(UISlider slider) {
			SetCamera_Bloom_Intensity (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 5f), 1));
		}

        /// <summary>
        /// Stores Bloom_Intensity and redraws over 0 to 5.
        /// </summary>
        private void SetCamera_Bloom_Intensity(float value) {
			DataManager.GameSettings.Bloom_Intensity = value;
			slider_Camera_Bloom_Intensity.SetSliderValue (Options.GetSliderValue (value, 0f, 5f));
			if (slider_Camera_Bloom_Intensity.Text.Length > 0) { slider_Camera_Bloom_Intensity.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Threshold is the only bloom slider whose range goes below zero, -2 to 2. The same limits
		/// are used here and when redrawing.
		/// </summary>
		public void SetCamera_Bloom_Threshold(UISlider slider) {
			SetCamera_Bloom_Threshold (Options.Round (Options.GetValueFromSlider (slider.Value, -2f, 2f), 1));
		}

        /// <summary>
        /// Stores Bloom_Threshold and redraws over -2 to 2.
        /// </summary>
        private void SetCamera_Bloom_Threshold(float value) {
			DataManager.GameSettings.Bloom_Threshold = value;
			slider_Camera_Bloom_Threshold.SetSliderValue (Options.GetSliderValue (value, -2f, 2f));
			if (slider_Camera_Bloom_Threshold.Text.Length > 0) { slider_Camera_Bloom_Threshold.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Bloom radius spans 0 to 8, with precision argument 1.
		/// </summary>
		public void SetCamera_Bloom_Radius(UISlider slider) {
			SetCamera_Bloom_Radius (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 8f), 1));
		}

		/// <summary>
		/// Stores Bloom_Radius and redraws over 0 to 8.
		/// </summary>
		private void SetCamera_Bloom_Radius(float value) {
			DataManager.GameSettings.Bloom_Radius = value;
			slider_Camera_Bloom_Radius.SetSliderValue (Options.GetSliderValue (value, 0f, 8f));
			if (slider_Camera_Bloom_Radius.Text.Length > 0) { slider_Camera_Bloom_Radius.Text[0].SetText (""+value); }
		}


		/// <summary>
		/// Knee spans 0 to 2, with precision argument 2.
		/// </summary>
		public void SetCamera_Bloom_Knee(UISlider slider) {
			SetCamera_Bloom_Knee (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 2f), 2));
		}

        /// <summary>
        /// Stores Bloom_Knee and redraws over 0 to 2.
        /// </summary>
        private void SetCamera_Bloom_Knee(float value) {
			DataManager.GameSettings.Bloom_Knee = value;
			slider_Camera_Bloom_Knee.SetSliderValue (Options.GetSliderValue (value, 0f, 2f));
			if (slider_Camera_Bloom_Knee.Text.Length > 0) { slider_Camera_Bloom_Knee.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Widget callback for the stability buffer toggle.
		/// </summary>
		public void Toggle_BloomStability(bool state) {
			SetToggle_BloomStability(state);
		}

        /// <summary>
        /// Stores BloomStabilityBuffer and sets the toggle state.
        /// </summary>
        private void SetToggle_BloomStability(bool state) {
			DataManager.GameSettings.BloomStabilityBuffer = state;
			toggle_BloomStabilityBuffer.SetToggleState (state);
		}

		/// <summary>
		/// Widget callback for the flares toggle.
		/// </summary>
		public void Toggle_BloomFlares(bool state) {
			SetToggle_BloomFlares(state);
		}

        /// <summary>
        /// Stores BloomFlares and sets the toggle state.
        /// </summary>
        private void SetToggle_BloomFlares(bool state) {
			DataManager.GameSettings.BloomFlares = state;
			toggle_BloomFlares.SetToggleState (state);
		}

        /// <summary>
        /// Despite the Strength name, this writes Bloom_FlareIntensity and drives
        /// slider_Camera_Bloom_FlareIntensity. The range is 0 to 2, with precision argument 2.
        /// </summary>
        public void SetCamera_Bloom_FlareStrength(UISlider slider) {
			SetCamera_Bloom_FlareStrength (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 2f), 2));
		}

        /// <summary>
        /// Stores the flare intensity and redraws over 0 to 2.
        /// </summary>
        private void SetCamera_Bloom_FlareStrength(float value) {
			DataManager.GameSettings.Bloom_FlareIntensity = value;
			slider_Camera_Bloom_FlareIntensity.SetSliderValue (Options.GetSliderValue (value, 0f, 2f));
			if (slider_Camera_Bloom_FlareIntensity.Text.Length > 0) { slider_Camera_Bloom_FlareIntensity.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Halo width spans 0 to 2, with precision argument 2.
		/// </summary>
		public void SetCamera_Bloom_FlareHaloWidth(UISlider slider) {
			SetCamera_Bloom_FlareHaloWidth (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 2f), 2));
		}

        /// <summary>
        /// Stores Bloom_FlareHaloWidth and redraws over 0 to 2.
        /// </summary>
        private void SetCamera_Bloom_FlareHaloWidth(float value) {
			DataManager.GameSettings.Bloom_FlareHaloWidth = value;
			slider_Camera_Bloom_FlareHaloWidth.SetSliderValue (Options.GetSliderValue (value, 0f, 2f));
			if (slider_Camera_Bloom_FlareHaloWidth.Text.Length > 0) { slider_Camera_Bloom_FlareHaloWidth.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Writes Bloom_FlareGhostSpacing over 0 to 2, despite the Dispersal name.
		/// </summary>
		public void SetCamera_Bloom_FlareGhostDispersal(UISlider slider) {
			SetCamera_Bloom_FlareGhostDispersal (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 2f), 2));
		}

		/// <summary>
		/// Stores the ghost spacing and redraws slider_Camera_Bloom_FlareGhostSpacing.
		/// </summary>
		private void SetCamera_Bloom_FlareGhostDispersal(float value) {
			DataManager.GameSettings.Bloom_FlareGhostSpacing = value;
			slider_Camera_Bloom_FlareGhostSpacing.SetSliderValue (Options.GetSliderValue (value, 0f, 2f));
			if (slider_Camera_Bloom_FlareGhostSpacing.Text.Length > 0) { slider_Camera_Bloom_FlareGhostSpacing.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Writes Bloom_FlareChromaticAberration over 0 to 2, despite the Distortion name.
		/// </summary>
		public void SetCamera_Bloom_FlareChromaticDistortion(UISlider slider) {
			SetCamera_Bloom_FlareChromaticDistortion (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 2f), 2));
		}

        /// <summary>
        /// Stores the flare chromatic value and redraws its slider.
        /// </summary>
        private void SetCamera_Bloom_FlareChromaticDistortion(float value) {
			DataManager.GameSettings.Bloom_FlareChromaticAberration = value;
			slider_Camera_Bloom_FlareChromaticAberration.SetSliderValue (Options.GetSliderValue (value, 0f, 2f));
			if (slider_Camera_Bloom_FlareChromaticAberration.Text.Length > 0) { slider_Camera_Bloom_FlareChromaticAberration.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Ghost count is an integer from 0 to 8 rounded by Mathf.RoundToInt. For example, 5.5
		/// gives 6, since halves go to the even neighbour.
		/// </summary>
		public void SetCamera_Bloom_FlareNumberGhosts(UISlider slider) {
			SetCamera_Bloom_FlareNumberGhosts (Mathf.RoundToInt (Options.GetValueFromSlider (slider.Value, 0, 8)));
		}

        /// <summary>
        /// Stores Bloom_FlareNumberOfGhosts and redraws over 0 to 8.
        /// </summary>
        private void SetCamera_Bloom_FlareNumberGhosts(int value) {
			DataManager.GameSettings.Bloom_FlareNumberOfGhosts = value;
			slider_Camera_Bloom_FlareNumberOfGhosts.SetSliderValue (Options.GetSliderValue (value, 0, 8));
			if (slider_Camera_Bloom_FlareNumberOfGhosts.Text.Length > 0) { slider_Camera_Bloom_FlareNumberOfGhosts.Text[0].SetText (""+value); }
		}

        /// <summary>
        /// Widget callback for the vignette toggle.
        /// </summary>
        public void Toggle_Vignette(bool state) {
			SetToggle_Vignette (state);
		}

        /// <summary>
        /// Stores the vignette flag and sets the toggle state.
        /// </summary>
        private void SetToggle_Vignette(bool state) {
			DataManager.GameSettings.Vignette = state;
			toggle_Vignette.SetToggleState (state);
		}

		/// <summary>
		/// Vignette start spans 0 to 1, with precision argument 2. Start and end are stored
		/// independently of each other.
		/// </summary>
		public void SetCamera_Vignette_Start(UISlider slider) {
			SetCamera_Vignette_Start (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 1f), 2));
		}

        /// <summary>
        /// Stores Vignette_Start and redraws over 0 to 1.
        /// </summary>
        private void SetCamera_Vignette_Start(float value) {
			DataManager.GameSettings.Vignette_Start = value;
			slider_Camera_Vignette_Start.SetSliderValue (Options.GetSliderValue (value, 0f, 1f));
			if (slider_Camera_Vignette_Start.Text.Length > 0) { slider_Camera_Vignette_Start.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Vignette end spans 0 to 1, with precision argument 2.
		/// </summary>
		public void SetCamera_Vignette_End(UISlider slider) {
			SetCamera_Vignette_End (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 1f), 2));
		}

        /// <summary>
        /// Stores Vignette_End and redraws over 0 to 1.
        /// </summary>
        private void SetCamera_Vignette_End(float value) {
			DataManager.GameSettings.Vignette_End = value;
			slider_Camera_Vignette_End.SetSliderValue (Options.GetSliderValue (value, 0f, 1f));
			if (slider_Camera_Vignette_End.Text.Length > 0) { slider_Camera_Vignette_End.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Writes Vignette_Intensity, despite the Strength name, over 0 to 1.
		/// </summary>
		public void SetCamera_Vignette_Strength(UISlider slider) {
			SetCamera_Vignette_Strength (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 1f), 2));
		}

        /// <summary>
        /// Stores the vignette intensity and redraws slider_Camera_Vignette_Intensity.
        /// </summary>
        private void SetCamera_Vignette_Strength(float value) {
			DataManager.GameSettings.Vignette_Intensity = value;
			slider_Camera_Vignette_Intensity.SetSliderValue (Options.GetSliderValue (value, 0f, 1f));
			if (slider_Camera_Vignette_Intensity.Text.Length > 0) { slider_Camera_Vignette_Intensity.Text[0].SetText (""+value); }
		}

        /// <summary>
        /// Widget callback for filmic noise.
        /// </summary>
        public void Toggle_Noise(bool state) {
			SetToggle_Noise (state);
		}

        /// <summary>
        /// Stores FilmicNoise and sets toggle_FilmicNoise.
        /// </summary>
        private void SetToggle_Noise(bool state) {
			DataManager.GameSettings.FilmicNoise = state;
			toggle_FilmicNoise.SetToggleState (state);
		}

        /// <summary>
        /// Noise intensity spans 0 to 1, with precision argument 2.
        /// </summary>
        public void SetCamera_Noise_Intensity(UISlider slider) {
			SetCamera_Noise_Intensity (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 1f), 2));
		}

        /// <summary>
        /// Stores Noise_Intensity and redraws over 0 to 1.
        /// </summary>
        private void SetCamera_Noise_Intensity(float value) {
			DataManager.GameSettings.Noise_Intensity = value;
			slider_Camera_Noise_Intensity.SetSliderValue (Options.GetSliderValue (value, 0f, 1f));
			if (slider_Camera_Noise_Intensity.Text.Length > 0) { slider_Camera_Noise_Intensity.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Widget callback for chromatic aberration.
		/// </summary>
		public void Toggle_ChromaticAberration(bool state) {
			SetToggle_ChromaticAberration (state);
		}

        /// <summary>
        /// Stores ChromaticAberration and sets the toggle state.
        /// </summary>
        private void SetToggle_ChromaticAberration(bool state) {
			DataManager.GameSettings.ChromaticAberration = state;
			toggle_ChromaticAberration.SetToggleState (state);
		}

		/// <summary>
		/// Does not wrap: Full goes to Vertical, Vertical goes to Vignette, and Vignette is left
		/// unchanged.
		/// </summary>
		public void Increase_AberrationType() {
			AberrationType value = DataManager.GameSettings.AberrationType;
			switch (value) {
                case AberrationType.Full:       Set_AberrationType (AberrationType.Vertical);   break;
				case AberrationType.Vertical:   Set_AberrationType (AberrationType.Vignette);  break;
			}
		}

		/// <summary>
		/// Steps back from Vignette to Vertical to Full, and Full is left unchanged.
		/// </summary>
		public void Decrease_AberrationType() {
            AberrationType value = DataManager.GameSettings.AberrationType;
			switch (value) {
                case AberrationType.Vignette:   Set_AberrationType (AberrationType.Vertical);   break;
                case AberrationType.Vertical:   Set_AberrationType (AberrationType.Full);   break;
			}
		}

		/// <summary>
		/// Writes AberrationType and shows its enum name.
		/// </summary>
		public void Set_AberrationType(AberrationType value) {
			DataManager.GameSettings.AberrationType = value;
			selection_AberrationType.text_Details.Text = ""+value;
		}

		/// <summary>
		/// Writes Chromatic_Start over 0 to 1, with precision argument 2.
		/// </summary>
		public void SetCamera_Chromatic_DistanceOne(UISlider slider) {
			SetCamera_Chromatic_DistanceOne (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 1f), 2));
		}
        
		/// <summary>
		/// Stores the start value and redraws slider_Camera_Chromatic_Start.
		/// </summary>
		private void SetCamera_Chromatic_DistanceOne(float value) {
			DataManager.GameSettings.Chromatic_Start = value;
			slider_Camera_Chromatic_Start.SetSliderValue (Options.GetSliderValue (value, 0f, 1f));
			if (slider_Camera_Chromatic_Start.Text.Length > 0) { slider_Camera_Chromatic_Start.Text[0].SetText (""+value); }
		}

        /// <summary>
        /// Writes Chromatic_End over 0 to 1, with precision argument 2.
        /// </summary>
        public void SetCamera_Chromatic_DistanceTwo(UISlider slider) {
			SetCamera_Chromatic_DistanceTwo (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 1f), 2));
		}
            
		/// <summary>
		/// Stores the end value and redraws slider_Camera_Chromatic_End.
		/// </summary>
		private void SetCamera_Chromatic_DistanceTwo(float value) {
			DataManager.GameSettings.Chromatic_End = value;
			slider_Camera_Chromatic_End.SetSliderValue (Options.GetSliderValue (value, 0f, 1f));
			if (slider_Camera_Chromatic_End.Text.Length > 0) { slider_Camera_Chromatic_End.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Intensity uses the narrow range 0 to 0.15, so it uses precision argument 3 instead of 2.
		/// </summary>
		public void SetCamera_Chromatic_Intensity(UISlider slider) {
			SetCamera_Chromatic_Intensity (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 0.15f), 3));
		}

		/// <summary>
		/// Stores Chromatic_Intensity and redraws over 0 to 0.15.
		/// </summary>
		private void SetCamera_Chromatic_Intensity(float value) {
			DataManager.GameSettings.Chromatic_Intensity = value;
			slider_Camera_Chromatic_Intensity.SetSliderValue (Options.GetSliderValue (value, 0f, 0.15f));
			if (slider_Camera_Chromatic_Intensity.Text.Length > 0) { slider_Camera_Chromatic_Intensity.Text[0].SetText (""+value); }
		}

        /// <summary>
        /// Edge blur spans only 0 to 0.01 and uses precision argument 4, the finest used on this
        /// panel.
        /// </summary>
        public void SetCamera_Chromatic_BlurWidth(UISlider slider) {
			SetCamera_Chromatic_BlurWidth (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 0.01f), 4));
		}
            
        /// <summary>
        /// Stores Chromatic_EdgeBlurAmount and redraws over 0 to 0.01.
        /// </summary>
        private void SetCamera_Chromatic_BlurWidth(float value) {
			DataManager.GameSettings.Chromatic_EdgeBlurAmount = value;
			slider_Camera_Chromatic_EdgeBlurAmount.SetSliderValue (Options.GetSliderValue (value, 0f, 0.01f));
			if (slider_Camera_Chromatic_EdgeBlurAmount.Text.Length > 0) { slider_Camera_Chromatic_EdgeBlurAmount.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Widget callback for the blurred-edges toggle.
		/// </summary>
		public void Toggle_ChromaticBlur(bool state) {
			SetToggle_ChromaticBlur (state);
		}

        /// <summary>
        /// Stores ChromaticBlurEdges and sets the toggle state.
        /// </summary>
        private void SetToggle_ChromaticBlur(bool state) {
			DataManager.GameSettings.ChromaticBlurEdges = state;
			toggle_ChromaticBlurEdges.SetToggleState (state);
		}

        /// <summary>
        /// Widget callback for tonemapping.
        /// </summary>
        public void Toggle_Tonemap(bool state) {
			SetToggle_Tonemap (state);
		}

        /// <summary>
        /// Stores the tonemap flag and sets the toggle state.
        /// </summary>
        private void SetToggle_Tonemap(bool state) {
			DataManager.GameSettings.Tonemap = state;
			toggle_Tonemap.SetToggleState (state);
		}

		/// <summary>
		/// Forward cycle ACES, Filmic, RomB, then back to ACES.
		/// </summary>
		public void Increase_TonemapType() {
			TonemapType value = DataManager.GameSettings.TonemapType;
			switch (value) {
                case TonemapType.ACES:      Set_TonemapType (TonemapType.Filmic);   break;
				case TonemapType.RomB:      Set_TonemapType (TonemapType.ACES);   break;
                case TonemapType.Filmic:    Set_TonemapType (TonemapType.RomB);   break;
			}
		}

		/// <summary>
		/// Backward cycle ACES, RomB, Filmic, then back to ACES, exactly reversing
		/// Increase_TonemapType.
		/// </summary>
		public void Decrease_TonemapType() {
			TonemapType value = DataManager.GameSettings.TonemapType;
			switch (value) {
				case TonemapType.RomB:      Set_TonemapType (TonemapType.Filmic);   break;
                case TonemapType.ACES:      Set_TonemapType (TonemapType.RomB);   break;
                case TonemapType.Filmic:      Set_TonemapType (TonemapType.ACES);   break;
			}
		}

		/// <summary>
		/// Writes TonemapType and shows its enum name.
		/// </summary>
		public void Set_TonemapType(TonemapType value) {
			DataManager.GameSettings.TonemapType = value;
			selection_TonemapType.text_Details.Text = ""+value;
		}

        /// <summary>
        /// Widget callback for brightness.
        /// </summary>
        public void Toggle_Brightness(bool state) {
			SetToggle_Brightness (state);
		}

        /// <summary>
        /// Stores the brightness flag and sets the toggle state.
        /// </summary>
        private void SetToggle_Brightness(bool state) {
			DataManager.GameSettings.Brightness = state;
			toggle_Brightness.SetToggleState (state);
		}

        /// <summary>
        /// Brightness intensity spans 0.001 to 0.8, with precision argument 3; its lower limit is
        /// above zero.
        /// </summary>
        public void SetCamera_Brightness_Intensity(UISlider slider) {
			SetCamera_Brightness_Intensity (Options.Round (Options.GetValueFromSlider (slider.Value, 0.001f, 0.8f), 3));
		}

        /// <summary>
        /// Stores Brightness_Intensity and redraws over 0.001 to 0.8.
        /// </summary>
        private void SetCamera_Brightness_Intensity(float value) {
			DataManager.GameSettings.Brightness_Intensity = value;
			slider_Camera_Brightness_Intensity.SetSliderValue (Options.GetSliderValue (value, 0.001f, 0.8f));
			if (slider_Camera_Brightness_Intensity.Text.Length > 0) { slider_Camera_Brightness_Intensity.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Cutoff spans 0.0001 to 0.3, with precision argument 4.
		/// </summary>
		public void SetCamera_Brightness_Cutoff(UISlider slider) {
			SetCamera_Brightness_Cutoff (Options.Round (Options.GetValueFromSlider (slider.Value, 0.0001f, 0.3f), 4));
		}

        /// <summary>
        /// Stores Brightness_Cutoff and redraws over the same range.
        /// </summary>
        private void SetCamera_Brightness_Cutoff(float value) {
			DataManager.GameSettings.Brightness_Cutoff = value;
			slider_Camera_Brightness_Cutoff.SetSliderValue (Options.GetSliderValue (value, 0.0001f, 0.3f));
			if (slider_Camera_Brightness_Cutoff.Text.Length > 0) { slider_Camera_Brightness_Cutoff.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Writes Brightness_CutoffSoftness over 0 to 2, with precision argument 2.
		/// </summary>
		public void SetCamera_Brightness_Softness(UISlider slider) {
			SetCamera_Brightness_Softness (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 2f), 2));
		}
        
        /// <summary>
        /// Stores the softness and redraws slider_Camera_Brightness_CutoffSoftness.
        /// </summary>
        private void SetCamera_Brightness_Softness(float value) {
			DataManager.GameSettings.Brightness_CutoffSoftness = value;
			slider_Camera_Brightness_CutoffSoftness.SetSliderValue (Options.GetSliderValue (value, 0f, 2f));
			if (slider_Camera_Brightness_CutoffSoftness.Text.Length > 0) { slider_Camera_Brightness_CutoffSoftness.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Widget callback for exposure adaptation.
		/// </summary>
		public void Toggle_Exposure(bool state) {
			SetToggle_Exposure (state);
		}

        /// <summary>
        /// Stores ExposureAdaptation and sets the toggle state.
        /// </summary>
        private void SetToggle_Exposure(bool state) {
			DataManager.GameSettings.ExposureAdaptation = state;
			toggle_ExposureAdaptation.SetToggleState (state);
		}

        /// <summary>
        /// Writes Exposure_Offset, despite the MiddleGrey name, over 0 to 1.
        /// </summary>
        public void SetCamera_Exposure_MiddleGrey(UISlider slider) {
			SetCamera_Exposure_MiddleGrey (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 1f), 2));
		}

        /// <summary>
        /// Stores the offset and redraws slider_Camera_Exposure_Offset.
        /// </summary>
        private void SetCamera_Exposure_MiddleGrey(float value) {
			DataManager.GameSettings.Exposure_Offset = value;
			slider_Camera_Exposure_Offset.SetSliderValue (Options.GetSliderValue (value, 0f, 1f));
			if (slider_Camera_Exposure_Offset.Text.Length > 0) { slider_Camera_Exposure_Offset.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Minimum exposure spans -10 to 0, and the maximum setter below uses 0 to 10, so the two
		/// ranges meet at 0.
		/// </summary>
		public void SetCamera_Exposure_LowerLimit(UISlider slider) {
			SetCamera_Exposure_LowerLimit (Options.Round (Options.GetValueFromSlider (slider.Value, -10f, 0f), 1));
		}
            
		/// <summary>
		/// Stores Exposure_MinimumExposure and redraws over -10 to 0.
		/// </summary>
		private void SetCamera_Exposure_LowerLimit(float value) {
			DataManager.GameSettings.Exposure_MinimumExposure = value;
			slider_Camera_Exposure_MinimumExposure.SetSliderValue (Options.GetSliderValue (value, -10f, 0f));
			if (slider_Camera_Exposure_MinimumExposure.Text.Length > 0) { slider_Camera_Exposure_MinimumExposure.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Maximum exposure spans 0 to 10, with precision argument 1.
		/// </summary>
		public void SetCamera_Exposure_UpperLimit(UISlider slider) {
			SetCamera_Exposure_UpperLimit (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 10f), 1));
		}

        /// <summary>
        /// Stores Exposure_MaximumExposure and redraws over 0 to 10.
        /// </summary>
        private void SetCamera_Exposure_UpperLimit(float value) {
			DataManager.GameSettings.Exposure_MaximumExposure = value;
			slider_Camera_Exposure_MaximumExposure.SetSliderValue (Options.GetSliderValue (value, 0f, 10f));
			if (slider_Camera_Exposure_MaximumExposure.Text.Length > 0) { slider_Camera_Exposure_MaximumExposure.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Adaptation speed spans 0 to 20, with precision argument 1.
		/// </summary>
		public void SetCamera_Exposure_Speed(UISlider slider) {
			SetCamera_Exposure_Speed (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 20f), 1));
		}
        
        /// <summary>
        /// Stores Exposure_Speed and redraws over 0 to 20.
        /// </summary>
        private void SetCamera_Exposure_Speed(float value) {
			DataManager.GameSettings.Exposure_Speed = value;
			slider_Camera_Exposure_Speed.SetSliderValue (Options.GetSliderValue (value, 0f, 20f));
			if (slider_Camera_Exposure_Speed.Text.Length > 0) { slider_Camera_Exposure_Speed.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Widget callback for gamma correction.
		/// </summary>
		public void Toggle_GammaCorrection(bool state) {
			SetToggle_GammaCorrection (state);
		}

        /// <summary>
        /// Stores GammaCorrection and sets the toggle state.
        /// </summary>
        private void SetToggle_GammaCorrection(bool state) {
			DataManager.GameSettings.GammaCorrection = state;
			toggle_GammaCorrection.SetToggleState (state);
		}

        /// <summary>
        /// Gamma runs from 0.4 to 2.5, so neither end of the slider gives zero.
        /// </summary>
        public void SetCamera_Gamma_Value(UISlider slider) {
            SetCamera_Gamma_Value (Options.Round (Options.GetValueFromSlider (slider.Value, 0.4f, 2.5f), 2));
		}

		/// <summary>
		/// Stores Gamma_Value and redraws over 0.4 to 2.5.
		/// </summary>
		private void SetCamera_Gamma_Value(float value) {
			DataManager.GameSettings.Gamma_Value = value;
			slider_Camera_Gamma_Value.SetSliderValue (Options.GetSliderValue (value, 0.4f, 2.5f));
			if (slider_Camera_Gamma_Value.Text.Length > 0) { slider_Camera_Gamma_Value.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Widget callback for depth of field.
		/// </summary>
		public void Toggle_Dof(bool state) {
			SetToggle_Dof (state);
		}

        /// <summary>
        /// Stores DepthOfField and sets the toggle state.
        /// </summary>
        private void SetToggle_Dof(bool state) {
			DataManager.GameSettings.DepthOfField = state;
			toggle_DepthOfField.SetToggleState (state);
		}

		/// <summary>
		/// Widget callback for near blur.
		/// </summary>
		public void Toggle_NearDofBlur(bool state) {
			SetToggle_NearDofBlur (state);
		}

        /// <summary>
        /// Stores NearDofBlur and sets the toggle state.
        /// </summary>
        private void SetToggle_NearDofBlur(bool state) {
			DataManager.GameSettings.NearDofBlur = state;
			toggle_NearDofBlur.SetToggleState (state);
		}

		/// <summary>
		/// Near focus point spans 0 to 50 and is rounded to a whole number by Mathf.Round.
		/// </summary>
		public void SetCamera_DoF_NearFocusPoint(UISlider slider) {
			SetCamera_DoF_NearFocusPoint (Mathf.Round (Options.GetValueFromSlider (slider.Value, 0f, 50f)));
		}
        
        /// <summary>
        /// Stores DoF_NearFocusPoint and redraws over 0 to 50.
        /// </summary>
        private void SetCamera_DoF_NearFocusPoint(float value) {
			DataManager.GameSettings.DoF_NearFocusPoint = value;
			slider_Camera_DoF_NearFocusPoint.SetSliderValue (Options.GetSliderValue (value, 0f, 50f));
			if (slider_Camera_DoF_NearFocusPoint.Text.Length > 0) { slider_Camera_DoF_NearFocusPoint.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Writes DoF_NearFocusRange. The slider maps from 5.1 to 100, and the result is rounded to
		/// a whole number.
		/// </summary>
		public void SetCamera_DoF_NearFocusDistance(UISlider slider) {
			SetCamera_DoF_NearFocusDistance (Mathf.Round (Options.GetValueFromSlider (slider.Value, 5.1f, 100f)));
		}

        /// <summary>
        /// Stores the near range and redraws over 5.1 to 100.
        /// </summary>
        private void SetCamera_DoF_NearFocusDistance(float value) {
			DataManager.GameSettings.DoF_NearFocusRange = value;
			slider_Camera_DoF_NearFocusRange.SetSliderValue (Options.GetSliderValue (value, 5.1f, 100f));
			if (slider_Camera_DoF_NearFocusRange.Text.Length > 0) { slider_Camera_DoF_NearFocusRange.Text[0].SetText (""+value); }
		}


		/// <summary>
		/// Focus point spans 0 to 200 in whole numbers.
		/// </summary>
		public void SetCamera_DoF_FocusPoint(UISlider slider) {
			SetCamera_DoF_FocusPoint (Mathf.Round (Options.GetValueFromSlider (slider.Value, 0f, 200f)));
		}

        /// <summary>
        /// Stores DoF_FocusPoint and redraws over 0 to 200.
        /// </summary>
        private void SetCamera_DoF_FocusPoint(float value) {
			DataManager.GameSettings.DoF_FocusPoint = value;
			slider_Camera_DoF_FocusPoint.SetSliderValue (Options.GetSliderValue (value, 0f, 200f));
			if (slider_Camera_DoF_FocusPoint.Text.Length > 0) { slider_Camera_DoF_FocusPoint.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Writes DoF_FocusRange, despite the Distance name, over 0 to 100 in whole numbers.
		/// </summary>
		public void SetCamera_DoF_FocusDistance(UISlider slider) {
			SetCamera_DoF_FocusDistance (Mathf.Round (Options.GetValueFromSlider (slider.Value, 0f, 100f)));
		}

        /// <summary>
        /// Stores the focus range and redraws slider_Camera_DoF_FocusRange.
        /// </summary>
        private void SetCamera_DoF_FocusDistance(float value) {
			DataManager.GameSettings.DoF_FocusRange = value;
			slider_Camera_DoF_FocusRange.SetSliderValue (Options.GetSliderValue (value, 0f, 100f));
			if (slider_Camera_DoF_FocusRange.Text.Length > 0) { slider_Camera_DoF_FocusRange.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Uses the bloom downsample enum type with the same wrapping cycle, None, Half, Quarter,
		/// Eighth, but stores into DoFDownsample.
		/// </summary>
		public void Increase_DoFDownsample() {
			BloomDownsampleAmount value = DataManager.GameSettings.DoFDownsample;
			switch (value) {
				case BloomDownsampleAmount.None:    Set_DoFDownsample(BloomDownsampleAmount.Half);   break;
                case BloomDownsampleAmount.Half:    Set_DoFDownsample (BloomDownsampleAmount.Quarter);    break;
				case BloomDownsampleAmount.Quarter: Set_DoFDownsample (BloomDownsampleAmount.Eighth);    break;
                case BloomDownsampleAmount.Eighth:  Set_DoFDownsample (BloomDownsampleAmount.None); break;
			}
		}

		/// <summary>
		/// Reverse cycle, in which None wraps to Eighth.
		/// </summary>
		public void Decrease_DoFDownsample() {
			BloomDownsampleAmount value = DataManager.GameSettings.DoFDownsample;
			switch (value) {
                case BloomDownsampleAmount.None:    Set_DoFDownsample (BloomDownsampleAmount.Eighth);   break;
                case BloomDownsampleAmount.Half:    Set_DoFDownsample (BloomDownsampleAmount.None);    break;
                case BloomDownsampleAmount.Quarter:    Set_DoFDownsample (BloomDownsampleAmount.Half);    break;
                case BloomDownsampleAmount.Eighth: Set_DoFDownsample (BloomDownsampleAmount.Quarter);    break;
			}
		}

		/// <summary>
		/// Writes DoFDownsample and shows its enum name.
		/// </summary>
		public void Set_DoFDownsample(BloomDownsampleAmount value) {
			DataManager.GameSettings.DoFDownsample = value;
			selection_DoFDownsample.text_Details.Text = ""+value;
		}

		/// <summary>
		/// DoF radius spans 0 to 2, with precision argument 2.
		/// </summary>
		public void SetCamera_DoF_Radius(UISlider slider) {
			SetCamera_DoF_Radius (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 2f), 2));
		}

        /// <summary>
        /// Stores DoF_Radius and redraws over 0 to 2.
        /// </summary>
        private void SetCamera_DoF_Radius(float value) {
			DataManager.GameSettings.DoF_Radius = value;
			slider_Camera_DoF_Radius.SetSliderValue (Options.GetSliderValue (value, 0f, 2f));
			if (slider_Camera_DoF_Radius.Text.Length > 0) { slider_Camera_DoF_Radius.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Bokeh factor spans 0 to 300 in whole numbers.
		/// </summary>
		public void SetCamera_DoF_BokehFactor(UISlider slider) {
			SetCamera_DoF_BokehFactor (Mathf.Round (Options.GetValueFromSlider (slider.Value, 0f, 300f)));
		}

        /// <summary>
        /// Stores DoF_BokehFactor and redraws over 0 to 300.
        /// </summary>
        private void SetCamera_DoF_BokehFactor(float value) {
			DataManager.GameSettings.DoF_BokehFactor = value;
			slider_Camera_DoF_BokehFactor.SetSliderValue (Options.GetSliderValue (value, 0f, 300f));
			if (slider_Camera_DoF_BokehFactor.Text.Length > 0) { slider_Camera_DoF_BokehFactor.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Only two values are handled, so this and Decrease_DoFSampleAmount both switch between
		/// Medium and Low.
		/// </summary>
		public void Increase_DoFSampleAmount() {
			DoFSamples value = DataManager.GameSettings.DoFSampleAmount;
			switch (value) {
				case DoFSamples.Medium: Set_DoFSampleAmount (DoFSamples.Low);   break;
                case DoFSamples.Low:    Set_DoFSampleAmount (DoFSamples.Medium);   break;
			}
		}

		/// <summary>
		/// Same swap between Low and Medium as Increase_DoFSampleAmount.
		/// </summary>
		public void Decrease_DoFSampleAmount() {
			DoFSamples value = DataManager.GameSettings.DoFSampleAmount;
			switch (value) {
				case DoFSamples.Low:    Set_DoFSampleAmount (DoFSamples.Medium);   break;
                case DoFSamples.Medium: Set_DoFSampleAmount (DoFSamples.Low);   break;
			}
		}

		/// <summary>
		/// Writes DoFSampleAmount and shows its enum name.
		/// </summary>
		public void Set_DoFSampleAmount(DoFSamples value) {
			DataManager.GameSettings.DoFSampleAmount = value;
			selection_DoFSampleAmount.text_Details.Text = ""+value;
		}

		/// <summary>
		/// Widget callback for skybox blur.
		/// </summary>
		public void Toggle_DofBlurSkybox(bool state) {
			SetToggle_DofBlurSkybox (state);
		}

        /// <summary>
        /// Stores DofBlurSkybox and sets the toggle state.
        /// </summary>
        private void SetToggle_DofBlurSkybox(bool state) {
			DataManager.GameSettings.DofBlurSkybox = state;
			toggle_DofBlurSkybox.SetToggleState (state);
		}

		/// <summary>
		/// Widget callback for the colour-correction lookup toggle.
		/// </summary>
		public void Toggle_LUT(bool state) {
			SetToggle_LUT (state);
		}

        /// <summary>
        /// Stores ColorCorrectionLUT and sets the toggle state.
        /// </summary>
        private void SetToggle_LUT(bool state) {
			DataManager.GameSettings.ColorCorrectionLUT = state;
			toggle_ColorCorrectionLUT.SetToggleState (state);
		}

		/// <summary>
		/// Widget callback that sets the ColorEnhance flag through the Colorify setter.
		/// </summary>
		public void Toggle_Colorify(bool state) {
			SetToggle_Colorify (state);
		}

        /// <summary>
        /// Stores ColorEnhance and sets toggle_ColorEnhance.
        /// </summary>
        private void SetToggle_Colorify(bool state) {
			DataManager.GameSettings.ColorEnhance = state;
			toggle_ColorEnhance.SetToggleState (state);
		}

		/// <summary>
		/// Writes ColorEnhance_Intensity over 0.1 to 0.5, with precision argument 2.
		/// </summary>
		public void SetCamera_Colorify_Amount(UISlider slider) {
			SetCamera_Colorify_Amount (Options.Round (Options.GetValueFromSlider (slider.Value, 0.1f, 0.5f), 2));
		}

        /// <summary>
        /// Stores the enhance intensity and redraws over 0.1 to 0.5.
        /// </summary>
        private void SetCamera_Colorify_Amount(float value) {
			DataManager.GameSettings.ColorEnhance_Intensity = value;
			slider_Camera_ColorEnhance_Intensity.SetSliderValue (Options.GetSliderValue (value, 0.1f, 0.5f));
			if (slider_Camera_ColorEnhance_Intensity.Text.Length > 0) { slider_Camera_ColorEnhance_Intensity.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Widget callback for sharpening.
		/// </summary>
		public void Toggle_Sharpen(bool state) {
			SetToggle_Sharpen (state);
		}

        /// <summary>
        /// Stores Sharpen and sets the toggle state.
        /// </summary>
        private void SetToggle_Sharpen(bool state) {
			DataManager.GameSettings.Sharpen = state;
			toggle_Sharpen.SetToggleState (state);
		}

		/// <summary>
		/// Writes Sharpen_Intensity over 0 to 1, with precision argument 2.
		/// </summary>
		public void SetCamera_Sharpen_Amount(UISlider slider) {
			SetCamera_Sharpen_Amount (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 1f), 2));
		}

        /// <summary>
        /// Stores the sharpen amount and redraws over 0 to 1.
        /// </summary>
        private void SetCamera_Sharpen_Amount(float value) {
			DataManager.GameSettings.Sharpen_Intensity = value;
			slider_Camera_Sharpen_Intensity.SetSliderValue (Options.GetSliderValue (value, 0f, 1f));
			if (slider_Camera_Sharpen_Intensity.Text.Length > 0) { slider_Camera_Sharpen_Intensity.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Widget callback for ambient obscurance.
		/// </summary>
		public void Toggle_AmbientObscurance(bool state) {
			SetToggle_AmbientObscurance (state);
		}

        /// <summary>
        /// Stores AmbientObscurance and sets the toggle state.
        /// </summary>
        private void SetToggle_AmbientObscurance(bool state) {
			DataManager.GameSettings.AmbientObscurance = state;
			toggle_AmbientObscurance.SetToggleState (state);
		}

		/// <summary>
		/// Wrapping cycle Low, Medium, High, then back to Low.
		/// </summary>
		public void Increase_AOSampleCount() {
			SampleCount value = DataManager.GameSettings.AOSampleCount;
			switch (value) {
				case SampleCount.Low:      Set_AOSampleCount (SampleCount.Medium); break;
				case SampleCount.Medium:   Set_AOSampleCount (SampleCount.High);   break;
				case SampleCount.High:     Set_AOSampleCount (SampleCount.Low);    break;
			}
		}

		/// <summary>
		/// Reverse cycle, in which Low wraps to High.
		/// </summary>
		public void Decrease_AOSampleCount() {
			SampleCount value = DataManager.GameSettings.AOSampleCount;
			switch (value) {
				case SampleCount.Low:      Set_AOSampleCount (SampleCount.High);   break;
				case SampleCount.Medium:   Set_AOSampleCount (SampleCount.Low);    break;
				case SampleCount.High:     Set_AOSampleCount (SampleCount.Medium); break;
			}
		}

		/// <summary>
		/// Writes AOSampleCount and shows its enum name.
		/// </summary>
		public void Set_AOSampleCount(SampleCount value) {
			DataManager.GameSettings.AOSampleCount = value;
			selection_AOSampleCount.text_Details.Text = ""+value;
		}

		/// <summary>
		/// Two-value switch. Increase and Decrease have identical cases, so each press swaps
		/// DepthNormalsTexture and DepthTexture.
		/// </summary>
		public void Increase_OcclusionSource() {
			OcclusionSource value = DataManager.GameSettings.DepthMethod;
			switch (value) {
				case OcclusionSource.DepthNormalsTexture:   Set_OcclusionSource (OcclusionSource.DepthTexture);   break;
				case OcclusionSource.DepthTexture:          Set_OcclusionSource (OcclusionSource.DepthNormalsTexture);   break;
			}
		}
            
		/// <summary>
		/// Same swap as Increase_OcclusionSource.
		/// </summary>
		public void Decrease_OcclusionSource() {
			OcclusionSource value = DataManager.GameSettings.DepthMethod;
			switch (value) {
				case OcclusionSource.DepthNormalsTexture:   Set_OcclusionSource (OcclusionSource.DepthTexture);   break;
				case OcclusionSource.DepthTexture:          Set_OcclusionSource (OcclusionSource.DepthNormalsTexture);   break;
			}
		}

		/// <summary>
		/// Stored in the DepthMethod setting and shown on selection_DepthMethod.
		/// </summary>
		public void Set_OcclusionSource(OcclusionSource value) {
			DataManager.GameSettings.DepthMethod = value;
			selection_DepthMethod.text_Details.Text = ""+value;
		}

		/// <summary>
		/// Widget callback for the AO distance cutoff.
		/// </summary>
		public void Toggle_AODistanceCutoff(bool state) {
			SetToggle_AODistanceCutoff (state);
		}

        /// <summary>
        /// Stores AODistanceCutoff and sets the toggle state.
        /// </summary>
        private void SetToggle_AODistanceCutoff(bool state) {
			DataManager.GameSettings.AODistanceCutoff = state;
			toggle_AODistanceCutoff.SetToggleState (state);
		}

		/// <summary>
		/// Writes AO_DistanceCutoffRange, despite the Length name, over 0 to 150 in whole numbers.
		/// </summary>
		public void SetCamera_AO_DistanceCutoffLength(UISlider slider) {
			SetCamera_AO_DistanceCutoffLength (Mathf.Round (Options.GetValueFromSlider (slider.Value, 0f, 150f)));
		}

        /// <summary>
        /// Stores the cutoff range and redraws slider_Camera_AO_DistanceCutoffRange.
        /// </summary>
        private void SetCamera_AO_DistanceCutoffLength(float value) {
			DataManager.GameSettings.AO_DistanceCutoffRange = value;
			slider_Camera_AO_DistanceCutoffRange.SetSliderValue (Options.GetSliderValue (value, 0f, 150f));
			if (slider_Camera_AO_DistanceCutoffRange.Text.Length > 0) { slider_Camera_AO_DistanceCutoffRange.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Cutoff start spans 0 to 1000 in whole numbers, the widest slider range on this panel.
		/// </summary>
		public void SetCamera_AO_DistanceCutoffStart(UISlider slider) {
			SetCamera_AO_DistanceCutoffStart (Mathf.Round (Options.GetValueFromSlider (slider.Value, 0f, 1000f)));
		}

        /// <summary>
        /// Stores AO_DistanceCutoffStart and redraws over 0 to 1000.
        /// </summary>
        private void SetCamera_AO_DistanceCutoffStart(float value) {
			DataManager.GameSettings.AO_DistanceCutoffStart = value;
			slider_Camera_AO_DistanceCutoffStart.SetSliderValue (Options.GetSliderValue (value, 0f, 1000f));
			if (slider_Camera_AO_DistanceCutoffStart.Text.Length > 0) { slider_Camera_AO_DistanceCutoffStart.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// AO intensity spans 0 to 2.5, with precision argument 2.
		/// </summary>
		public void SetCamera_AO_Intensity(UISlider slider) {
			SetCamera_AO_Intensity (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 2.5f), 2));
		}

        /// <summary>
        /// Stores AO_Intensity and redraws over 0 to 2.5.
        /// </summary>
        private void SetCamera_AO_Intensity(float value) {
			DataManager.GameSettings.AO_Intensity = value;
			slider_Camera_AO_Intensity.SetSliderValue (Options.GetSliderValue (value, 0f, 2.5f));
			if (slider_Camera_AO_Intensity.Text.Length > 0) { slider_Camera_AO_Intensity.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// AO contrast spans 0 to 1, with precision argument 2.
		/// </summary>
		public void SetCamera_AO_Contrast(UISlider slider) {
			SetCamera_AO_Contrast (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 1f), 2));
		}

        /// <summary>
        /// Stores AO_Contrast and redraws over 0 to 1.
        /// </summary>
        private void SetCamera_AO_Contrast(float value) {
			DataManager.GameSettings.AO_Contrast = value;
			slider_Camera_AO_Contrast.SetSliderValue (Options.GetSliderValue (value, 0f, 1f));
			if (slider_Camera_AO_Contrast.Text.Length > 0) { slider_Camera_AO_Contrast.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// AO radius spans 0 to 2, with precision argument 2.
		/// </summary>
		public void SetCamera_AO_Radius(UISlider slider) {
			SetCamera_AO_Radius (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 2f), 2));
		}

        /// <summary>
        /// Stores AO_Radius and redraws over 0 to 2.
        /// </summary>
        private void SetCamera_AO_Radius(float value) {
			DataManager.GameSettings.AO_Radius = value;
			slider_Camera_AO_Radius.SetSliderValue (Options.GetSliderValue (value, 0f, 2f));
			if (slider_Camera_AO_Radius.Text.Length > 0) { slider_Camera_AO_Radius.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Widget callback for AO downsampling.
		/// </summary>
		public void Toggle_AODownsample(bool state) {
			SetToggle_AODownsample (state);
		}

        /// <summary>
        /// Stores AODownsample and sets the toggle state.
        /// </summary>
        private void SetToggle_AODownsample(bool state) {
			DataManager.GameSettings.AODownsample = state;
			toggle_AODownsample.SetToggleState (state);
		}

		/// <summary>
		/// Fast and Wide swap whichever direction is pressed.
		/// </summary>
		public void Increase_AOBlurType() {
			AOBlurType value = DataManager.GameSettings.AOBlurType;
			switch (value) {
				case AOBlurType.Fast:   Set_AOBlurType (AOBlurType.Wide);   break;
				case AOBlurType.Wide:   Set_AOBlurType (AOBlurType.Fast);   break;
			}
		}

		/// <summary>
		/// Same swap between Wide and Fast as Increase_AOBlurType.
		/// </summary>
		public void Decrease_AOBlurType() {
            AOBlurType value = DataManager.GameSettings.AOBlurType;
			switch (value) {
				case AOBlurType.Wide:   Set_AOBlurType (AOBlurType.Fast);   break;
				case AOBlurType.Fast:   Set_AOBlurType (AOBlurType.Wide);   break;
			}
		}

		/// <summary>
		/// Writes AOBlurType and shows its enum name.
		/// </summary>
		public void Set_AOBlurType(AOBlurType value) {
			DataManager.GameSettings.AOBlurType = value;
			selection_AOBlurType.text_Details.Text = ""+value;
		}

		/// <summary>
		/// Writes AO_BlurPasses as an int from 0 to 3, rounded by Mathf.RoundToInt.
		/// </summary>
		public void SetCamera_AO_BlurIterations(UISlider slider) {
			SetCamera_AO_BlurIterations (Mathf.RoundToInt (Options.GetValueFromSlider (slider.Value, 0f, 3f)));
		}

        /// <summary>
        /// Stores the pass count and redraws slider_Camera_AO_BlurPasses over 0 to 3.
        /// </summary>
        private void SetCamera_AO_BlurIterations(int value) {
			DataManager.GameSettings.AO_BlurPasses = value;
			slider_Camera_AO_BlurPasses.SetSliderValue (Options.GetSliderValue (value, 0, 3));
			if (slider_Camera_AO_BlurPasses.Text.Length > 0) { slider_Camera_AO_BlurPasses.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// AO bias spans 0 to 1, with precision argument 2.
		/// </summary>
		public void SetCamera_AO_Bias(UISlider slider) {
			SetCamera_AO_Bias (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 1f), 2));
		}

        /// <summary>
        /// Stores AO_Bias and redraws over 0 to 1.
        /// </summary>
        private void SetCamera_AO_Bias(float value) {
			DataManager.GameSettings.AO_Bias = value;
			slider_Camera_AO_Bias.SetSliderValue (Options.GetSliderValue (value, 0f, 1f));
			if (slider_Camera_AO_Bias.Text.Length > 0) { slider_Camera_AO_Bias.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Lighting contribution spans 0 to 1, with precision argument 2.
		/// </summary>
		public void SetCamera_AO_LightingContribution(UISlider slider) {
			SetCamera_AO_LightingContribution (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 1f), 2));
		}

        /// <summary>
        /// Stores AO_LightingContribution and redraws over 0 to 1.
        /// </summary>
        private void SetCamera_AO_LightingContribution(float value) {
			DataManager.GameSettings.AO_LightingContribution = value;
			slider_Camera_AO_LightingContribution.SetSliderValue (Options.GetSliderValue (value, 0f, 1f));
			if (slider_Camera_AO_LightingContribution.Text.Length > 0) { slider_Camera_AO_LightingContribution.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Widget callback for god rays.
		/// </summary>
		public void Toggle_Godrays(bool state) {
			SetToggle_Godrays (state);
		}

        /// <summary>
        /// Stores Godrays and sets the toggle state.
        /// </summary>
        private void SetToggle_Godrays(bool state) {
			DataManager.GameSettings.Godrays = state;
			toggle_Godrays.SetToggleState (state);
		}

		/// <summary>
		/// Ray weight spans 0 to 1, with precision argument 2.
		/// </summary>
		public void SetCamera_Godrays_Weight(UISlider slider) {
			SetCamera_Godrays_Weight (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 1f), 2));
		}

        /// <summary>
        /// Stores Godrays_Weight and redraws over 0 to 1.
        /// </summary>
        private void SetCamera_Godrays_Weight(float value) {
			DataManager.GameSettings.Godrays_Weight = value;
			slider_Camera_Godrays_Weight.SetSliderValue (Options.GetSliderValue (value, 0f, 1f));
			if (slider_Camera_Godrays_Weight.Text.Length > 0) { slider_Camera_Godrays_Weight.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Decay spans 0.5 to 1, so it cannot be set below one half through this slider.
		/// </summary>
		public void SetCamera_Godrays_Decay(UISlider slider) {
			SetCamera_Godrays_Decay (Options.Round (Options.GetValueFromSlider (slider.Value, 0.5f, 1f), 2));
		}

        /// <summary>
        /// Stores Godrays_Decay and redraws over 0.5 to 1.
        /// </summary>
        private void SetCamera_Godrays_Decay(float value) {
			DataManager.GameSettings.Godrays_Decay = value;
			slider_Camera_Godrays_Decay.SetSliderValue (Options.GetSliderValue (value, 0.5f, 1f));
			if (slider_Camera_Godrays_Decay.Text.Length > 0) { slider_Camera_Godrays_Decay.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Ray exposure spans 0 to 0.5, with precision argument 2.
		/// </summary>
		public void SetCamera_Godrays_Exposure(UISlider slider) {
			SetCamera_Godrays_Exposure (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 0.5f), 2));
		}

        /// <summary>
        /// Stores Godrays_Exposure and redraws over 0 to 0.5.
        /// </summary>
        private void SetCamera_Godrays_Exposure(float value) {
			DataManager.GameSettings.Godrays_Exposure = value;
			slider_Camera_Godrays_Exposure.SetSliderValue (Options.GetSliderValue (value, 0f, 0.5f));
			if (slider_Camera_Godrays_Exposure.Text.Length > 0) { slider_Camera_Godrays_Exposure.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Density spans 0 to 1.2, with precision argument 2.
		/// </summary>
		public void SetCamera_Godrays_Density(UISlider slider) {
			SetCamera_Godrays_Density (Options.Round (Options.GetValueFromSlider (slider.Value, 0f, 1.2f), 2));
		}

        /// <summary>
        /// Stores Godrays_Density and redraws over 0 to 1.2.
        /// </summary>
        private void SetCamera_Godrays_Density(float value) {
			DataManager.GameSettings.Godrays_Density = value;
			slider_Camera_Godrays_Density.SetSliderValue (Options.GetSliderValue (value, 0f, 1.2f));
			if (slider_Camera_Godrays_Density.Text.Length > 0) { slider_Camera_Godrays_Density.Text[0].SetText (""+value); }
		}

		/// <summary>
		/// Three-step wrapping cycle None, Half, Quarter, then back to None.
		/// </summary>
		public void Increase_GodrayDownsample() {
			RaysDownsampleAmount value = DataManager.GameSettings.GodrayDownsample;
			switch (value) {
				case RaysDownsampleAmount.None:     Set_GodrayDownsample (RaysDownsampleAmount.Half); break;
                case RaysDownsampleAmount.Half:     Set_GodrayDownsample (RaysDownsampleAmount.Quarter); break;
				case RaysDownsampleAmount.Quarter:  Set_GodrayDownsample (RaysDownsampleAmount.None); break;
			}
		}

		/// <summary>
		/// Reverse three-step cycle, in which None wraps to Quarter.
		/// </summary>
		public void Decrease_GodrayDownsample() {
			RaysDownsampleAmount value = DataManager.GameSettings.GodrayDownsample;
			switch (value) {
                case RaysDownsampleAmount.None:     Set_GodrayDownsample (RaysDownsampleAmount.Quarter); break;
				case RaysDownsampleAmount.Half:     Set_GodrayDownsample (RaysDownsampleAmount.None); break;
                case RaysDownsampleAmount.Quarter:  Set_GodrayDownsample (RaysDownsampleAmount.Half); break;
			}
		}

		/// <summary>
		/// Writes GodrayDownsample and shows its enum name.
		/// </summary>
		public void Set_GodrayDownsample(RaysDownsampleAmount value) {
			DataManager.GameSettings.GodrayDownsample = value;
			selection_GodrayDownsample.text_Details.Text = ""+value;
		}

		#endregion

        #region General

		/// <summary>
		/// Closing only clears the selection. The values remain in DataManager.GameSettings, and
		/// nothing in this class saves them.
		/// </summary>
		public void Close() {
            Clear();
        }

        /// <summary>
        /// Shared by Close and Initialize, so every enable also starts from a cleared selection
        /// before Populate runs.
        /// </summary>
        public void Clear() {
            Selection.Clear ();
        }

        #endregion
    }
}

using Brivenex.Data;
using Brivenex.UserInterface.Item;
using UnityEngine;

namespace Brivenex.UserInterface.Options.Audio {

	/// <summary>
	/// Settings screen for the audio options, in the form of the video page: each slider stores
	/// its volume (0–1) in DataManager.GameSettings, which pushes it to the audio system, and then
	/// shows the stored value.
	/// </summary>
	public class Audio : Interface {

		[SerializeField] public Options					    Options;
		[SerializeField] public Selection.Selection			Selection;

		public Slider                                       slider_Audio_MusicVolume;
		public Slider                                       slider_Audio_MixerVolume;

		#region Enable / Setup

		private void OnEnable() {
			Selection.Populate ();
			SetAudio_MusicVolume (DataManager.GameSettings.audio_MusicVolume);
			SetAudio_MixerVolume (DataManager.GameSettings.audio_MixerVolume);
		}

		#endregion

		#region Input

		public override void NavigateUp(bool state) {
			if (state) { Selection.NavigateUp (state); }
		}

		public override void NavigateDown(bool state) {
			if (state) { Selection.NavigateDown (state); }
		}

		#endregion

		#region Volumes

		/// <summary>
		/// Kept to two places, e.g. 0.456 becomes 0.46, then heard at once.
		/// </summary>
		public void SetAudio_MusicVolume(UISlider slider) {
			SetAudio_MusicVolume (Options.Round (slider.Value, 2));
			DataManager.GameSettings.Set_Audio_MusicVolume ();
		}

		private void SetAudio_MusicVolume(float value) {
			DataManager.GameSettings.Set_Audio_MusicVolume (value);
			slider_Audio_MusicVolume.SetSliderValue (value);
			if (slider_Audio_MusicVolume.Text.Length > 0) { slider_Audio_MusicVolume.Text[0].SetText (""+value); }
		}

		public void SetAudio_MixerVolume(UISlider slider) {
			SetAudio_MixerVolume (Options.Round (slider.Value, 2));
			DataManager.GameSettings.Set_Audio_MixerVolume ();
		}

		private void SetAudio_MixerVolume(float value) {
			DataManager.GameSettings.Set_Audio_MixerVolume (value);
			slider_Audio_MixerVolume.SetSliderValue (value);
			if (slider_Audio_MixerVolume.Text.Length > 0) { slider_Audio_MixerVolume.Text[0].SetText (""+value); }
		}

		#endregion
	}
}

/*
 * Keeps four on/off game settings and their toggles in step. On enable the screen fills its
 * Selection list, then passes each stored value back through its private setter, which writes it
 * again and sets the matching toggle, so the toggles match the settings each time the page opens.
 * The public Toggle_ methods route a new value through the same setters. Up and down move through
 * Selection, and Confirm fires the targeted item's action, each only on a press.
 */
using Brivenex.Data;
using Brivenex.UserInterface.Item;
using UnityEngine;

namespace Brivenex.UserInterface.Options.General {

	/// <summary>
	/// Settings screen for the general options, in the form of the video page: every toggle writes
	/// straight into DataManager.GameSettings and then shows the stored value. The minimap reads
	/// its setting when the options close; running, vibration and job tracking read theirs when
	/// they are used.
	/// </summary>
	public class General : Interface {

		[SerializeField] public Options					    Options;
		[SerializeField] public Selection.Selection			Selection;

		public Selection.Item                               toggle_SimpleMinimap;
		public Selection.Item                               toggle_DefaultRun;
		public Selection.Item                               toggle_VibrateEnabled;
		public Selection.Item                               toggle_TrackNewJobs;

		#region Enable / Setup

		private void OnEnable() {
			Selection.Populate ();
			SetToggle_SimpleMinimap (DataManager.GameSettings.SimpleMinimap);
			SetToggle_DefaultRun (DataManager.GameSettings.DefaultRun);
			SetToggle_VibrateEnabled (DataManager.GameSettings.VibrateEnabled);
			SetToggle_TrackNewJobs (DataManager.GameSettings.TrackNewJobs);
		}

		#endregion

		#region Input

		/// <summary>
		/// Releases are ignored, so only the press moves the selection by one row.
		/// </summary>
		public override void NavigateUp(bool state) {
			if (state) { Selection.NavigateUp (state); }
		}

		public override void NavigateDown(bool state) {
			if (state) { Selection.NavigateDown (state); }
		}

		/// <summary>
		/// Unlike the base Confirm, the release is dropped, so a toggle's Action runs once per
		/// press rather than once for the press and again for the release.
		/// </summary>
		public override void Confirm(bool state) {
			if (state && Target != null) { Target.Action (state); }
		}

		#endregion

		#region Toggles

		public void Toggle_SimpleMinimap(bool state) {
			SetToggle_SimpleMinimap (state);
		}

		private void SetToggle_SimpleMinimap(bool state) {
			DataManager.GameSettings.SimpleMinimap = state;
			toggle_SimpleMinimap.SetToggleState (state);
		}

		public void Toggle_DefaultRun(bool state) {
			SetToggle_DefaultRun (state);
		}

		private void SetToggle_DefaultRun(bool state) {
			DataManager.GameSettings.DefaultRun = state;
			toggle_DefaultRun.SetToggleState (state);
		}

		public void Toggle_VibrateEnabled(bool state) {
			SetToggle_VibrateEnabled (state);
		}

		private void SetToggle_VibrateEnabled(bool state) {
			DataManager.GameSettings.VibrateEnabled = state;
			toggle_VibrateEnabled.SetToggleState (state);
		}

		public void Toggle_TrackNewJobs(bool state) {
			SetToggle_TrackNewJobs (state);
		}

		private void SetToggle_TrackNewJobs(bool state) {
			DataManager.GameSettings.TrackNewJobs = state;
			toggle_TrackNewJobs.SetToggleState (state);
		}

		#endregion
	}
}

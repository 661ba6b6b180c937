using Brivenex.Input;
using Brivenex.TerrainEngineExpanded;
using UnityEngine;
using Keyboard = Brivenex.UserInterface.VirtualKeyboard.VirtualKeyboard;

namespace Brivenex.UserInterface.TerrainSettings
{
	/// <summary>
	/// TERRAIN_SETTINGS (opened by GameManager for a new game): seed and densities, then the
	/// loading screen and the world start as GameManager does for a saved game. The seed is typed
	/// on the keyboard screen, as the town's name is.
	/// </summary>
	public class TerrainSettings : Interface
	{
		public UITextField Seed;
		public UISlider ObjectDensity;
		public UISlider GrassDensity;

		public override void SetInput(bool state)
		{
			if (state && !listening_MenuInput_OnConfirm)
			{
				MenuInput.OnConfirm += Confirm;
				listening_MenuInput_OnConfirm = true;
			}
			else if (!state && listening_MenuInput_OnConfirm)
			{
				MenuInput.OnConfirm -= Confirm;
				listening_MenuInput_OnConfirm = false;
			}
		}

		public override void Confirm(bool state)
		{
			if (state)
			{
				Generate();
			}
		}

		public void RandomSeed()
		{
			Seed.text = "" + Random.Range(0, 1000000);
		}

		public void SeedInput()
		{
			Keyboard.OnConfirm += SetSeed;
			Keyboard.OnCancel += StopSeedInput;
			UserInterface.Instance.SetState(InterfaceState.KEYBOARD, false);
		}

		private void SetSeed(string text)
		{
			StopSeedInput();
			Seed.text = text;
		}

		private void StopSeedInput()
		{
			Keyboard.OnConfirm -= SetSeed;
			Keyboard.OnCancel -= StopSeedInput;
		}

		private void OnDestroy()
		{
			StopSeedInput();
		}

		public void Generate()
		{
			int seed;
			int.TryParse(Seed.Content, out seed);
			UserInterface.Instance.SetState(InterfaceState.LOADING_SCREEN, true);
			Manager.Instance.Initialize(seed, ObjectDensity.Value, GrassDensity.Value);
		}
	}
}

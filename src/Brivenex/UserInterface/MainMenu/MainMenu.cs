using Brivenex.Data;
using UnityEngine;
using Keyboard = Brivenex.UserInterface.VirtualKeyboard.VirtualKeyboard;

namespace Brivenex.UserInterface.MainMenu
{
	/// <summary>
	/// MAIN_MENU: New game names the town on the keyboard, makes the new profile
	/// (DataManager.NewGame) and loads the game scene; Load game opens the save list (LOAD_MENU).
	/// </summary>
	public class MainMenu : Interface
	{
		public SceneLoad SceneLoad;

		public void NewGame()
		{
			Keyboard.OnConfirm += NameTown;
			Keyboard.OnCancel += StopNaming;
			UserInterface.Instance.SetState(InterfaceState.KEYBOARD, false);
		}

		public void LoadGame()
		{
			UserInterface.Instance.SetState(InterfaceState.LOAD_MENU, false);
		}

		public void Quit()
		{
			Application.Quit();
		}

		private void NameTown(string name)
		{
			StopNaming();
			if (string.IsNullOrEmpty(name))
			{
				return;
			}
			DataManager.NewGame(name);
			SceneLoad.Load();
		}

		private void StopNaming()
		{
			Keyboard.OnConfirm -= NameTown;
			Keyboard.OnCancel -= StopNaming;
		}

		private void OnDestroy()
		{
			StopNaming();
		}
	}
}

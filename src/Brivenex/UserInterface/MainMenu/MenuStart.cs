using Brivenex.Data;
using UnityEngine;

namespace Brivenex.UserInterface.MainMenu
{
	/// <summary>
	/// The menu scene's start: the settings bootstrap (DataManager.Initialize) and the main menu.
	/// </summary>
	public class MenuStart : MonoBehaviour
	{
		private void Start()
		{
			DataManager.Initialize();
			UserInterface.Instance.SetState(InterfaceState.MAIN_MENU, true);
		}
	}
}

using Brivenex;
using Brivenex.Data;
using Brivenex.Input;
using Brivenex.TerrainEngineExpanded;
using Brivenex.UserInterface;
using UnityEngine;
using Keyboard = Brivenex.UserInterface.VirtualKeyboard.VirtualKeyboard;

// The two screens the source names only by InterfaceState (MAIN_MENU, TERRAIN_SETTINGS) and the
// menu scene's start, which src does not hold: written here, from what their callers expect
// (map 04 §2.5), so the menu side sets DataManager.GameData and starts the world.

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

/// <summary>
/// TERRAIN_SETTINGS (opened by GameManager for a new game): seed and densities, then the
/// loading screen and the world start as GameManager does for a saved game.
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

    public void Generate()
    {
        int seed;
        int.TryParse(Seed.Content, out seed);
        UserInterface.Instance.SetState(InterfaceState.LOADING_SCREEN, true);
        Manager.Instance.Initialize(seed, ObjectDensity.Value, GrassDensity.Value);
    }
}

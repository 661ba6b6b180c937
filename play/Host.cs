using System;
using UnityEngine;

/// <summary>
/// The host's part of the game: builds the scenes' objects, steps the engine's frame loop and takes
/// the player's device as typed commands, one a line.
/// </summary>
public static class Host
{
    static bool Started;

    /// <summary>
    /// Registers the scenes in build order and loads the first one.
    /// </summary>
    public static void Start()
    {
        if (Started)
            return;
        Started = true;
        // Loads the game's assembly, where the input actions are declared.
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(BrivenexActions).TypeHandle);
        Scenes.Register();
        EngineHost.Step(1);
    }

    /// <summary>
    /// Runs one command: `wait N` steps N frames, `click NAME` clicks the control on the object so
    /// named, `quit` ends; any other word presses the input action of that name (or id) for a
    /// frame. Returns false on quit.
    /// </summary>
    public static bool Command(string Line)
    {
        string[] Parts = Line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (Parts.Length == 0)
            return true;
        string Argument = Parts.Length > 1 ? Parts[1].Trim() : "";
        switch (Parts[0])
        {
            case "quit":
                return false;
            case "wait":
                EngineHost.Step(Argument.Length > 0 ? int.Parse(Argument) : 1);
                break;
            case "click":
                Click(Argument);
                EngineHost.Step(1);
                break;
            default:
                int Id;
                try
                {
                    Rewired.ReInput.HostPress(int.TryParse(Parts[0], out Id) ? Id : Rewired.ReInput.ActionId(Parts[0]));
                }
                catch (ArgumentException E)
                {
                    Debug.Log(E.Message);
                    return true;
                }
                EngineHost.Step(1);
                break;
        }
        return true;
    }

    /// <summary>
    /// Clicks the EZ GUI control on the active object of that name, as a pointer tap would.
    /// </summary>
    public static bool Click(string Name)
    {
        foreach (AutoSpriteControlBase Control in UnityEngine.Object.FindObjectsOfType<AutoSpriteControlBase>())
        {
            if (Control.gameObject.name == Name && Control.gameObject.activeInHierarchy)
            {
                Control.HostClick();
                return true;
            }
        }
        Debug.Log("No control named " + Name);
        return false;
    }
}

/*
 * Drives three action containers from one key. OnKeyDown and OnKeyUp fire on the press and release
 * frames and then invert their states, OnKey fires every frame the key is held, and all three are
 * updated each frame. A press also toggles the behaviours in DisableIfActive.
 */
using UnityEngine;

public class KeyEventScript : MonoBehaviour
{
    public string Name;

    public KeyCode Key;
    public TerrainEngine.ActiveDisableContainer OnKey;
    public TerrainEngine.ActiveDisableContainer OnKeyDown;
    public TerrainEngine.ActiveDisableContainer OnKeyUp;

    public MonoBehaviour[] DisableIfActive;

    public bool[] LastStates;

    private void Update()
    {
        if (Input.GetKeyDown(Key))
        {
            // Reallocating clears the remembered states whenever the array length no longer
            // matches.
            if (LastStates == null || LastStates.Length != DisableIfActive.Length)
                LastStates = new bool[DisableIfActive.Length];

            for (int i = 0; i < LastStates.Length; i++)
            {
                // A behaviour is flipped when it is enabled, or when its state differs from the
                // remembered one. So a behaviour turned off here comes back on the next press,
                // while one first seen disabled is left alone.
                if (LastStates[i] != DisableIfActive[i].enabled || DisableIfActive[i].enabled)
                {
                    LastStates[i] = DisableIfActive[i].enabled;
                    DisableIfActive[i].enabled = !DisableIfActive[i].enabled;
                }
            }

            OnKeyDown.Call();
            OnKeyDown.InverseStates();
        }
        else if (Input.GetKeyUp(Key))
        {
            OnKeyUp.Call();
            OnKeyUp.InverseStates();
        }

        if (Input.GetKey(Key))
        {
            OnKey.Call();
        }

        OnKey.Update();
        OnKeyDown.Update();
        OnKeyUp.Update();
    }
}

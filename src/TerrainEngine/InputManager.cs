using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Input used by the terrain tools; forwards to Unity's Input.
    /// </summary>
    public static class InputManager
    {
        public static bool GetMouseButton(int Button)
        {
            return Input.GetMouseButton(Button);
        }

        public static bool GetMouseButtonDown(int Button)
        {
            return Input.GetMouseButtonDown(Button);
        }

        public static float GetAxis(string Name)
        {
            return Input.GetAxis(Name);
        }
    }
}

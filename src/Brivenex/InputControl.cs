using System;
using UnityEngine;
using Rewired;

using Brivenex.Input;
using Brivenex.UserInterface;

namespace Brivenex
{
    /// <summary>
    /// Scene singleton over Rewired player 0 and the input classes (the UserInput components on
    /// this object and its children). The active InputMethod decides which of them listen: their
    /// Rewired maps are enabled, MenuEvents subscribes their handlers, and each frame the camera,
    /// design, interface and buildanaut axes are read. SetControllerMap picks the method for the
    /// current interface state; SetInputMethod sets one directly (the scanner).
    /// </summary>
    public class InputControl : MonoBehaviour
    {
        public static InputControl Instance { get; private set; }

        /// <summary>
        /// Cleared while a save runs. Every input handler checks it.
        /// </summary>
        [SerializeField] public bool AllowInput = true;

        public InputMethod InputMethod { get; private set; }

        private Rewired.Player m_Player;
        private UserInput[] m_Inputs;

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            m_Player = ReInput.players.GetPlayer(0);
        }

        private void Start()
        {
            SetControllerMap();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Update()
        {
            if (m_Inputs == null)
            {
                return;
            }

            foreach (UserInput input in m_Inputs)
            {
                if (input == null || !input.Subscribed)
                {
                    continue;
                }

                switch (input)
                {
                    case CameraInput cameraInput: cameraInput.Input(m_Player); break;
                    case DesignInput designInput: designInput.Input(m_Player); break;
                    case InterfaceInput interfaceInput: interfaceInput.Input(m_Player); break;
                    case BuildanautInput buildanautInput: buildanautInput.Input(m_Player); break;
                }
            }
        }

        /// <summary>
        /// Equipment plays with the buildanaut controls, Design with the design controls, the
        /// inventory wheel with the interface controls only; every other state is a menu.
        /// </summary>
        public void SetControllerMap()
        {
            switch (State)
            {
                case InterfaceState.EQUIPMENT: SetInputMethod(InputMethod.BUILDANAUT); break;
                case InterfaceState.DESIGN: SetInputMethod(InputMethod.DESIGN); break;
                case InterfaceState.VEHICLES: SetInputMethod(InputMethod.VEHICLE); break;
                case InterfaceState.INVENTORY: SetInputMethod(InputMethod.INTERFACE); break;
                default: SetInputMethod(InputMethod.MENU); break;
            }
        }

        public void SetInputMethod(InputMethod inputMethod)
        {
            InputMethod = inputMethod;
            m_Inputs = GetComponentsInChildren<UserInput>(true);

            foreach (InputMethod method in Enum.GetValues(typeof(InputMethod)))
            {
                m_Player.controllers.maps.SetMapsEnabled(Uses(method), GetMapName(method));
            }

            foreach (UserInput input in m_Inputs)
            {
                if (input == null)
                {
                    continue;
                }

                InputMethod method = GetInputMethod(input);

                if (input.Subscribed != Uses(method))
                {
                    input.MenuEvents(m_Player, GetMapName(method), Uses(method));
                }
            }
        }

        /// <summary>
        /// Rumbles both motors, only when the player turned vibration on.
        /// </summary>
        public void Vibrate(float strength, float duration)
        {
            if (Data.DataManager.GameSettings != null && Data.DataManager.GameSettings.VibrateEnabled)
            {
                m_Player.SetVibration(0, strength, duration);
                m_Player.SetVibration(1, strength, duration);
            }
        }

        private InterfaceState State
        {
            get { return UserInterface.UserInterface.Instance != null ? UserInterface.UserInterface.Instance.InterfaceState : InterfaceState.EMPTY; }
        }

        /// <summary>
        /// Menus use the menu map (and the system map in the pause menu, whose key also closes it).
        /// A playing method brings the system and interface maps, and the camera map unless the
        /// design controls turn the camera themselves.
        /// </summary>
        private bool Uses(InputMethod method)
        {
            switch (InputMethod)
            {
                case InputMethod.MENU:
                    return method == InputMethod.MENU || (method == InputMethod.SYSTEM && State == InterfaceState.PAUSE_MENU);
                case InputMethod.SYSTEM:
                case InputMethod.INTERFACE:
                    return method == InputMethod;
                default:
                    return method == InputMethod || method == InputMethod.SYSTEM || method == InputMethod.INTERFACE ||
                        (method == InputMethod.CAMERA && InputMethod != InputMethod.DESIGN);
            }
        }

        private static InputMethod GetInputMethod(UserInput input)
        {
            switch (input)
            {
                case SystemInput _: return InputMethod.SYSTEM;
                case CameraInput _: return InputMethod.CAMERA;
                case BuildanautInput _: return InputMethod.BUILDANAUT;
                case VehicleInput _: return InputMethod.VEHICLE;
                case DesignInput _: return InputMethod.DESIGN;
                case InterfaceInput _: return InputMethod.INTERFACE;
                case ScannerInput _: return InputMethod.SCANNER;
                default: return InputMethod.MENU;
            }
        }

        /// <summary>
        /// The Rewired map category of a method: "BUILDANAUT" is "Buildanaut".
        /// </summary>
        private static string GetMapName(InputMethod method)
        {
            string name = method.ToString();
            return name.Substring(0, 1) + name.Substring(1).ToLowerInvariant();
        }
    }
}

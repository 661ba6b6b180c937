using System.Collections.Generic;
using UnityEngine;

using Brivenex.Input;

namespace Brivenex.UserInterface
{
    /// <summary>
    /// Scene singleton that runs the screens. Each InterfaceState has a screen, the prefab
    /// Resources/Interface/&lt;STATE&gt; (e.g. Interface/EQUIPMENT), created under this object.
    /// SetState(state, true) closes every screen and HUD menu and opens the one for state;
    /// SetState(state, false) opens it over the open screens, or brings it back when it is
    /// already open. Only the screen of InterfaceState gets input, and InputControl is switched
    /// to match. HUD menus (the compass) are loaded beside the screens with LoadMenu.
    /// </summary>
    public class UserInterface : MonoBehaviour
    {
        public static UserInterface Instance { get; private set; }

        [SerializeField] public UnityEngine.Camera UICamera;
        [SerializeField] public Overhead.Overhead Overhead;

        public InterfaceState InterfaceState { get; private set; }
        public InterfaceState PreviousInterfaceState { get; private set; }

        /// <summary>
        /// What the next screen opens on: the PauseMenu.Type page for PAUSE_MENU, the Items.ItemType
        /// for ITEM_MENU. A property, so inspector events can set it before OpenMenu.
        /// </summary>
        public int ReferenceIndex { get; set; }

        /// <summary>
        /// Open screens, the one on top last.
        /// </summary>
        private readonly List<Interface> m_Interfaces = new List<Interface>();
        private readonly Dictionary<InterfaceState, GameObject> m_Menus = new Dictionary<InterfaceState, GameObject>();
        /// <summary>
        /// Input method of each covered state, given back when the state returns (the scanner
        /// keeps its controls under the pause menu).
        /// </summary>
        private readonly Dictionary<InterfaceState, InputMethod> m_InputMethods = new Dictionary<InterfaceState, InputMethod>();

        #region MonoBehaviour

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;

            if (UICamera == null)
            {
                UICamera = new GameObject("UICamera").AddComponent<UnityEngine.Camera>();
                UICamera.orthographic = true;
                UICamera.transform.SetParent(transform, false);
            }

            if (Overhead == null)
            {
                Overhead = GetComponentInChildren<Overhead.Overhead>() ?? gameObject.AddComponent<Overhead.Overhead>();
            }
        }

        private void OnEnable()
        {
            SystemInput.OnPauseMenu += OnPauseMenu;
            SystemInput.OnJobsMenu += OnJobsMenu;
            SystemInput.OnMapMenu += OnMapMenu;
            SystemInput.OnHelpMenu += OnHelpMenu;
            InterfaceInput.OnJobsMenu += OnJobsMenu;
            InterfaceInput.OnToolTips += OnHelpMenu;
        }

        private void OnDisable()
        {
            SystemInput.OnPauseMenu -= OnPauseMenu;
            SystemInput.OnJobsMenu -= OnJobsMenu;
            SystemInput.OnMapMenu -= OnMapMenu;
            SystemInput.OnHelpMenu -= OnHelpMenu;
            InterfaceInput.OnJobsMenu -= OnJobsMenu;
            InterfaceInput.OnToolTips -= OnHelpMenu;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        #endregion

        #region State

        public void SetState(InterfaceState state, bool clear)
        {
            m_Interfaces.RemoveAll(screen => screen == null);

            if (clear)
            {
                Clear();
            }
            else if (InputControl.Instance != null)
            {
                m_InputMethods[InterfaceState] = InputControl.Instance.InputMethod;
            }

            PreviousInterfaceState = InterfaceState;
            InterfaceState = state;

            Interface current = m_Interfaces.FindLast(screen => screen.State == state);

            foreach (Interface screen in m_Interfaces)
            {
                if (screen != current)
                {
                    screen.SetInput(false);
                }
            }

            InputMethod inputMethod;
            bool restore = m_InputMethods.TryGetValue(state, out inputMethod) && current != null;

            m_InputMethods.Remove(state);

            if (current != null)
            {
                m_Interfaces.Remove(current);
                m_Interfaces.Add(current);
            }
            else
            {
                current = Open(state);
            }

            if (current != null)
            {
                current.SetInput(true);
            }

            if (InputControl.Instance != null)
            {
                if (restore)
                {
                    InputControl.Instance.SetInputMethod(inputMethod);
                }
                else
                {
                    InputControl.Instance.SetControllerMap();
                }
            }
        }

        /// <summary>
        /// Goes back to the open screen below the current one, or to the previous state when none
        /// is left. Works whether the closing screen was removed before or after.
        /// </summary>
        public void ReturnState()
        {
            m_Interfaces.RemoveAll(screen => screen == null);

            Interface below = m_Interfaces.FindLast(screen => screen.State != InterfaceState);

            SetState(below != null ? below.State : PreviousInterfaceState, false);
        }

        /// <summary>
        /// Drops a closing screen from the open ones; the caller destroys it.
        /// </summary>
        public void RemoveInterface(Interface screen)
        {
            if (m_Interfaces.Remove(screen))
            {
                screen.SetInput(false);
            }
        }

        /// <summary>
        /// Loads a HUD menu beside the screens, once, without changing the state.
        /// </summary>
        public void LoadMenu(InterfaceState state)
        {
            GameObject menu;

            if (m_Menus.TryGetValue(state, out menu) && menu != null)
            {
                return;
            }

            GameObject prefab = Resources.Load("Interface/" + state) as GameObject;

            if (prefab == null)
            {
                Debug.LogError("UserInterface.LoadMenu: no prefab Interface/" + state);
                return;
            }

            m_Menus[state] = Instantiate(prefab, transform) as GameObject;
        }

        /// <summary>
        /// Inspector entry (one argument): opens a screen over the current one, showing
        /// ReferenceIndex.
        /// </summary>
        public void OpenMenu(int state)
        {
            SetState((InterfaceState)state, false);
        }

        public bool is_DesignMode()
        {
            return InterfaceState == InterfaceState.DESIGN;
        }

        /// <summary>
        /// Closes every screen and HUD menu. They are deactivated at once, so none of them reacts
        /// to input for the rest of the frame, and destroyed at its end.
        /// </summary>
        private void Clear()
        {
            foreach (Interface screen in m_Interfaces)
            {
                screen.gameObject.SetActive(false);
                Destroy(screen.gameObject);
            }

            foreach (GameObject menu in m_Menus.Values)
            {
                if (menu != null)
                {
                    menu.SetActive(false);
                    Destroy(menu);
                }
            }

            m_Interfaces.Clear();
            m_Menus.Clear();
            m_InputMethods.Clear();
        }

        /// <summary>
        /// The screen is registered before it wakes, so what its OnEnable asks of this object
        /// (its menu substate) already reaches it.
        /// </summary>
        private Interface Open(InterfaceState state)
        {
            GameObject prefab = Resources.Load("Interface/" + state) as GameObject;

            if (prefab == null)
            {
                Debug.LogError("UserInterface.SetState: no prefab Interface/" + state);
                return null;
            }

            bool active = prefab.activeSelf;

            prefab.SetActive(false);
            GameObject instance = Instantiate(prefab, transform) as GameObject;
            prefab.SetActive(active);

            instance.name = prefab.name;

            Interface screen = instance.GetComponent<Interface>();

            if (screen == null)
            {
                Debug.LogError("UserInterface.SetState: Interface/" + state + " has no Interface");
                Destroy(instance);
                return null;
            }

            screen.State = state;
            m_Interfaces.Add(screen);

            instance.SetActive(active);

            ItemMenu.ItemMenu itemMenu = screen as ItemMenu.ItemMenu;

            if (itemMenu != null)
            {
                itemMenu.Initialize((Brivenex.Items.ItemType)ReferenceIndex);
            }

            return screen;
        }

        #endregion

        #region Menu substate and action bar

        public void SetMenuSubstate(Substate substate)
        {
            foreach (Interface screen in m_Interfaces.ToArray())
            {
                if (screen != null) screen.SetMenuSubstate(substate);
            }
        }

        public void SetMenuSubstate(Substate substate, int index)
        {
            foreach (Interface screen in m_Interfaces.ToArray())
            {
                if (screen != null) screen.SetMenuSubstate(substate, index);
            }
        }

        public void SetMenuSubstate(Substate substate, bool state)
        {
            foreach (Interface screen in m_Interfaces.ToArray())
            {
                if (screen != null) screen.SetMenuSubstate(substate, state);
            }
        }

        public void SetActionBar(bool state)
        {
            foreach (ActionBar actionBar in GetComponentsInChildren<ActionBar>())
            {
                if (state)
                {
                    actionBar.Display();
                }
                else
                {
                    actionBar.Hide();
                }
            }
        }

        /// <summary>
        /// The design reticle's placement turned valid: the action bars enable placing.
        /// </summary>
        public void CallOnValid()
        {
            foreach (ActionBar actionBar in GetComponentsInChildren<ActionBar>())
            {
                actionBar.SetValid(true);
            }
        }

        public void CallOnInvalid()
        {
            foreach (ActionBar actionBar in GetComponentsInChildren<ActionBar>())
            {
                actionBar.SetValid(false);
            }
        }

        #endregion

        #region Pause menu shortcuts

        /// <summary>
        /// The menu key opens the pause menu from play and closes it again.
        /// </summary>
        private void OnPauseMenu()
        {
            Interface current = m_Interfaces.FindLast(screen => screen != null && screen.State == InterfaceState.PAUSE_MENU);

            if (InterfaceState == InterfaceState.PAUSE_MENU && current != null)
            {
                current.Cancel(true);
            }
            else
            {
                OpenPauseMenu(PauseMenu.Type.GENERAL);
            }
        }

        private void OnJobsMenu()
        {
            OpenPauseMenu(PauseMenu.Type.JOBS);
        }

        private void OnJobsMenu(bool state)
        {
            if (state) OpenPauseMenu(PauseMenu.Type.JOBS);
        }

        private void OnMapMenu()
        {
            OpenPauseMenu(PauseMenu.Type.MAP);
        }

        private void OnHelpMenu()
        {
            OpenPauseMenu(PauseMenu.Type.HELP);
        }

        private void OnHelpMenu(bool state)
        {
            if (state) OpenPauseMenu(PauseMenu.Type.HELP);
        }

        /// <summary>
        /// Only from play (Equipment or Design); the page is handed on through ReferenceIndex.
        /// </summary>
        private void OpenPauseMenu(PauseMenu.Type type)
        {
            if (InterfaceState == InterfaceState.EQUIPMENT || InterfaceState == InterfaceState.DESIGN)
            {
                ReferenceIndex = (int)type;
                SetState(InterfaceState.PAUSE_MENU, false);
            }
        }

        #endregion
    }
}

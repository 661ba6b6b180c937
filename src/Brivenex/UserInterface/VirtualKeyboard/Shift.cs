/*
 * Shift key that drives the keyboard's three-stage case mode and shows it on a multi-state toggle
 * button. The toggle button's states come in groups of three. _state picks the group from the
 * keyboard's flags (0 for none, 3 for shift, 6 for caps lock), and SetControlState adds 0, 1 or 2
 * for normal, over and active. Pointer input arrives through the delegate added in Start. Keyboard
 * input arrives through the static VirtualKeyboard events, which the key subscribes to while
 * enabled.
 */
using UnityEngine;

namespace Brivenex.UserInterface.VirtualKeyboard
{
    public class Shift : Key
    {
        #region Variables
        public UIStateToggleBtn _toggleButton;

        public UIButton.CONTROL_STATE _controlState;

        /// <summary>
        /// Base offset into the toggle button's states. For example, with caps lock on it is 6, so
        /// hovering shows state 7 and pressing shows state 8.
        /// </summary>
        public int _state;

        #endregion

        #region MonoBehaviour Methods

        void Start()
        {
            Initialize();
        }

        void Initialize()
        {
            _toggleButton.AddInputDelegate(Interaction);
        }

        void OnEnable()
        {
            // Each subscription is paired with a removal in OnDisable, so a disabled key stops
            // reacting to keyboard broadcasts.
            VirtualKeyboard.OnAction += Action;
            VirtualKeyboard.OnSelect += OnSelect;
            VirtualKeyboard.OnLowercase += OnLowercase;
            VirtualKeyboard.OnUppercase += OnUppercase;
        }

        void OnDisable()
        {
            VirtualKeyboard.OnAction -= Action;
            VirtualKeyboard.OnSelect -= OnSelect;
            VirtualKeyboard.OnLowercase -= OnLowercase;
            VirtualKeyboard.OnUppercase -= OnUppercase;
        }
        #endregion

        #region Virtual Keyboard Events

        /// <summary>
        /// Every subscribed key receives OnAction, so only the targetted one steps the keyboard's
        /// shift cycle.
        /// </summary>
        public override void Action()
        {
            if ( _targetted )
            {
                VirtualKeyboard.Instance.Shift();
            }
        }
        public void OnSelect()
        {
            Select();
            if (_targetted)
            {
                SetControlState(UIButton.CONTROL_STATE.OVER);
            }
            else
            {
                SetControlState(UIButton.CONTROL_STATE.NORMAL);
            }
        }

        /// <summary>
        /// Both case events recompute the offset the same way, because the keyboard raises one or
        /// the other after a shift change. The current visual state is then reapplied so the new
        /// group shows at once.
        /// </summary>
        public void OnUppercase()
        {
            if (VirtualKeyboard.Instance._capslock)
            {
                _state = 6;
            }
            else if (VirtualKeyboard.Instance._shift)
            {
                _state = 3;
            }
            else
            {
                _state = 0;
            }

            SetControlState(_controlState);
        }

        public void OnLowercase()
        {
            if (VirtualKeyboard.Instance._capslock)
            {
                _state = 6;
            }
            else if (VirtualKeyboard.Instance._shift)
            {
                _state = 3;
            }
            else
            {
                _state = 0;
            }

            SetControlState(_controlState);
        }

        #endregion

        #region Interaction: Mouse/Touch

        /// <summary>
        /// Hover and press are tracked through _controlState, which this class keeps itself rather
        /// than reading from the button. A press only acts if the key was already hovered. Focus is
        /// handed back to the text field after every event.
        /// </summary>
        public void Interaction( ref POINTER_INFO pointer )
        {
            switch ( pointer.evt )
            {
                case POINTER_INFO.INPUT_EVENT.MOVE:
                    if ( _controlState == UIButton.CONTROL_STATE.NORMAL )
                    {
                        VirtualKeyboard.Instance.Select(this);
                    }
                    SetControlState( UIButton.CONTROL_STATE.OVER );
                    break;
                case POINTER_INFO.INPUT_EVENT.PRESS:
                case POINTER_INFO.INPUT_EVENT.DRAG:
                    if ( _controlState == UIButton.CONTROL_STATE.OVER )
                    {
                        Action();
                    }
                    SetControlState( UIButton.CONTROL_STATE.ACTIVE );
                    break;
                case POINTER_INFO.INPUT_EVENT.RELEASE:
                case POINTER_INFO.INPUT_EVENT.TAP:
                    SetControlState( UIButton.CONTROL_STATE.OVER );
                    break;
                case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
                case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
                    SetControlState( UIButton.CONTROL_STATE.NORMAL );
                    break;
            }

            VirtualKeyboard.Instance.ResetFocus();
        }

        #endregion

        #region VirtualKeyboard Interface Behaviour

        /// <summary>
        /// Sounds depend on the transition from the previous _controlState, which is why the field
        /// is only updated at the end. For example, normal to over plays the hover sound and over
        /// to active plays the press sound. DISABLED changes no visual state.
        /// </summary>
        public override void SetControlState( UIButton.CONTROL_STATE state )
        {
            switch ( state )
            {
                case UIButton.CONTROL_STATE.NORMAL:

                    if (_controlState == UIButton.CONTROL_STATE.ACTIVE)
                    {
                        OnNormal("UIButton_Up");
                    }

                    _toggleButton.SetState(_state);

                    break;
                case UIButton.CONTROL_STATE.OVER:

                    if (_controlState == UIButton.CONTROL_STATE.NORMAL)
                    {
                        OnOver("UIButton_Over");
                    }
                    else if (_controlState == UIButton.CONTROL_STATE.ACTIVE)
                    {
                        OnNormal("UIButton_Up");
                    }

                    _toggleButton.SetState(_state + 1);

                    // Refreshes _targetted from the keyboard's current key after the key shows as
                    // hovered.
                    Select();
                    break;
                case UIButton.CONTROL_STATE.ACTIVE:

                    if (_controlState == UIButton.CONTROL_STATE.OVER)
                    {
                        OnActive("UIButton_Down");
                    }

                    _toggleButton.SetState(_state + 2);

                    break;
                case UIButton.CONTROL_STATE.DISABLED:
                    break;
            }

            _controlState = state;
        }

        #endregion
    }
}

/*
 * Keyboard key that carries a piece of text, shows it in a SpriteText and changes its case on the
 * keyboard's case events. Its press runs a configured UnityEvent, which can call SendText to
 * insert _text into the keyboard's field. Each visual state reapplies a Modify to the label before
 * the base class plays the state's sound. Pointer events and keyboard broadcasts both end in
 * SetControlState, which compares against the button's previous state.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using Brivenex.UserInterface.Text;

using UVector2 = UnityEngine.Vector2;
using URect = UnityEngine.Rect;
using UEvent = UnityEngine.Event;
using UEvents = UnityEngine.Events;
using UColor = UnityEngine.Color;

using UAnimationCurve = UnityEngine.AnimationCurve;
using UMonoBehaviour = UnityEngine.MonoBehaviour;
using UMath = UnityEngine.Mathf;
using UWaitForSeconds = UnityEngine.WaitForSeconds;
using USkinnedMeshRenderer = UnityEngine.SkinnedMeshRenderer;
using USpace = UnityEngine.Space;
using UScreen = UnityEngine.Screen;
using SpriteTextBox = SpriteText;
using Object = UnityEngine.Object;

namespace Brivenex.UserInterface.VirtualKeyboard
{
    public class TextKey : Key
    {
        #region UnityEngine.Events

        public UnityEngine.Events.UnityEvent _action;
        #endregion
        #region Variables

        /// <summary>
        /// The text shown and sent. The case events rewrite it in place, so SendText inserts
        /// whatever case it has when the key is pressed.
        /// </summary>
        public string _text;

        public UIButton _button;

        public SpriteText _spriteText;

        /// <summary>
        /// One label adjustment per visual state, applied by the On... overrides below.
        /// </summary>
        public Modify _normalModify;

        public Modify _activeModify;

        public Modify _hoverModify;

        public Modify _disableModify;
        #endregion
        #region MonoBehaviour Methods

        private void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
            _button.AddInputDelegate(Interaction);
        }

        private void OnEnable()
        {
            VirtualKeyboard.OnAction += Action;
            VirtualKeyboard.OnSelect += OnSelect;
            VirtualKeyboard.OnLowercase += OnLowercase;
            VirtualKeyboard.OnUppercase += OnUppercase;
        }

        private void OnDisable()
        {
            VirtualKeyboard.OnAction -= Action;
            VirtualKeyboard.OnSelect -= OnSelect;
            VirtualKeyboard.OnLowercase -= OnLowercase;
            VirtualKeyboard.OnUppercase -= OnUppercase;
        }
        #endregion
        #region Virtual Keyboard Events

        public override void Action()
        {
            if ( _targetted )
            {
                _action.Invoke();
            }
        }

        public void OnSelect()
        {
            Select();
            if ( _targetted )
            {
                SetControlState( UIButton.CONTROL_STATE.OVER );
            }
            else
            {
                SetControlState( UIButton.CONTROL_STATE.NORMAL );
            }
        }

        /// <summary>
        /// Uses the current culture's casing rules. For example, "a" becomes "A" here and goes back
        /// to "a" on the next lowercase event; the label is updated to match.
        /// </summary>
        public void OnUppercase()
        {
            _text = _text.ToUpper(CultureInfo.CurrentCulture);
            _spriteText.Text = _text;
        }

        public void OnLowercase()
        {
            _text = _text.ToLower(CultureInfo.CurrentCulture);
            _spriteText.Text = _text;
        }

        #endregion

        #region Interaction: Mouse/Touch

        public void Interaction( ref POINTER_INFO pointer )
        {
            switch ( pointer.evt )
            {
                // Hover always calls Select. The keyboard ignores the call when this key is
                // already current, so no extra broadcast follows.
                case POINTER_INFO.INPUT_EVENT.MOVE:
                    VirtualKeyboard.Instance.Select(this);
                    SetControlState( UIButton.CONTROL_STATE.OVER );
                    break;
                case POINTER_INFO.INPUT_EVENT.PRESS:
                // A press fires the action only from the over state. A drag that follows the press
                // finds the button already active and does not repeat it.
                case POINTER_INFO.INPUT_EVENT.DRAG:
                    if ( _button.controlState == UIButton.CONTROL_STATE.OVER )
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
        /// The button's state is read before it is replaced at the end, so each branch picks a
        /// sound by transition. Active to normal or over plays the release sound, normal to over
        /// the hover sound, and over to active the press sound. Calls without a name still run the
        /// overrides below, so the label modifier is applied either way.
        /// </summary>
        public override void SetControlState
        (
            UIButton.CONTROL_STATE state
        )
        {
            switch(state)
            {
                case UIButton.CONTROL_STATE.NORMAL:

                    if (_button.controlState == UIButton.CONTROL_STATE.ACTIVE)
                    {
                        OnNormal("UIButton_Up");
                    }
                    else
                    {
                        OnNormal();
                    }

                    break;
                case UIButton.CONTROL_STATE.OVER:

                    if (_button.controlState == UIButton.CONTROL_STATE.NORMAL)
                    {
                        OnOver("UIButton_Over");
                    }
                    else if (_button.controlState == UIButton.CONTROL_STATE.ACTIVE)
                    {
                        OnOver("UIButton_Up");
                    }
                    else
                    {
                        OnOver();
                    }

                    // Refreshes _targetted from the keyboard's current key whenever the key shows
                    // as hovered.
                    Select();
                    break;
                case UIButton.CONTROL_STATE.ACTIVE:
                    if (_button.controlState == UIButton.CONTROL_STATE.OVER)
                    {
                        OnActive("UIButton_Down");
                    }
                    else
                    {
                        OnActive();
                    }
                    break;
                case UIButton.CONTROL_STATE.DISABLED:
                    break;
            }

            _button.SetControlState(state);
        }
        #endregion

        #region Key Behaviour

        /// <summary>
        /// The label changes first and the sound plays second. An empty name leaves only the label
        /// change.
        /// </summary>
        public override void OnNormal(string audio = "")
        {
            _normalModify.Adjust(_spriteText);

            base.OnNormal( audio );
        }

        public override void OnActive(string audio = "")
        {
            _activeModify.Adjust(_spriteText);

            base.OnActive( audio );
        }

        public override void OnOver(string audio = "")
        {
            _hoverModify.Adjust(_spriteText);

            base.OnOver( audio );
        }

        public override void OnDisabled(string audio = "")
        {
            _disableModify.Adjust(_spriteText);

            base.OnDisabled( audio );
        }

        /// <summary>
        /// Hands _text to the keyboard, which inserts it, lowers a one-shot shift and returns focus
        /// to the field.
        /// </summary>
        public void SendText()
        {
            if ( VirtualKeyboard.Instance != null )
            {
                VirtualKeyboard.Instance.SendInput( _text );
            }
        }

        #endregion
    }
}

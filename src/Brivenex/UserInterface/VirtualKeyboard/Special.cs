/*
 * Keyboard key whose press runs a UnityEvent configured on the component, drawn by a plain
 * UIButton. Pointer events from the button's input delegate and the keyboard's static OnAction and
 * OnSelect broadcasts all end in SetControlState. That method plays a transition sound and then
 * passes the state to the button. This key does not subscribe to the case events.
 */
using UnityEngine;

using UVector2 = UnityEngine.Vector2;
using URect = UnityEngine.Rect;
using UEvent = UnityEngine.Event;
using UColor = UnityEngine.Color;

using UAnimationCurve = UnityEngine.AnimationCurve;
using UMonoBehaviour = UnityEngine.MonoBehaviour;
using UMath = UnityEngine.Mathf;
using UWaitForSeconds = UnityEngine.WaitForSeconds;
using USkinnedMeshRenderer = UnityEngine.SkinnedMeshRenderer;
using USpace = UnityEngine.Space;
using UScreen = UnityEngine.Screen;
using SpriteTextBox = SpriteText;

namespace Brivenex.UserInterface.VirtualKeyboard
{
	public class Special : Key
	{
        #region UnityEngine.Events

        /// <summary>
        /// Invoked only when this key is the targetted one, whether the trigger was a controller
        /// confirm or a pointer press.
        /// </summary>
        public UnityEngine.Events.UnityEvent _action;
        #endregion
		#region Variables

		public UIButton _button;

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
		}

		private void OnDisable()
		{
			VirtualKeyboard.OnAction -= Action;
			VirtualKeyboard.OnSelect -= OnSelect;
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

        /// <summary>
        /// Runs for every subscribed key whenever the keyboard's selection changes. The newly
        /// selected key turns to over and all others go back to normal.
        /// </summary>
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
        #endregion

        #region Interaction: Mouse/Touch

        /// <summary>
        /// Hover only asks the keyboard to select this key when the button was normal, which avoids
        /// a repeat request while the pointer keeps moving over it. A press or drag fires the
        /// action only from the over state. A drag that arrives after the press finds the button
        /// already active and does not fire it again.
        /// </summary>
        public void Interaction( ref POINTER_INFO pointer )
        {
            switch ( pointer.evt )
            {
                case POINTER_INFO.INPUT_EVENT.MOVE:
                    if ( _button.controlState == UIButton.CONTROL_STATE.NORMAL )
                    {
                        VirtualKeyboard.Instance.Select(this);
                    }
                    SetControlState( UIButton.CONTROL_STATE.OVER );
                    break;
                case POINTER_INFO.INPUT_EVENT.PRESS:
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
        /// Reads the button's current state before changing it, so each sound marks a transition.
        /// Active to over or normal plays the release sound, normal to over plays the hover sound,
        /// and over to active plays the press sound. Other transitions call the hooks with no sound
        /// name.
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

            // Applied last so the comparisons above still see the previous state.
            _button.SetControlState(state);
        }
		#endregion
	}
}

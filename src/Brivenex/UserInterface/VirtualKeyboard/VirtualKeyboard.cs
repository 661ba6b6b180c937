/*
 * On-screen keyboard interface that owns the edited UITextField and the currently selected Key,
 * and coordinates the keys through static events. Selecting a key raises OnSelect, which each
 * subscribed key answers by comparing itself to _key. Confirming raises OnAction, which only the
 * targetted key acts on. Shift changes raise OnUppercase or OnLowercase so the labels and the
 * shift key update. Text edits and caret moves go through UIManager.instance and then hand focus
 * back to the text field, while OnConfirm or OnCancel tell outside listeners how input ended.
 */
using UnityEngine;
using Object = UnityEngine.Object;
using UScreen = UnityEngine.Screen;

using Brivenex.Input;
using Brivenex.UserInterface.Text;
using DG.Tweening;
using Brivenex.Data;
using DarkTonic.MasterAudio;

namespace Brivenex.UserInterface.VirtualKeyboard
{
    public class VirtualKeyboard : Interface
    {
        #region Virtual Keyboard Events & Delegates
        public delegate void VirtualKeyboardContentEvent( string text );

        /// <summary>
        /// Raised with the field's content when input is confirmed. The event is static, so
        /// listeners can subscribe without holding the instance.
        /// </summary>
        public static event VirtualKeyboardContentEvent OnConfirm;

        public delegate void VirtualKeyboardEvent();

        public static event VirtualKeyboardEvent OnUppercase;

        public static event VirtualKeyboardEvent OnLowercase;

        /// <summary>
        /// Key-facing broadcasts. The keys subscribe in OnEnable and unsubscribe in OnDisable, so
        /// only enabled keys take part.
        /// </summary>
        public static event VirtualKeyboardEvent OnAction;

        public static event VirtualKeyboardEvent OnSelect;

        public static event VirtualKeyboardEvent OnCancel;
        #endregion

        #region Variables

        #region Singleton

        /// <summary>
        /// The single live keyboard, set in Awake or OnEnable and cleared in OnDestroy.
        /// </summary>
        private static VirtualKeyboard s_instance = null;

        private bool m_bInitialized = false;

        #endregion

        #region Localisation
        /// <summary>
        /// Localisation keys for Title. Initialize chooses between them by the active scene name.
        /// </summary>
        public int NameTownKey = 10005;
        public int NameStructureKey = 32009;

        public Title Title;
        #endregion

        public UITextField _textField;

        /// <summary>
        /// The currently selected key. The navigation and confirm handlers call into it, so it must
        /// be set before that input arrives.
        /// </summary>
        public Key _key;

        /// <summary>
        /// _shift alone means one-shot uppercase, cleared after the next inserted text. _capslock
        /// keeps uppercase until shift is pressed again, and Shift sets it together with _shift.
        /// </summary>
        public bool _capslock;

        public bool _shift;

        public DOTweenAnimation m_Animation;
        #endregion

        #region MonoBehaviour Methods
        /// <summary>
        /// Returns the existing instance, or builds a new GameObject with this component.
        /// AddComponent runs Awake on the new component, which stores it in s_instance.
        /// </summary>
        public static VirtualKeyboard Instance
        {
            get
            {
                return s_instance ?? new GameObject("VirtualKeyboard").AddComponent<VirtualKeyboard>();
            }
        }

        /// <summary>
        /// Reads the flag from the shared instance rather than from this component, so a duplicate
        /// reports the live keyboard's state.
        /// </summary>
        public bool Initialized
        {
            get
            {
                return VirtualKeyboard.Instance.m_bInitialized;
            }
        }

        /// <summary>
        /// A second keyboard destroys its own GameObject and leaves m_bInitialized false. Its
        /// OnEnable therefore returns before Initialize.
        /// </summary>
        private void Awake()
        {
            if (s_instance != null)
            {
                Destroy(this.gameObject);
                return;
            }
            else
            {
                s_instance = this;
            }

            this.m_bInitialized = true;
        }

        private void OnEnable()
        {
            if (s_instance == null)
            {
                s_instance = this;
            }

            // Unity runs Awake before OnEnable, so the live instance passes this check on its
            // first enable and shows the keyboard.
            if (this.m_bInitialized == false)
            {
                return;
            }

            Initialize();
        }

        /// <summary>
        /// Clears the slot only if it holds this instance, so a destroyed duplicate does not
        /// unregister the live one.
        /// </summary>
        private void OnDestroy()
        {
            if (s_instance == this)
            {
                s_instance = null;
            }
            this.m_bInitialized = false;
        }

        #endregion

        #region Private Methods

        #region Initialization

        /// <summary>
        /// Picks the title text by scene: "2_Menu" uses NameTownKey and any other scene uses
        /// NameStructureKey. It then focuses the field and shows the keyboard with the slide-in
        /// animation.
        /// </summary>
        private void Initialize()
        {
            #region Localisation

            if (Title != null)
            {

                if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Equals("2_Menu"))
                {
                    Title.Key = NameTownKey;
                }
                else
                {
                    Title.Key = NameStructureKey;
                }
                Title.Localize();
            }
            #endregion

            ResetFocus();
            Display(true);
        }
        #endregion

        #endregion

        #region Interface Behaviour

        public override void OnDisable()
        {
            SetInput(false);
        }

        #region Input

        /// <summary>
        /// Each subscription is guarded by its listening flag, so repeated calls neither add a
        /// handler twice nor remove one that was never added. Both the cancel and exit inputs map
        /// to Cancel, which deletes a character rather than closing the keyboard.
        /// </summary>
        public override void SetInput( bool state )
        {
            if ( state )
            {
                if (!listening_MenuInput_OnNavigateVerticalPositive)
                {
                    MenuInput.OnNavigateVerticalPositive += NavigateUp;
                    listening_MenuInput_OnNavigateVerticalPositive = true;
                }
                if (!listening_MenuInput_OnNavigateVerticalNegative)
                {
                    MenuInput.OnNavigateVerticalNegative += NavigateDown;
                    listening_MenuInput_OnNavigateVerticalNegative = true;
                }
                if (!listening_MenuInput_OnNavigateHorizontalPositive)
                {
                    MenuInput.OnNavigateHorizontalPositive += NavigateRight;
                    listening_MenuInput_OnNavigateHorizontalPositive = true;
                }
                if (!listening_MenuInput_OnNavigateHorizontalNegative)
                {
                    MenuInput.OnNavigateHorizontalNegative += NavigateLeft;
                    listening_MenuInput_OnNavigateHorizontalNegative = true;
                }
                if (!listening_MenuInput_OnConfirm)
                {
                    MenuInput.OnConfirm += Confirm;
                    listening_MenuInput_OnConfirm = true;
                }
                if (!listening_MenuInput_OnCancel)
                {
                    MenuInput.OnCancel += Cancel;
                    listening_MenuInput_OnCancel = true;
                }
                if (!listening_MenuInput_OnFilterNext)
                {
                    MenuInput.OnFilterNext += FilterNext;
                    listening_MenuInput_OnFilterNext = true;
                }
                if (!listening_MenuInput_OnFilterPrevious)
                {
                    MenuInput.OnFilterPrevious += FilterPrevious;
                    listening_MenuInput_OnFilterPrevious = true;
                }
                if (!listening_MenuInput_OnExit)
                {
                    MenuInput.OnExit += Cancel;
                    listening_MenuInput_OnExit = true;
                }
            }
            else
            {
                if (listening_MenuInput_OnNavigateVerticalPositive)
                {
                    MenuInput.OnNavigateVerticalPositive -= NavigateUp;
                    listening_MenuInput_OnNavigateVerticalPositive = false;
                }
                if (listening_MenuInput_OnNavigateVerticalNegative)
                {
                    MenuInput.OnNavigateVerticalNegative -= NavigateDown;
                    listening_MenuInput_OnNavigateVerticalNegative = false;
                }
                if (listening_MenuInput_OnNavigateHorizontalPositive)
                {
                    MenuInput.OnNavigateHorizontalPositive -= NavigateRight;
                    listening_MenuInput_OnNavigateHorizontalPositive = false;
                }
                if (listening_MenuInput_OnNavigateHorizontalNegative)
                {
                    MenuInput.OnNavigateHorizontalNegative -= NavigateLeft;
                    listening_MenuInput_OnNavigateHorizontalNegative = false;
                }
                if (listening_MenuInput_OnConfirm)
                {
                    MenuInput.OnConfirm -= Confirm;
                    listening_MenuInput_OnConfirm = false;
                }
                if (listening_MenuInput_OnCancel)
                {
                    MenuInput.OnCancel -= Cancel;
                    listening_MenuInput_OnCancel = false;
                }
                if (listening_MenuInput_OnFilterNext)
                {
                    MenuInput.OnFilterNext -= FilterNext;
                    listening_MenuInput_OnFilterNext = false;
                }
                if (listening_MenuInput_OnFilterPrevious)
                {
                    MenuInput.OnFilterPrevious -= FilterPrevious;
                    listening_MenuInput_OnFilterPrevious = false;
                }
                if (listening_MenuInput_OnExit)
                {
                    MenuInput.OnExit -= Cancel;
                    listening_MenuInput_OnExit = false;
                }
            }
        }

        #endregion

        #region Interface Methods

        /// <summary>
        /// After the text is inserted, ToLowercase ends a one-shot shift while caps lock stays, and
        /// focus goes back to the field.
        /// </summary>
        public void SendInput( string input )
        {
            UIManager.instance.ProcessInput( _textField, input );
            ToLowercase();
            ResetFocus();
        }

        public void Backspace()
        {
            // The deletion is passed to UIManager as a backspace character string.
            UIManager.instance.Backspace( _textField, "\b" );
            ResetFocus();
        }

        /// <summary>
        /// Called after key interactions and edits so that UIManager focus stays on the text field
        /// instead of moving to a pressed button.
        /// </summary>
        public void ResetFocus()
        {
            UIManager.instance.FocusObject = _textField;
        }

        public void RemoveFocus()
        {
            UIManager.instance.FocusObject = null;
        }

        /// <summary>
        /// Steps through three modes: off goes to shift, shift goes to caps lock, and caps lock
        /// goes back to off. For example, from off, two presses give caps lock and a third clears
        /// both flags and lowercases the keys.
        /// </summary>
        public void Shift()
        {
            if ( _capslock )
            {
                _capslock = false;
                _shift = false;
                ToLowercase();
            } 
            else if ( _shift )
            {
                _capslock = true;
                _shift = true;
                ToUppercase();
            } 
            else
            {
                _capslock = false;
                _shift = true;
                ToUppercase();
            }
        }

        /// <summary>
        /// Raises OnUppercase only when shift or caps lock is set.
        /// </summary>
        public void ToUppercase()
        {
            if ( _shift == false && _capslock == false )
            {
                return;
            }

            OnUppercase();
        }

        /// <summary>
        /// Does nothing under caps lock. Otherwise it clears the one-shot shift and raises
        /// OnLowercase.
        /// </summary>
        public void ToLowercase()
        {
            if ( _capslock )
            {
                return;
            }
            _shift = false;

            OnLowercase();
        }
        #endregion

        #region Control Events

        /// <summary>
        /// On press, broadcasts OnAction, which only the targetted key acts on, then shows that key
        /// as pressed. On release, the key returns to over.
        /// </summary>
        public override void Confirm( bool state )
        {
            if ( state )
            {
                OnAction();
                _key.SetControlState(UIButton.CONTROL_STATE.ACTIVE);
            }
            else
            {
                _key.SetControlState(UIButton.CONTROL_STATE.OVER);
            }
        }

        /// <summary>
        /// Acts only on press, and deletes a character through Backspace instead of closing.
        /// </summary>
        public override void Cancel( bool state )
        {
            if ( state )
            {
                Backspace();
            }
        }
        #endregion

        /// <summary>
        /// Commit delegate registered on the text field once the keyboard is shown. The field
        /// argument goes unused because _textField is read directly.
        /// </summary>
        public void OnConfirmInput( IKeyFocusable field )
        {
            ConfirmInput();
        }

        /// <summary>
        /// Passes the field's content to the OnConfirm listeners, then hides the keyboard with the
        /// slide-out animation.
        /// </summary>
        public void ConfirmInput()
        {
            if ( OnConfirm != null )
            {
                OnConfirm( _textField.Content );
            }

            // Back to options menu

            Hide( true );
        }

        public void CancelInput()
        {
            // Back to options menu

            if ( OnCancel != null )
            {
                OnCancel();
            }

            Hide( true );
        }

        /// <summary>
        /// Re-selecting the current key is ignored, so OnSelect fires only when the selection
        /// actually changes.
        /// </summary>
        public void Select( Key key )
        {
            if ( key != _key )
            {
                _key = key;
                OnSelect();
            }
        }

        #endregion

        #region Navigation Behaviour

        /// <summary>
        /// Directional input goes to the current key, which moves the selection to its neighbour if
        /// one is linked in that direction.
        /// </summary>
        public override void NavigateVerticalPositive( bool state )
        {
            _key.NavigateUp(state);
        }

        public override void NavigateVerticalNegative( bool state )
        {
            _key.NavigateDown(state);
        }

        public override void NavigateHorizontalPositive( bool state )
        {
            _key.NavigateRight(state);
        }

        public override void NavigateHorizontalNegative( bool state )
        {
            _key.NavigateLeft(state);
        }

        #endregion

        #region Filter/Cycle Behaviour

        /// <summary>
        /// The filter inputs move the text caret one step, and only on press.
        /// </summary>
        public override void FilterNext( bool state )
        {
            if ( state )
            {
                NavigateCaretRight();
            }
        }

        public override void FilterPrevious( bool state )
        {
            if ( state )
            {
                NavigateCaretLeft();
            }
        }

        public void NavigateCaretRight()
        {
            UIManager.instance.SetInsertionPointRight(_textField);
            ResetFocus();
        }

        public void NavigateCaretLeft()
        {
            UIManager.instance.SetInsertionPointLeft(_textField);
            ResetFocus();
        }

        public void NavigateCaretStart()
        {
            UIManager.instance.SetInsertionPointStart(_textField);
            ResetFocus();
        }

        public void NavigateCaretEnd()
        {
            UIManager.instance.SetInsertionPointEnd(_textField);
            ResetFocus();
        }

        #endregion

        #region Display/Hide

        /// <summary>
        /// When animated, places the panel one screen width to the right and lets AnimateIn slide
        /// it in. When not animated, activates the object, places the panel at its rest position
        /// and registers the commit delegate at once.
        /// </summary>
        public override void Display
        (
            bool animated
        )
        {
            if ( animated )
            {
                m_Animation.transform.localPosition = new Vector3( UScreen.width, 0, 0 );
                StartCoroutine( AnimateIn() );
            }
            else
            {
                gameObject.SetActive(true);
                m_Animation.transform.localPosition = Vector3.zero;
                _textField.AddCommitDelegate(OnConfirmInput);
                ResetFocus();
            }
        }

        /// <summary>
        /// Waits 0.1 s before playing the slide-in tween, and another 0.5 s before registering the
        /// commit delegate and focusing the field.
        /// </summary>
        System.Collections.IEnumerator AnimateIn()
        {
            yield return new WaitForSeconds(0.1f);
            m_Animation.DOPlayAllById("VirtualKeyboard_AnimateIn");
            yield return new WaitForSeconds(0.5f);
            _textField.AddCommitDelegate(OnConfirmInput);
            ResetFocus();
        }

        /// <summary>
        /// Removes this interface from UserInterface first in both cases. When animated, sets the
        /// tween's end point one screen width to the left and plays the slide-out. When not
        /// animated, it closes and destroys the keyboard at once.
        /// </summary>
        public override void Hide
        (
            bool animated
        )
        {
            UserInterface.Instance.RemoveInterface(this);

            if ( animated )
            {
                m_Animation.endValueV3 = new Vector3(-UScreen.width, 0, 0);
                m_Animation.DOPlayAllById("VirtualKeyboard_AnimateOut");
            }
            else
            {
                CloseMenu(true);
            }
        }

        /// <summary>
        /// Raises OnCancel whenever it runs, even when the keyboard closes after a confirm. It also
        /// clears UIManager focus, restores the previous interface state and destroys the
        /// GameObject only when destroy is true.
        /// </summary>
        public void CloseMenu
        (
            bool destroy
        )
        {
            RemoveFocus();

            if (OnCancel != null)
            {
                OnCancel();
            }

            UserInterface.Instance.SetState(UserInterface.Instance.PreviousInterfaceState, false);

            if ( destroy == true )
            {
                Destroy( gameObject );
            }
        }
        #endregion
    }
}

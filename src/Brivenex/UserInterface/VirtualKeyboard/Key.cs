/*
 * Base behaviour shared by the virtual keyboard's keys. Each key holds links to its four
 * neighbours, tracks whether it is the keyboard's current key, and plays optional MasterAudio
 * sounds for its visual states. Subclasses override Action and SetControlState. Navigation always
 * goes through VirtualKeyboard.Instance.Select, so the keyboard's broadcast refreshes every
 * subscribed key.
 */
using UnityEngine;


namespace Brivenex.UserInterface.VirtualKeyboard
{
    public class Key : MonoBehaviour
    {
        #region Variables
        /// <summary>
        /// True only while this key is the keyboard's _key. Subclasses check it so that broadcast
        /// events act on one key alone.
        /// </summary>
        public bool _targetted;

        /// <summary>
        /// Neighbour links. A null link leaves the selection where it is when that direction is
        /// pressed.
        /// </summary>
        public Key _targetUp;

        public Key _targetRight;

        public Key _targetDown;

        public Key _targetLeft;

        #endregion

        #region Virtual Keyboard Events
        public virtual void Action()
        {
            return;
        }

        /// <summary>
        /// Called back from the keyboard's OnSelect broadcast. It compares the keyboard's current
        /// key with itself rather than taking an argument.
        /// </summary>
        public void Select()
        {
            if (VirtualKeyboard.Instance._key == this)
            {
                _targetted = true;
            }
            else
            {
                _targetted = false;
            }
        }


        #endregion

        #region VirtualKeyboard Interface Behaviour

        public virtual void SetControlState(UIButton.CONTROL_STATE state)
        {
            return;
        }

        #endregion

        #region Rewired Input Navigation

        /// <summary>
        /// Acts only on the press (state true). The old key clears its flag at once, and Select
        /// then broadcasts so the new key sets its own.
        /// </summary>
        public void NavigateUp(bool state)
        {
            if ( _targetUp != null && state )
            {
                _targetted = false;
                VirtualKeyboard.Instance.Select(_targetUp);
            }
        }

        public void NavigateRight(bool state)
        {
            if (_targetRight != null && state)
            {
                _targetted = false;
                VirtualKeyboard.Instance.Select(_targetRight);
            }
        }

        public void NavigateDown(bool state)
        {
            if (_targetDown != null && state)
            {
                _targetted = false;
                VirtualKeyboard.Instance.Select(_targetDown);
            }
        }

        public void NavigateLeft(bool state)
        {
            if (_targetLeft != null && state)
            {
                _targetted = false;
                VirtualKeyboard.Instance.Select(_targetLeft);
            }
        }

        #endregion

        #region Button Audio

        /// <summary>
        /// A null or empty sound name plays nothing. Subclasses can therefore call these with the
        /// default just to run their own state changes.
        /// </summary>
        public virtual void OnNormal(string audio = "")
        {
            if (audio != null && audio != string.Empty)
            {
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(audio);
            }
        }
        public virtual void OnOver(string audio = "")
        {
            if (audio != null && audio != string.Empty)
            {
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(audio);
            }
        }

        public virtual void OnActive(string audio = "")
        {
            if (audio != null && audio != string.Empty)
            {
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(audio);
            }
        }

        public virtual void OnDisabled(string audio = "")
        {
            if (audio != null && audio != string.Empty)
            {
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(audio);
            }
        }

        #endregion
    }
}

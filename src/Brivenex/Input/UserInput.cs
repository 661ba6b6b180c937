using System;
using System.Reflection;
using UnityEngine;
using Rewired;

namespace Brivenex.Input
{
    /// <summary>
    /// Base of the input classes. InputControl calls MenuEvents with true when the Rewired map of
    /// a class is enabled and with false when it is disabled. Subclasses add their handlers when
    /// subscribing and call this base last.
    /// </summary>
    public abstract class UserInput : MonoBehaviour
    {
        /// <summary>
        /// True between MenuEvents(…, true) and MenuEvents(…, false).
        /// </summary>
        public bool Subscribed { get; private set; }

        /// <summary>
        /// Handlers forward only while this is true. InputControl clears it while a save runs.
        /// </summary>
        public bool AllowInput
        {
            get { return InputControl.Instance != null && InputControl.Instance.AllowInput; }
        }

        /// <summary>
        /// On unsubscribe every handler of this object is removed from the player: each public
        /// method taking InputActionEventData.
        /// </summary>
        public virtual void MenuEvents(Rewired.Player player, string mapName, bool subscribe)
        {
            if (!subscribe)
            {
                foreach (MethodInfo method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
                {
                    ParameterInfo[] parameters = method.GetParameters();

                    if (parameters.Length == 1 && parameters[0].ParameterType == typeof(InputActionEventData))
                    {
                        player.RemoveInputEventDelegate((System.Action<InputActionEventData>)Delegate.CreateDelegate(typeof(System.Action<InputActionEventData>), this, method));
                    }
                }
            }

            Subscribed = subscribe;
        }
    }
}

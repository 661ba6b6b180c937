using UnityEngine;

namespace Brivenex.UserInterface
{
    /// <summary>
    /// Base of every screen and panel. UserInterface turns a screen's input on and off through
    /// SetInput, where each screen subscribes its handlers, guarded by the listening_ flags so no
    /// handler is added twice. Handlers a screen does not override work on its Target item:
    /// navigation is the Target's own (its event or wired neighbour), and the primary, main and
    /// confirm actions fire it.
    /// </summary>
    public class Interface : MonoBehaviour
    {
        /// <summary>
        /// The item the player's actions go to.
        /// </summary>
        public Item.Item Target;

        /// <summary>
        /// The state UserInterface opened this screen for.
        /// </summary>
        [System.NonSerialized] public InterfaceState State;

        #region Listening flags

        protected bool listening_MenuInput_OnNavigateVerticalPositive;
        protected bool listening_MenuInput_OnNavigateVerticalNegative;
        protected bool listening_MenuInput_OnNavigateHorizontalPositive;
        protected bool listening_MenuInput_OnNavigateHorizontalNegative;
        protected bool listening_MenuInput_OnConfirm;
        protected bool listening_MenuInput_OnCancel;
        protected bool listening_MenuInput_OnFilterNext;
        protected bool listening_MenuInput_OnFilterPrevious;
        protected bool listening_MenuInput_OnExit;

        protected bool listening_InterfaceInput_OnActionPrimary;
        protected bool listening_InterfaceInput_OnActionMain;
        protected bool listening_InterfaceInput_OnActionLeft;
        protected bool listening_InterfaceInput_OnActionRight;
        protected bool listening_InterfaceInput_OnNavigateUp;
        protected bool listening_InterfaceInput_OnNavigateDown;
        protected bool listening_InterfaceInput_OnNavigateRight;
        protected bool listening_InterfaceInput_OnNavigateLeft;
        protected bool listening_InterfaceInput_OnActionNext;
        protected bool listening_InterfaceInput_OnActionPrevious;
        protected bool listening_InterfaceInput_OnTargetAxis;

        protected bool listening_ItemMenu_OnSelectItem;
        protected bool listening_Blueprint_OnSelectBlueprint;
        protected bool listening_Design_OnValueChange;
        protected bool listening_Wardrobe_OnSelectClothing;

        #endregion

        #region Input

        /// <summary>
        /// Screens subscribe and unsubscribe their handlers here. The base has none.
        /// </summary>
        public virtual void SetInput(bool state)
        {
        }

        /// <summary>
        /// A disabled screen no longer reacts to input.
        /// </summary>
        public virtual void OnDisable()
        {
            SetInput(false);
        }

        public virtual void NavigateUp(bool state)
        {
            if (Target != null)
            {
                Target.NavigateUp(state);
            }
            else
            {
                SelectFirst(state);
            }
        }

        public virtual void NavigateDown(bool state)
        {
            if (Target != null)
            {
                Target.NavigateDown(state);
            }
            else
            {
                SelectFirst(state);
            }
        }

        public virtual void NavigateLeft(bool state)
        {
            if (Target != null)
            {
                Target.NavigateLeft(state);
            }
            else
            {
                SelectFirst(state);
            }
        }

        public virtual void NavigateRight(bool state)
        {
            if (Target != null)
            {
                Target.NavigateRight(state);
            }
            else
            {
                SelectFirst(state);
            }
        }

        public virtual void NavigateVerticalPositive(bool state)
        {
            NavigateUp(state);
        }

        public virtual void NavigateVerticalNegative(bool state)
        {
            NavigateDown(state);
        }

        public virtual void NavigateHorizontalPositive(bool state)
        {
            NavigateRight(state);
        }

        public virtual void NavigateHorizontalNegative(bool state)
        {
            NavigateLeft(state);
        }

        public virtual void FilterNext(bool state)
        {
        }

        public virtual void FilterPrevious(bool state)
        {
        }

        public virtual void Confirm(bool state)
        {
            if (Target != null)
            {
                Target.Action(state);
            }
        }

        /// <summary>
        /// Closes the screen on press: the state below it comes back and this one is destroyed.
        /// </summary>
        public virtual void Cancel(bool state)
        {
            if (state)
            {
                UserInterface.Instance.ReturnState();
                UserInterface.Instance.RemoveInterface(this);
                Destroy(gameObject);
            }
        }

        public virtual void ActionPrimary(bool state)
        {
            if (Target != null)
            {
                Target.Action(state);
            }
        }

        public virtual void ActionMain(bool state)
        {
            ActionPrimary(state);
        }

        public virtual void ActionLeft(bool state)
        {
            NavigateLeft(state);
        }

        public virtual void ActionRight(bool state)
        {
            NavigateRight(state);
        }

        /// <summary>
        /// With nothing targeted, a press targets the first selectable item of this screen.
        /// </summary>
        private void SelectFirst(bool state)
        {
            if (state)
            {
                foreach (Item.Item item in GetComponentsInChildren<Item.Item>())
                {
                    if (item.Selectable())
                    {
                        Select(item);
                        return;
                    }
                }
            }
        }

        #endregion

        #region Selection

        /// <summary>
        /// Makes target the Target. The item that lost it and the one that gained it are told
        /// through OnTarget.
        /// </summary>
        public virtual void Select(Item.Item target)
        {
            Item.Item previous = Target;
            Target = target;

            if (previous != null && previous != target)
            {
                previous.OnTarget();
            }

            if (target != null)
            {
                target.OnTarget();
            }
        }

        #endregion

        #region Menu substate

        /// <summary>
        /// Screens with an action bar switch it here. Every overload ends in this one, which the
        /// base has nothing for.
        /// </summary>
        public virtual void SetMenuSubstate(int substate)
        {
        }

        public virtual void SetMenuSubstate(int substate, bool state)
        {
            SetMenuSubstate(substate);
        }

        public virtual void SetMenuSubstate(Substate substate)
        {
            SetMenuSubstate((int)substate);
        }

        public virtual void SetMenuSubstate(Substate substate, bool state)
        {
            SetMenuSubstate((int)substate, state);
        }

        public virtual void SetMenuSubstate(Substate substate, int index)
        {
            SetMenuSubstate(substate);
        }

        #endregion

        #region Openers

        /// <summary>
        /// Inspector entry of an item's action: opens the screen of state over this one.
        /// </summary>
        public void OpenMenu(int state)
        {
            UserInterface.Instance.OpenMenu(state);
        }

        /// <summary>
        /// Inspector entry of an item's action: opens the item menu on the Items.ItemType type.
        /// </summary>
        public void OpenItemMenu(int type)
        {
            UserInterface.Instance.ReferenceIndex = type;
            UserInterface.Instance.OpenMenu((int)InterfaceState.ITEM_MENU);
        }

        #endregion

        #region Display

        public virtual void Display(bool animated)
        {
            gameObject.SetActive(true);
        }

        public virtual void Hide(bool animated)
        {
            gameObject.SetActive(false);
        }

        #endregion
    }
}

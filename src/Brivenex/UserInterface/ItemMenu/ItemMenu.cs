/*
 * Runs a modal item picker. Initialize fills the filter and selection list for one item type,
 * SetInput attaches the menu's handlers to the static MenuInput events, and those handlers pass
 * presses on to the filter and the selection list. Confirm and Cancel both end in Close, which
 * empties the lists, hands control back to UserInterface and destroys the menu object. The chosen
 * item, or null on cancel, reaches other code only through the static OnSelectItem event, so a
 * listener has to subscribe before the player confirms.
 */
using UnityEngine;
using Brivenex.Input;

namespace Brivenex.UserInterface.ItemMenu
{
    public class ItemMenu : Interface
    {
        /// <summary>
        /// Signature for OnSelectItem; the argument is the confirmed item, or null when the menu is
        /// cancelled.
        /// </summary>
        public delegate void ItemMenuEvent(Items.Data data);
        /// <summary>
        /// Static, so it is shared by every ItemMenu instance and its subscribers outlive any
        /// single menu; a subscriber that is not removed keeps receiving results from later menus.
        /// </summary>
        public static event ItemMenuEvent OnSelectItem;

        /// <summary>
        /// Must be assigned before Initialize, because Initialize, Clear and the filter handlers
        /// use it without a null check.
        /// </summary>
        [SerializeField]
        Filter.Filter m_Filter;

        public Filter.Filter Filter
        {
            get{ return m_Filter; }
            set{ m_Filter = value; }
        }

        /// <summary>
        /// Holds the item currently on display; Confirm reads its Data as the chosen item, so what
        /// gets confirmed is whatever was last displayed, not a separately tracked index.
        /// </summary>
        [SerializeField]
        Preview.Preview m_Preview;

        public Preview.Preview Preview
        {
            get{ return m_Preview; }
            set{ m_Preview = value; }
        }

        /// <summary>
        /// The scrolling list of items; vertical navigation presses are passed on to it.
        /// </summary>
        [SerializeField]
        Selection.Selection m_Selection;

        public Selection.Selection Selection
        {
            get{ return m_Selection; }
            set{ m_Selection = value; }
        }

        /// <summary>
        /// Clears first so that entries left from an earlier item type are removed before the
        /// filter and list are rebuilt for itemType.
        /// </summary>
        public void Initialize(Items.ItemType itemType)
        {
            Clear();
            Filter.Initialize(itemType);
            Selection.Populate(itemType);
        }

        /// <summary>
        /// Unity calls this when the component is disabled, which includes when Close destroys the
        /// object, so the handlers are not left attached to the static input events after the menu
        /// is gone.
        /// </summary>
        public override void OnDisable()
        {
            SetInput(false);
        }

        /// <summary>
        /// Each subscription is paired with a listening_ flag. Calling SetInput(true) twice
        /// therefore adds a handler only once, and SetInput(false) removes only what was added;
        /// without the flags a second call would make each press fire twice.
        /// </summary>
        public override void SetInput(bool state)
        {
            if(state == true)
            {
                if(listening_MenuInput_OnNavigateVerticalPositive == false)
                {
                    MenuInput.OnNavigateVerticalPositive += NavigateUp;
                    listening_MenuInput_OnNavigateVerticalPositive = true;
                }
                if(listening_MenuInput_OnNavigateVerticalNegative == false)
                {
                    MenuInput.OnNavigateVerticalNegative += NavigateDown;
                    listening_MenuInput_OnNavigateVerticalNegative = true;
                }

                if(listening_MenuInput_OnNavigateHorizontalPositive == false)
                {
                    MenuInput.OnNavigateHorizontalPositive += NavigateRight;
                    listening_MenuInput_OnNavigateHorizontalPositive = true;
                }
                if(listening_MenuInput_OnNavigateHorizontalNegative == false)
                {
                    MenuInput.OnNavigateHorizontalNegative += NavigateLeft;
                    listening_MenuInput_OnNavigateHorizontalNegative = true;
                }

                if(listening_MenuInput_OnConfirm == false)
                {
                    MenuInput.OnConfirm += Confirm;
                    listening_MenuInput_OnConfirm = true;
                }
                if(listening_MenuInput_OnCancel == false)
                {
                    MenuInput.OnCancel += Cancel;
                    listening_MenuInput_OnCancel = true;
                }

                if(listening_MenuInput_OnFilterNext == false)
                {
                    MenuInput.OnFilterNext += FilterNext;
                    listening_MenuInput_OnFilterNext = true;
                }
                if(listening_MenuInput_OnFilterPrevious == false)
                {
                    MenuInput.OnFilterPrevious += FilterPrevious;
                    listening_MenuInput_OnFilterPrevious = true;
                }

                // Exit is also routed to Cancel, with its own flag, so either event closes the
                // menu with a null result.
                if(listening_MenuInput_OnExit == false)
                {
                    MenuInput.OnExit += Cancel;
                    listening_MenuInput_OnExit = true;
                }
            }
            else
            {
                if(listening_MenuInput_OnNavigateVerticalPositive == true)
                {
                    MenuInput.OnNavigateVerticalPositive -= NavigateUp;
                    listening_MenuInput_OnNavigateVerticalPositive = false;
                }
                if(listening_MenuInput_OnNavigateVerticalNegative == true)
                {
                    MenuInput.OnNavigateVerticalNegative -= NavigateDown;
                    listening_MenuInput_OnNavigateVerticalNegative = false;
                }

                if(listening_MenuInput_OnNavigateHorizontalPositive == true)
                {
                    MenuInput.OnNavigateHorizontalPositive -= NavigateRight;
                    listening_MenuInput_OnNavigateHorizontalPositive = false;
                }
                if(listening_MenuInput_OnNavigateHorizontalNegative == true)
                {
                    MenuInput.OnNavigateHorizontalNegative -= NavigateLeft;
                    listening_MenuInput_OnNavigateHorizontalNegative = false;
                }

                if(listening_MenuInput_OnConfirm == true)
                {
                    MenuInput.OnConfirm -= Confirm;
                    listening_MenuInput_OnConfirm = false;
                }
                if(listening_MenuInput_OnCancel == true)
                {
                    MenuInput.OnCancel -= Cancel;
                    listening_MenuInput_OnCancel = false;
                }

                if(listening_MenuInput_OnFilterNext == true)
                {
                    MenuInput.OnFilterNext -= FilterNext;
                    listening_MenuInput_OnFilterNext = false;
                }
                if(listening_MenuInput_OnFilterPrevious == true)
                {
                    MenuInput.OnFilterPrevious -= FilterPrevious;
                    listening_MenuInput_OnFilterPrevious = false;
                }

                if(listening_MenuInput_OnExit == true)
                {
                    MenuInput.OnExit -= Cancel;
                    listening_MenuInput_OnExit = false;
                }
            }
        }

        /// <summary>
        /// Input handlers receive true on press and false on release; only the press is acted on.
        /// </summary>
        public override void NavigateUp(bool state)
        {
            if(state == true)
            {
                this.Selection.NavigateUp(state);
            }
        }

        public override void NavigateDown(bool state)
        {
            if(state == true)
            {
                this.Selection.NavigateDown(state);
            }
        }

        public override void NavigateRight(bool state)
        {
        }

        public override void NavigateLeft(bool state)
        {
        }

        public override void NavigateVerticalPositive(bool state)
        {
        }

        public override void NavigateVerticalNegative(bool state)
        {
        }

        public override void NavigateHorizontalPositive(bool state)
        {
        }

        public override void NavigateHorizontalNegative(bool state)
        {
        }

        public override void FilterNext(bool state)
        {
            if(state == true)
            {
                Filter.FilterNext();
            }
        }

        public override void FilterPrevious(bool state)
        {
            if(state == true)
            {
                Filter.FilterPrevious();
            }
        }

        /// <summary>
        /// An item whose Rank is above the city's current jobs rank cannot be picked: the press is
        /// ignored and the menu stays open. For example, item rank 3 against jobs rank 2 returns
        /// early, while rank 2 against rank 2 goes through.
        /// </summary>
        public override void Confirm(bool state)
        {
            if(state == true)
            {
                if(this.Preview.Data.Rank > Brivenex.City.CityControl.Instance.Jobs.Rank)
                {
                    return;
                }

                // DataManager.LatestItem is recorded only when something is subscribed to
                // OnSelectItem; the menu closes in either case.
                if(OnSelectItem != null)
                {
                    Data.DataManager.LatestItem = this.Preview.Data;
                    OnSelectItem(this.Preview.Data);
                }
                Close();
            }
        }

        public override void Cancel(bool state)
        {
            if(state == true)
            {
                if(OnSelectItem != null)
                {
                    OnSelectItem(null);
                }
                Close();
            }
        }

        /// <summary>
        /// The lists are cleared and the interface state is restored before Destroy. Unity defers
        /// Destroy to the end of the frame, and the OnDisable that follows then detaches the input
        /// handlers.
        /// </summary>
        public void Close()
        {
            Clear();
            UserInterface.Instance.ReturnState();
            UserInterface.Instance.RemoveInterface(this);
            Destroy(this.gameObject);
        }

        public void Clear()
        {
            Filter.Clear();
            Selection.Clear();
        }
    }
}

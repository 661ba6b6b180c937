/*
 * Drives the pause menu's pages and input. Enabling it stops scaled time, shows page 0 and sets up
 * the tab strip. SetInput subscribes to MenuInput events. Navigation and confirm are passed to the
 * Interface found under the shown page, the filter events switch tabs, and cancel and exit both
 * call Close. Close hands control back to UserInterface, unregisters this screen and destroys it,
 * and OnDestroy then sets time running again.
 */
using Brivenex.Input;
using UnityEngine;

namespace Brivenex.UserInterface.PauseMenu
{
    /// <summary>
    /// The pause menu: a tab strip (MenuSelection.Filter) over one page per Type (General, Jobs,
    /// Map, Help). Time stands still while it is open. Menu input goes to the page shown; filter
    /// next and previous switch tabs; cancel or exit closes it.
    /// </summary>
    public class PauseMenu : Interface
    {
        /// <summary>
        /// This can be null. Initialize, FilterNext and FilterPrevious are then skipped.
        /// </summary>
        [SerializeField]    public MenuSelection.Filter.Filter Filter;
        /// <summary>
        /// Indexed by the PauseMenu.Type value, and null entries are skipped.
        /// </summary>
        [SerializeField]    public GameObject[] Pages = new GameObject[0];
                            /// <summary>
                            /// This stays at -1 until a SetMenu call succeeds, and until then
                            /// Current is null and page input is dropped.
                            /// </summary>
                            public int MenuIndex = -1;

        private void OnEnable()
        {
            // A timeScale of 0 makes Time.deltaTime 0, but Update still runs on every component.
            Time.timeScale = 0.0f;

            // The first page shows at once; the tab strip then switches to the page asked for
            // (UserInterface.ReferenceIndex), if it is another one.
            SetMenu(0);

            if (Filter != null)
            {
                Filter.Initialize();
            }
        }

        /// <summary>
        /// Shows page index (a PauseMenu.Type) and hides the others.
        /// </summary>
        public void SetMenu(int index)
        {
            // An out-of-range index changes nothing: with 4 pages, SetMenu(4) keeps the shown page
            // and MenuIndex.
            if (index < 0 || index >= Pages.Length)
            {
                return;
            }

            MenuIndex = index;

            // With index 2 and 4 pages, only Pages[2] ends up active, even if several were active
            // before.
            for (int i = 0; i < Pages.Length; i++)
            {
                if (Pages[i] != null)
                {
                    Pages[i].SetActive(i == index);
                }
            }
        }

        private Interface Current
        {
            get
            {
                // The page's Interface is looked up again on every forwarded input. When there is
                // no valid page or no Interface under it, the result is null and the input is
                // dropped.
                return MenuIndex >= 0 && MenuIndex < Pages.Length && Pages[MenuIndex] != null ? Pages[MenuIndex].GetComponentInChildren<Interface>() : null;
            }
        }

        #region Input

        /// <summary>
        /// Each listening flag guards its own subscription. Calling SetInput(true) twice therefore
        /// never adds a handler twice, and SetInput(false) removes only what was added.
        /// </summary>
        public override void SetInput(bool state)
        {
            if (state)
            {
                if (!listening_MenuInput_OnNavigateVerticalPositive) { MenuInput.OnNavigateVerticalPositive += NavigateUp; listening_MenuInput_OnNavigateVerticalPositive = true; }
                if (!listening_MenuInput_OnNavigateVerticalNegative) { MenuInput.OnNavigateVerticalNegative += NavigateDown; listening_MenuInput_OnNavigateVerticalNegative = true; }
                if (!listening_MenuInput_OnNavigateHorizontalPositive) { MenuInput.OnNavigateHorizontalPositive += NavigateRight; listening_MenuInput_OnNavigateHorizontalPositive = true; }
                if (!listening_MenuInput_OnNavigateHorizontalNegative) { MenuInput.OnNavigateHorizontalNegative += NavigateLeft; listening_MenuInput_OnNavigateHorizontalNegative = true; }
                if (!listening_MenuInput_OnConfirm) { MenuInput.OnConfirm += Confirm; listening_MenuInput_OnConfirm = true; }
                if (!listening_MenuInput_OnCancel) { MenuInput.OnCancel += Cancel; listening_MenuInput_OnCancel = true; }
                if (!listening_MenuInput_OnFilterNext) { MenuInput.OnFilterNext += FilterNext; listening_MenuInput_OnFilterNext = true; }
                if (!listening_MenuInput_OnFilterPrevious) { MenuInput.OnFilterPrevious += FilterPrevious; listening_MenuInput_OnFilterPrevious = true; }
                // Exit and cancel share the Cancel handler but keep separate flags, so each
                // subscription is undone on its own.
                if (!listening_MenuInput_OnExit) { MenuInput.OnExit += Cancel; listening_MenuInput_OnExit = true; }
            }
            else
            {
                if (listening_MenuInput_OnNavigateVerticalPositive) { MenuInput.OnNavigateVerticalPositive -= NavigateUp; listening_MenuInput_OnNavigateVerticalPositive = false; }
                if (listening_MenuInput_OnNavigateVerticalNegative) { MenuInput.OnNavigateVerticalNegative -= NavigateDown; listening_MenuInput_OnNavigateVerticalNegative = false; }
                if (listening_MenuInput_OnNavigateHorizontalPositive) { MenuInput.OnNavigateHorizontalPositive -= NavigateRight; listening_MenuInput_OnNavigateHorizontalPositive = false; }
                if (listening_MenuInput_OnNavigateHorizontalNegative) { MenuInput.OnNavigateHorizontalNegative -= NavigateLeft; listening_MenuInput_OnNavigateHorizontalNegative = false; }
                if (listening_MenuInput_OnConfirm) { MenuInput.OnConfirm -= Confirm; listening_MenuInput_OnConfirm = false; }
                if (listening_MenuInput_OnCancel) { MenuInput.OnCancel -= Cancel; listening_MenuInput_OnCancel = false; }
                if (listening_MenuInput_OnFilterNext) { MenuInput.OnFilterNext -= FilterNext; listening_MenuInput_OnFilterNext = false; }
                if (listening_MenuInput_OnFilterPrevious) { MenuInput.OnFilterPrevious -= FilterPrevious; listening_MenuInput_OnFilterPrevious = false; }
                if (listening_MenuInput_OnExit) { MenuInput.OnExit -= Cancel; listening_MenuInput_OnExit = false; }
            }
        }

        public override void NavigateUp(bool state)
        {
            // The state is passed on unchanged, so the page itself decides how to treat a press or
            // a release.
            if (Current != null) { Current.NavigateUp(state); }
        }

        public override void NavigateDown(bool state)
        {
            if (Current != null) { Current.NavigateDown(state); }
        }

        public override void NavigateLeft(bool state)
        {
            if (Current != null) { Current.NavigateLeft(state); }
        }

        public override void NavigateRight(bool state)
        {
            if (Current != null) { Current.NavigateRight(state); }
        }

        public override void Confirm(bool state)
        {
            if (Current != null) { Current.Confirm(state); }
        }

        public override void FilterNext(bool state)
        {
            // Tabs switch on the press only (state true), so a release does not switch twice.
            if (state && Filter != null) { Filter.FilterNext(); }
        }

        public override void FilterPrevious(bool state)
        {
            if (state && Filter != null) { Filter.FilterPrevious(); }
        }

        public override void Cancel(bool state)
        {
            // Exit reaches here as well, so either input closes the menu on its press.
            if (state) { Close(); }
        }

        #endregion

        /// <summary>
        /// However the menu goes, time runs again.
        /// </summary>
        private void OnDestroy()
        {
            Time.timeScale = 1.0f;
        }

        /// <summary>
        /// Leaves the game for the main menu.
        /// </summary>
        public void MainMenu()
        {
            // This does not call Close, so UserInterface's state is not returned from here.
            GameManager.Instance.ReturnToMainMenu();
        }

        public void Close()
        {
            // ReturnState runs while this screen is still registered and gives input to the state
            // below it. RemoveInterface then unsubscribes this menu's MenuInput handlers through
            // SetInput(false).
            UserInterface.Instance.ReturnState();
            UserInterface.Instance.RemoveInterface(this);
            // Destroy takes effect at the end of the frame, and only then does OnDestroy set
            // Time.timeScale back to 1.
            Destroy(gameObject);
        }
    }
}

/*
 * Runs the build team screen. On Start it clears and sets up its Filter and fills its Selection,
 * and while active it routes menu input to those parts. SetInput adds or removes each MenuInput
 * handler behind a listening flag, so a handler is never attached twice or removed without having
 * been attached. Customizing a builder hides MenuContainer, switches the interface to the wardrobe
 * and subscribes to the wardrobe's OnSelectClothing event; CustomizeBuilder(CharacterSheet)
 * removes that subscription through Wardrobe(false) and shows the menu again. Close clears the
 * parts, returns the interface state to the trailer, unregisters the screen and destroys it.
 */
using Brivenex.Customization;
using Brivenex.Data;
using Brivenex.Input;
using UnityEngine;

namespace Brivenex.UserInterface.BuildTeam
{
    public class BuildTeam : Interface
    {
        [SerializeField]
        public Filter.Filter Filter;
        [SerializeField]
        public Preview.Preview Preview;
        [SerializeField]
        public Selection.Selection Selection;

        [SerializeField]
        public GameObject MenuContainer;

        #region Unity Methods
        void Start()
        {
            Initialize();
        }
        #endregion

        private void Initialize()
        {
            // Clearing first drops any filter entries or list rows left from before, then the
            // filter is rebuilt and the selection filled.
            Clear();

            Filter.Initialize();
            Selection.Populate();
        }

        #region Base Overrides
        public override void OnDisable()
        {
            // Input and wardrobe subscriptions are both removed here, so a disabled or destroyed
            // screen leaves no handlers on these static events.
            SetInput(false);

            if (listening_Wardrobe_OnSelectClothing)
            {
                Brivenex.UserInterface.Wardrobe.Wardrobe.OnSelectClothing -= CustomizeBuilder;
                listening_Wardrobe_OnSelectClothing = false;
            }
        }
        /// <summary>
        /// OnCancel and OnExit both lead to Cancel, which closes the screen. Each flag records
        /// whether its handler is attached, so calling SetInput(true) twice still attaches each
        /// handler only once.
        /// </summary>
        public override void SetInput(bool state)
        {
            if (state)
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
        /// <summary>
        /// The handlers act only when state is true. Up and down go to Selection, while right, left
        /// and Confirm go to the current Target when one is set.
        /// </summary>
        public override void NavigateUp(bool state)
        {
            if (state)
            {
                Selection.NavigateUp(state);
            }
        }
        public override void NavigateDown(bool state)
        {
            if (state)
            {
                Selection.NavigateDown(state);
            }
        }
        public override void NavigateRight(bool state)
        {
            if (state)
            {
                if (Target != null)
                {
                    Target.NavigateRight(state);
                }
            }
        }
        public override void NavigateLeft(bool state)
        {
            if (state)
            {
                if (Target != null)
                {
                    Target.NavigateLeft(state);
                }
            }
        }
        /// <summary>
        /// These four are left empty. SetInput binds the navigation events to NavigateUp,
        /// NavigateDown, NavigateRight and NavigateLeft instead.
        /// </summary>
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
        /// <summary>
        /// The Filter keeps its own index inside its range; a release (state false) does nothing.
        /// </summary>
        public override void FilterNext(bool state)
        {
            if (state)
            {
                Filter.FilterNext();
            }
        }
        public override void FilterPrevious(bool state)
        {
            if (state)
            {
                Filter.FilterPrevious();
            }
        }
        public override void Confirm(bool state)
        {
            if (state)
            {
				if (Target != null)
				{
					Target.Action(state);
				}
            }
        }
        /// <summary>
        /// Cancel and exit both close and destroy the screen on press.
        /// </summary>
        public override void Cancel(bool state)
        {
            if (state)
            {
                Close();
            }
        }
        #endregion

        /// <summary>
        /// The wardrobe event is hooked before the interface switches to the wardrobe state, and
        /// MenuContainer stays hidden while the wardrobe is shown.
        /// </summary>
        public void CustomizeBuilder()
        {
            Wardrobe(true);

            Selection.CustomizeBuilder();

            UserInterface.Instance.SetState(InterfaceState.WARDROBE, false);

            MenuContainer.SetActive(false);
        }
        /// <summary>
        /// Adds or removes the OnSelectClothing subscription behind its flag, so repeated calls
        /// with the same state change nothing.
        /// </summary>
        public void Wardrobe(bool state)
        {
            if (state)
            {
                if (!listening_Wardrobe_OnSelectClothing)
                {
                    Brivenex.UserInterface.Wardrobe.Wardrobe.OnSelectClothing += CustomizeBuilder;
                    listening_Wardrobe_OnSelectClothing = true;
                }
            }
            else
            {
                if (listening_Wardrobe_OnSelectClothing)
                {
                    Brivenex.UserInterface.Wardrobe.Wardrobe.OnSelectClothing -= CustomizeBuilder;
                    listening_Wardrobe_OnSelectClothing = false;
                }
            }
        }
        /// <summary>
        /// Always unhooks the wardrobe and shows the menu again, but a null sheet skips the update.
        /// The argument only gates that update; the preview is built from
        /// DataManager.CharacterSheet.
        /// </summary>
        public void CustomizeBuilder(CharacterSheet characterSheet)
        {
            Wardrobe(false);

            if (characterSheet != null)
            {
                Selection.CustomizeTarget();
                Preview.DisplayCharacter(DataManager.CharacterSheet);
            }

            MenuContainer.SetActive(true);
        }

        public void Close()
        {
            // Clear runs before the object is destroyed. Destroying it disables it, which runs
            // OnDisable and removes the input and wardrobe subscriptions.
            Clear();

            UserInterface.Instance.SetState(InterfaceState.TRAILER, false);

            UserInterface.Instance.RemoveInterface(this);

            Destroy(gameObject);
        }
        public void Clear()
        {
            Filter.Clear();
            Selection.Clear();
        }
    }
}

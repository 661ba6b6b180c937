/*
 * Runs a blueprint picker menu made of a filter list, a selection list and a preview. Start clears
 * the children, sets up the filter and fills the selection. While input is attached, menu
 * navigation, filter cycling, confirm, cancel and exit events from the static MenuInput are passed
 * to those children. Confirm sends the previewed Data through the static OnSelectBlueprint event
 * and closes the menu. Cancel and exit send null and close. Closing unregisters the menu and
 * destroys its game object, which also detaches input.
 */
using UnityEngine;
using Brivenex.Input;

namespace Brivenex.UserInterface.Blueprint
{
    public class Blueprint : Interface
    {
        /// <summary>
        /// Subscribers get the chosen Data on confirm and null on cancel or exit. The event is
        /// static, so listeners can subscribe without a reference to this menu instance.
        /// </summary>
        public delegate void BlueprintEvent(Data data);
        public static event BlueprintEvent OnSelectBlueprint;

        [SerializeField]
        public Filter.Filter Filter;
        [SerializeField]
        public Preview.Preview Preview;
        [SerializeField]
        public Selection.Selection Selection;

        private void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Clear runs before the filter and selection are rebuilt, so a second run starts from
        /// empty lists instead of appending to the old ones.
        /// </summary>
        private void Initialize()
        {
            Clear();
            Filter.Initialize();
            Selection.Populate();
        }

        /// <summary>
        /// Destroy in Close disables the component first, so this detaches every MenuInput handler
        /// and a destroyed menu stops receiving the static input events.
        /// </summary>
        public override void OnDisable()
        {
            SetInput(false);
        }

        /// <summary>
        /// Each listening flag records whether its handler is attached. Calling SetInput(true)
        /// twice therefore adds each handler only once, and SetInput(false) removes only what was
        /// added.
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
                    // Exit is bound to the same Cancel handler, so exit sends null and closes just
                    // as cancel does.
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
        /// Only a true state is forwarded to the selection list. A false call does nothing.
        /// </summary>
        public override void NavigateUp(bool state)
        {
            if (state == true)
            {
                Selection.NavigateUp(state);
            }
        }

        public override void NavigateDown(bool state)
        {
            if (state == true)
            {
                Selection.NavigateDown(state);
            }
        }

        /// <summary>
        /// The horizontal handlers are attached by SetInput, but their bodies are empty, so left
        /// and right input leaves the menu unchanged.
        /// </summary>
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

        /// <summary>
        /// Bounds are checked by Filter, so cycling past either end of the filter list does
        /// nothing.
        /// </summary>
        public override void FilterNext(bool state)
        {
            if (state == true)
            {
                Filter.FilterNext();
            }
        }

        public override void FilterPrevious(bool state)
        {
            if (state == true)
            {
                Filter.FilterPrevious();
            }
        }

        public override void Confirm(bool state)
        {
            if (state == true)
            {
                // When the preview is not valid, the method returns before publishing or closing,
                // so the menu stays open and the player can pick again.
                if(Preview.Valid == false)
                {
                    return;
                }
                if (OnSelectBlueprint != null)
                {
                    OnSelectBlueprint.Invoke(Preview.Data);
                }
                Close();
            }
        }

        public override void Cancel(bool state)
        {
            if (state == true)
            {
                // Sending null lets listeners tell a cancelled pick apart from a real choice.
                if (OnSelectBlueprint != null)
                {
                    OnSelectBlueprint.Invoke(null);
                }
                Close();
            }
        }

        /// <summary>
        /// Order matters here. The lists are emptied first, then the previous interface state is
        /// restored, then the menu is unregistered. Destroy comes last because the earlier calls
        /// still use this component.
        /// </summary>
        public void Close()
        {
            Clear();
            UserInterface.Instance.ReturnState();
            UserInterface.Instance.RemoveInterface(this);
            Destroy(gameObject);
        }

        /// <summary>
        /// Only the filter and selection lists are emptied. Preview keeps its last Data and Valid
        /// values.
        /// </summary>
        public void Clear()
        {
            Filter.Clear();
            Selection.Clear();
        }
    }
}

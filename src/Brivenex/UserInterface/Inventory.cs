/*
 * Runs a radial equipment picker that pauses the game while it is open. Initialize sets
 * Time.timeScale to 0 and blocks saving, and OnDestroy restores both, so every way of closing ends
 * by destroying the object. The highlighted slot comes from an angle. Update reads it from the
 * mouse each frame when a mouse or keyboard was last used, and the target axis supplies it
 * otherwise. Selection maps the angle to an equipment type and index kept in EquipmentType and
 * EquipmentIndex. Confirm, or releasing the main action after a short delay, equips that slot and
 * raises OnActionBarTarget; Cancel closes without equipping.
 */
using UnityEngine;
using Rewired;

using Brivenex.Player;
using Brivenex.Equipment;
using Brivenex.Input;

namespace Brivenex.UserInterface
{
    public class Inventory : Interface
    {
        public delegate void InventoryEvent(EquipmentType type, int index);
        /// <summary>
        /// Raised by Equip with the highlighted type and index, just before the player's equipment
        /// is changed.
        /// </summary>
        public static event InventoryEvent OnActionBarTarget;

        /// <summary>
        /// Rewired player 0, assigned in Initialize and read by Update every frame to find the last
        /// active controller.
        /// </summary>
        public Rewired.Player Player;

        //--------------------------------------
        // Data
        //--------------------------------------

        public EquipmentType EquipmentType;
        /// <summary>
        /// Together with EquipmentType this is the slot currently highlighted, which Equip passes
        /// on; Selection(float, float) resets both to EMPTY and 0 when the stick is centred.
        /// </summary>
        public int EquipmentIndex;

        /// <summary>
        /// Each toggle is set to state 1 while its equipment type is highlighted and to 0
        /// otherwise; each container holds its type's sub-toggles and is shown only while that type
        /// is selected.
        /// </summary>
        public UIStateToggleBtn Toggle_Laser;
        public GameObject Container_Laser;
        public UIStateToggleBtn Subtoggle_Road;
        public UIStateToggleBtn Subtoggle_Sidewalk;
        public UIStateToggleBtn Subtoggle_Design;
        public UIStateToggleBtn Subtoggle_Blueprint;

        public UIStateToggleBtn Toggle_Pickaxe;

        public UIStateToggleBtn Toggle_Decorate;
        public GameObject Container_Decorate;
        public UIStateToggleBtn Subtoggle_Foliage;
        public UIStateToggleBtn Subtoggle_Items;
        public UIStateToggleBtn Subtoggle_Lights;
        public UIStateToggleBtn Subtoggle_Traffic;

        public UIStateToggleBtn Toggle_Hammer;

        public UIStateToggleBtn Toggle_Trailer;
        public GameObject Container_Trailer;
        public UIStateToggleBtn Subtoggle_Teleport;
        public UIStateToggleBtn Subtoggle_Summon;

        public UIStateToggleBtn Toggle_Shovel;

        public UIStateToggleBtn Toggle_Radio;
        public GameObject Container_Radio;
        public UIStateToggleBtn Subtoggle_Excavator;
        public UIStateToggleBtn Subtoggle_Bulldozer;
        public UIStateToggleBtn Subtoggle_Dumptruck;
        public UIStateToggleBtn Subtoggle_Forklift;

        public UIStateToggleBtn Toggle_Axe;

        //--------------------------------------
        // Private
        //--------------------------------------

        private float Timer;
        /// <summary>
        /// Stays true until the main action is first released, and decides whether a late release
        /// equips or cancels (see ActionMain).
        /// </summary>
        private bool OnRelease = true;

        //--------------------------------------
        // Mono
        //--------------------------------------

        private void Start()
        {
            Initialize();
        }

        //--------------------------------------
        // Setup
        //--------------------------------------

        private void Initialize()
        {
            //Save Block
            GameManager.Instance.BlockSave();

            // Create Reference to player
            Player = ReInput.players.GetPlayer(0);
            // Clears every toggle so nothing appears highlighted until the first selection
            // arrives.
            SetInactive();

            // Timer counts time since opening and feeds the 0.25 second gate in ActionMain.
            Timer = 0.0f;
            // Pauses gameplay while the picker is open; OnDestroy sets it back to 1.
            Time.timeScale = 0.0f;
        }

        public override void SetInput(bool state)
        {
            // Each listening flag keeps a handler attached at most once, so calling SetInput(true)
            // twice does not make handlers fire twice, and SetInput(false) only removes handlers
            // that were added.
            if(state) // Add input
            {
                if (!listening_InterfaceInput_OnActionMain)
                {
                    InterfaceInput.OnActionMain += ActionMain;
                    listening_InterfaceInput_OnActionMain = true;
                }
                if (!listening_InterfaceInput_OnActionPrimary)
                {
                    // Both the primary and the right action are routed to Confirm, so either one
                    // equips the highlighted slot.
                    InterfaceInput.OnActionPrimary += Confirm;
                    listening_InterfaceInput_OnActionPrimary = true;
                }
                if (!listening_InterfaceInput_OnActionRight)
                {
                    InterfaceInput.OnActionRight += Confirm;
                    listening_InterfaceInput_OnActionRight = true;
                }
                if (!listening_InterfaceInput_OnActionLeft)
                {
                    InterfaceInput.OnActionLeft += Cancel;
                    listening_InterfaceInput_OnActionLeft = true;
                }

                if(!listening_InterfaceInput_OnTargetAxis)
                {
                    // Stick input arrives here as two axis values; mouse and keyboard users are
                    // handled by polling in Update instead.
                    InterfaceInput.OnTargetAxis += Selection;
                    listening_InterfaceInput_OnTargetAxis = true;
                }
            }
            else // Remove input
            {
                if (listening_InterfaceInput_OnActionMain)
                {
                    InterfaceInput.OnActionMain -= ActionMain;
                    listening_InterfaceInput_OnActionMain = false;
                }
                if (listening_InterfaceInput_OnActionPrimary)
                {
                    InterfaceInput.OnActionPrimary -= Confirm;
                    listening_InterfaceInput_OnActionPrimary = false;
                }
                if (listening_InterfaceInput_OnActionRight)
                {
                    InterfaceInput.OnActionRight -= Confirm;
                    listening_InterfaceInput_OnActionRight = false;
                }
                if (listening_InterfaceInput_OnActionLeft)
                {
                    InterfaceInput.OnActionLeft -= Cancel;
                    listening_InterfaceInput_OnActionLeft = false;
                }

                if (listening_InterfaceInput_OnTargetAxis)
                {
                    InterfaceInput.OnTargetAxis -= Selection;
                    listening_InterfaceInput_OnTargetAxis = false;
                }
            }
        }

        private void OnDestroy()
        {
            // Runs however the picker closes, because Cancel and Equip both destroy the object;
            // without it the game would stay paused and saving blocked.
            Time.timeScale = 1.0f;

            //Allow Save
            GameManager.Instance.AllowSave();
        }

        private void LateUpdate()
        {
            // Uses unscaled time because Time.timeScale is 0 while the picker is open, so scaled
            // deltaTime would leave Timer at zero and the release gate would never open.
            Timer += Time.unscaledDeltaTime;
        }

        private void Update()
        {
            Controller controller = Player.controllers.GetLastActiveController();
            if(controller != null)
            {
                // Only for mouse or keyboard is the cursor position re-read every frame; other
                // controllers drive the selection through the OnTargetAxis subscription.
                if(controller.type == ControllerType.Mouse || controller.type == ControllerType.Keyboard)
                {
                    Selection();
                }
            }
        }

        //--------------------------------------
        // Input
        //--------------------------------------

        public override void ActionMain(bool state)
        {
            if(!state)
            {
                // Worked case: a release 0.4 s after opening, with OnRelease still true, equips. A
                // release at 0.1 s does nothing but clear OnRelease, so the next release past the
                // gate closes the picker without equipping.
                if (Timer > 0.25f)
                {
                    if (OnRelease)
                    {
                        Equip();
                    }
                    else
                    {
                        Cancel(true);
                    }
                }

                // Cleared after every release, so only the first release can equip through this
                // path.
                OnRelease = false;
            }
        }

        public override void Confirm(bool state)
        {
            // The state argument is ignored, so every invocation equips, whatever value it
            // carries.
            Equip();
        }

        public override void Cancel(bool state)
        {
            // The interface is removed and the previous state restored before the object is
            // destroyed; destruction then runs OnDestroy, which unpauses and allows saving.
            UserInterface.Instance.RemoveInterface(this);
            UserInterface.Instance.ReturnState();
            Destroy(gameObject);
        }

        public void Equip()
        {
            // The event is null when nothing is subscribed, and invoking it then would throw.
            if (OnActionBarTarget != null)
                OnActionBarTarget(EquipmentType, EquipmentIndex);

            Brivenex.Player.Player.Instance.Equipment.Equip(EquipmentType, EquipmentIndex);
            UserInterface.Instance.RemoveInterface(this);
            UserInterface.Instance.ReturnState();
            Destroy(gameObject);
        }

        //--------------------------------------
        // Input Slots
        //--------------------------------------

        private void Selection()
        {
            // The mouse point is converted through the UI camera and then measured as a vector
            // from the world origin, so the angle is taken around world (0, 0) in that camera's
            // space.
            Vector3 mousePosition = UnityEngine.Input.mousePosition;
            float angle = GetAngle(UserInterface.Instance.UICamera.ScreenToWorldPoint(mousePosition));
            Selection(angle);
        }

        private void Selection(float valueX, float valueY)
        {
            // A centred stick clears the highlight and sets the slot to EMPTY and 0, so a confirm
            // at that moment passes EMPTY to Equip.
            if (valueX == 0.0f && valueY == 0.0f)
            {
                SetInactive();
                EquipmentType = EquipmentType.EMPTY;
                EquipmentIndex = 0;
                return;
            }

            Vector3 position = new Vector3(valueX, valueY, 0.0f);
            float angle = GetAngle(position);
            Selection(angle);
        }

        private void Selection(float angle)
        {
            // Sectors run clockwise from up and differ in size: 15 degrees for laser and decorate
            // sub-slots, 30 or 60 for the rest. Laser wraps across the top, so 340 gives index 0,
            // 350 gives 1, 5 gives 2 and 20 gives 3; 95 gives DECORATE 2.
            if (angle < 15.0f) Select(EquipmentType.LASER, 2);
            else if (angle < 30.0f) Select(EquipmentType.LASER, 3);
            else if (angle < 60.0f) Select(EquipmentType.PICKAXE, 0);
            else if (angle < 75.0f) Select(EquipmentType.DECORATE, 0);
            else if (angle < 90.0f) Select(EquipmentType.DECORATE, 1);
            else if (angle < 105.0f) Select(EquipmentType.DECORATE, 2);
            else if (angle < 120.0f) Select(EquipmentType.DECORATE, 3);
            else if (angle < 150.0f) Select(EquipmentType.HAMMER, 0);
            else if (angle < 180.0f) Select(EquipmentType.TRAILER, 1);
            else if (angle < 210.0f) Select(EquipmentType.TRAILER, 0);
            else if (angle < 270.0f) Select(EquipmentType.SHOVEL, 0);
            else if (angle < 330.0f) Select(EquipmentType.AXE, 0);
            else if (angle < 345.0f) Select(EquipmentType.LASER, 0);
            else Select(EquipmentType.LASER, 1);
        }

        private void Select(EquipmentType type, int index)
        {
            // Returns early when nothing changed, which matters because Update re-selects from the
            // mouse every frame.
            if (EquipmentType == type && EquipmentIndex == index) return;
            // Only a change of type clears every toggle; a new index within the same type just
            // resets that type's sub-toggles below.
            if(EquipmentType != type) SetInactive();

            EquipmentType = type;
            EquipmentIndex = index;

            switch (EquipmentType)
            {
                case EquipmentType.LASER:
                    Toggle_Laser.SetState(1);

                    Container_Laser.SetActive(true);
                    Subtoggle_Road.SetState(0);
                    Subtoggle_Sidewalk.SetState(0);
                    Subtoggle_Design.SetState(0);
                    Subtoggle_Blueprint.SetState(0);

                    // Any index above 2 falls through to the last branch, so index 3 or higher
                    // highlights Blueprint.
                    if (EquipmentIndex == 0) Subtoggle_Road.SetState(1);
                    else if (EquipmentIndex == 1) Subtoggle_Sidewalk.SetState(1);
                    else if (EquipmentIndex == 2) Subtoggle_Design.SetState(1);
                    else Subtoggle_Blueprint.SetState(1);
                    break;
                case EquipmentType.PICKAXE:
                    Toggle_Pickaxe.SetState(1);
                    break;
                case EquipmentType.DECORATE:
                    Toggle_Decorate.SetState(1);

                    Container_Decorate.SetActive(true);
                    Subtoggle_Foliage.SetState(0);
                    Subtoggle_Items.SetState(0);
                    Subtoggle_Lights.SetState(0);
                    Subtoggle_Traffic.SetState(0);

                    if (EquipmentIndex == 0) Subtoggle_Foliage.SetState(1);
                    else if (EquipmentIndex == 1) Subtoggle_Items.SetState(1);
                    else if (EquipmentIndex == 2) Subtoggle_Lights.SetState(1);
                    else Subtoggle_Traffic.SetState(1);
                    break;
                case EquipmentType.HAMMER:
                    Toggle_Hammer.SetState(1);
                    break;
                case EquipmentType.TRAILER:
                    Toggle_Trailer.SetState(1);

                    Container_Trailer.SetActive(true);
                    Subtoggle_Teleport.SetState(0);
                    Subtoggle_Summon.SetState(0);

                    // Index 0 highlights Summon and any other index highlights Teleport, matching
                    // Selection's 180–210 sector (index 0) and 150–180 sector (index 1).
                    if (EquipmentIndex == 0) Subtoggle_Summon.SetState(1);
                    else Subtoggle_Teleport.SetState(1);
                    break;
                case EquipmentType.SHOVEL:
                    Toggle_Shovel.SetState(1);
                    break;
                case EquipmentType.RADIO:
                    Toggle_Radio.SetState(1);

                    Container_Radio.SetActive(true);
                    Subtoggle_Excavator.SetState(0);
                    Subtoggle_Bulldozer.SetState(0);
                    Subtoggle_Dumptruck.SetState(0);
                    Subtoggle_Forklift.SetState(0);

                    if (EquipmentIndex == 0) Subtoggle_Excavator.SetState(1);
                    else if (EquipmentIndex == 1) Subtoggle_Bulldozer.SetState(1);
                    else if (EquipmentIndex == 2) Subtoggle_Dumptruck.SetState(1);
                    else Subtoggle_Forklift.SetState(1);
                    break;
                case EquipmentType.AXE:
                    Toggle_Axe.SetState(1);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets every toggle to 0 and hides all four containers, covering each type that Select can
        /// highlight.
        /// </summary>
        private void SetInactive()
        {
            Toggle_Laser.SetState(0);
            Container_Laser.SetActive(false);
            Subtoggle_Road.SetState(0);
            Subtoggle_Sidewalk.SetState(0);
            Subtoggle_Design.SetState(0);
            Subtoggle_Blueprint.SetState(0);

            Toggle_Pickaxe.SetState(0);

            Toggle_Decorate.SetState(0);
            Container_Decorate.SetActive(false);
            Subtoggle_Foliage.SetState(0);
            Subtoggle_Items.SetState(0);
            Subtoggle_Lights.SetState(0);
            Subtoggle_Traffic.SetState(0);

            Toggle_Hammer.SetState(0);

            Toggle_Trailer.SetState(0);
            Container_Trailer.SetActive(false);
            Subtoggle_Teleport.SetState(0);
            Subtoggle_Summon.SetState(0);

            Toggle_Shovel.SetState(0);

            Toggle_Radio.SetState(0);
            Container_Radio.SetActive(false);
            Subtoggle_Excavator.SetState(0);
            Subtoggle_Bulldozer.SetState(0);
            Subtoggle_Dumptruck.SetState(0);
            Subtoggle_Forklift.SetState(0);

            Toggle_Axe.SetState(0);
        }

        //--------------------------------------
        // Hardware Angle
        //--------------------------------------

        private float GetAngle(Vector3 position)
        {
            // Vector3.Angle gives an unsigned 0–180 angle from up, and mirroring it for negative x
            // yields 0–360 clockwise. For example, (1, 0) gives 90, (-1, 0) gives 270 and (0, -1)
            // gives 180.
            float angle = Vector3.Angle(position, Vector3.up);
            if (position.x < 0)
                angle = 360.0f - angle;
            return angle;
        }
    }
}

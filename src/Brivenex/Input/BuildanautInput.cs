using Rewired;

using Brivenex.Equipment;

namespace Brivenex.Input
{
    /// <summary>
    /// The player's own controls. Each frame the motion axes and the run button drive
    /// Player.Input; the action button interacts, climbs or jumps, and each tool button equips its
    /// tool. OnSprintEvent reports the run button as it goes down and up.
    /// </summary>
    public class BuildanautInput : UserInput
    {
        public delegate void BuildanautInputEvent(bool state);

        public static event BuildanautInputEvent OnSprintEvent;

        /// <summary>
        /// True while the run button is held.
        /// </summary>
        public bool Sprint;

        public override void MenuEvents(Rewired.Player player, string mapName, bool subscribe)
        {
            if (subscribe)
            {
                // Pressed
                player.AddInputEventDelegate(OnSprint_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, BrivenexActions.Run);
                // Released
                player.AddInputEventDelegate(OnSprint_RELEASED, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, BrivenexActions.Run);

                player.AddInputEventDelegate(OnAction_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, BrivenexActions.ActionActive);

                // One handler for every tool button; the action id tells the tool.
                foreach (int actionId in new int[] { BrivenexActions.EquipEmpty, BrivenexActions.EquipLaser, BrivenexActions.EquipPickaxe,
                    BrivenexActions.EquipDecorate, BrivenexActions.EquipHammer, BrivenexActions.EquipTrailer, BrivenexActions.EquipShovel,
                    BrivenexActions.EquipRadio, BrivenexActions.EquipAxe })
                {
                    player.AddInputEventDelegate(OnEquip_PRESSED, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, actionId);
                }
            }
            else
            {
                // Nothing stays held while the map is off: the run is released and the player stops.
                SetSprint(false);

                if (Player.Player.Instance != null)
                {
                    Player.Player.Instance.Input(0f, 0f, false);
                }
            }

            // THIS MUST OCCUR LAST! //
            base.MenuEvents(player, mapName, subscribe);
        }

        /// <summary>
        /// With GameSettings.DefaultRun the player runs unless the run button is held.
        /// </summary>
        public void Input(Rewired.Player player)
        {
            if (Player.Player.Instance == null)
            {
                return;
            }

            if (AllowInput == false)
            {
                Player.Player.Instance.Input(0f, 0f, false);
                return;
            }

            bool defaultRun = Data.DataManager.GameSettings != null && Data.DataManager.GameSettings.DefaultRun;

            Player.Player.Instance.Input(player.GetAxis(BrivenexActions.MovementZ), player.GetAxis(BrivenexActions.MovementX), player.GetButton(BrivenexActions.Run) != defaultRun);
        }

        public void OnSprint_PRESSED(InputActionEventData data)
        {
            if (AllowInput)
            {
                SetSprint(true);
            }
        }

        public void OnSprint_RELEASED(InputActionEventData data)
        {
            if (AllowInput)
            {
                SetSprint(false);
            }
        }

        /// <summary>
        /// An interaction point in reach takes the press. Otherwise the player climbs a wall in
        /// front, and failing that jumps (or, while climbing, jumps off the wall).
        /// </summary>
        public void OnAction_PRESSED(InputActionEventData data)
        {
            Player.Player player = Player.Player.Instance;

            if (!AllowInput || player == null || !player.AllowControl)
            {
                return;
            }

            if (player.InteractionPoint != null)
            {
                player.InteractionPoint.Action();
            }
            else if (!player.TryClimb())
            {
                player.Jump();
            }
        }

        public void OnEquip_PRESSED(InputActionEventData data)
        {
            if (AllowInput && Player.Player.Instance != null && Player.Player.Instance.AllowControl)
            {
                Player.Player.Instance.Equipment.Equip(GetEquipmentType(data.actionId));
            }
        }

        private void SetSprint(bool state)
        {
            if (Sprint != state)
            {
                Sprint = state;

                if (OnSprintEvent != null) OnSprintEvent(state);
            }
        }

        private static EquipmentType GetEquipmentType(int actionId)
        {
            switch (actionId)
            {
                case BrivenexActions.EquipLaser: return EquipmentType.LASER;
                case BrivenexActions.EquipPickaxe: return EquipmentType.PICKAXE;
                case BrivenexActions.EquipDecorate: return EquipmentType.DECORATE;
                case BrivenexActions.EquipHammer: return EquipmentType.HAMMER;
                case BrivenexActions.EquipTrailer: return EquipmentType.TRAILER;
                case BrivenexActions.EquipShovel: return EquipmentType.SHOVEL;
                case BrivenexActions.EquipRadio: return EquipmentType.RADIO;
                case BrivenexActions.EquipAxe: return EquipmentType.AXE;
                default: return EquipmentType.EMPTY;
            }
        }
    }
}

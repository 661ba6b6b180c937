/*
 * Player animation events, numbered 0 to 24 with no gaps or repeats.
 */
namespace Brivenex.Player
{
	public enum AnimatorBehaviour
	{
		LockControl,
		UnlockControl,
		Jump,
		Land,
		EquipTool,
        UnequipTool,
        HideTool,
        DisplayTool,
		/// <summary>
		/// Explicit values set the counter: after CompleteEquip = 24, EquipJackhammer = 8 makes
		/// JackhammerEffect 9.
		/// </summary>
		CompleteEquip = 24,
		EquipJackhammer = 8,
		JackhammerEffect,
		JackhammerDestroy = 23,
        HideJackhammer = 10,
        SetUpLaser,
		DropLaser = 21,
		PickUpLaser = 22,
        TakeDownLaser = 12,
        Enter,
        Exit,
        PerformAction,
        HideActionBar,
        DisplayActionBar,
        VibrateLow,
        VibrateMedium,
        VibrateHard
    }
}

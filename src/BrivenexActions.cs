/*
 * Holds integer Rewired action ids as constants, each tagged with ActionIdFieldInfo naming its
 * category and friendly name. Members are grouped by category, not by id: values jump from
 * FilterPrevious at 5 to Exit at 24, and ids 9 to 14 do not appear. No two constants share a
 * value, and a new id must keep it so. As const fields, the values are copied into calling code
 * when it compiles, so a changed id only takes effect in assemblies rebuilt against it. Friendly
 * names repeat, so look an action up by id, not by friendly name.
 */
using Brivenex;
using Rewired;
using Rewired.Dev;

public static class BrivenexActions
{
	/// <summary>
	/// Menu ids 0 to 5 come first, and Exit and the two rotate actions continue at 24 to 26.
	/// </summary>
	[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Vertical")]
	public const int NavigateVertical = 0;

	[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Horizontal")]
	public const int NavigateHorizontal = 1;

	[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Confirm")]
	public const int Confirm = 2;

	[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Cancel")]
	public const int Cancel = 3;

	[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Next")]
	public const int FilterNext = 4;

	[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Previous")]
	public const int FilterPrevious = 5;

	[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Exit")]
	public const int Exit = 24;

	[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Rotate Vertical")]
	public const int RotateVertical = 25;

	[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Rotate Horizontal")]
	public const int RotateHorizontal = 26;

	/// <summary>
	/// System ids 6 to 8 fill the gap between the Menu ids, while the menu shortcuts sit at 92, 93
	/// and 95; 94 is ActionMain in Interface.
	/// </summary>
	[ActionIdFieldInfo(categoryName = "System", friendlyName = "Menu")]
	public const int Menu = 6;

	[ActionIdFieldInfo(categoryName = "System", friendlyName = "Quick Save")]
	public const int QuickSave = 7;

	[ActionIdFieldInfo(categoryName = "System", friendlyName = "Quick Load")]
	public const int QuickLoad = 8;

	[ActionIdFieldInfo(categoryName = "System", friendlyName = "Jobs Menu Shortcut")]
	public const int JobsMenu = 92;

	[ActionIdFieldInfo(categoryName = "System", friendlyName = "Map Menu Shortcut")]
	public const int MapMenu = 93;

	[ActionIdFieldInfo(categoryName = "System", friendlyName = "Help Menu Shortcut")]
	public const int HelpMenu = 95;

	/// <summary>
	/// Interface ids spread from 27 to 94; ActionPrimary is declared first, but ActionLeft (27) and
	/// ActionRight (28) have lower ids.
	/// </summary>
	[ActionIdFieldInfo(categoryName = "Interface", friendlyName = "Action Primary")]
	public const int ActionPrimary = 29;

	[ActionIdFieldInfo(categoryName = "Interface", friendlyName = "Action Main")]
	public const int ActionMain = 94;

	[ActionIdFieldInfo(categoryName = "Interface", friendlyName = "Action Left")]
	public const int ActionLeft = 27;

	[ActionIdFieldInfo(categoryName = "Interface", friendlyName = "Action Right")]
	public const int ActionRight = 28;

	[ActionIdFieldInfo(categoryName = "Interface", friendlyName = "Inventory")]
	public const int Inventory = 69;

	/// <summary>
	/// The four navigation directions take consecutive ids 30 to 33, separate from the Menu ids
	/// NavigateVertical and NavigateHorizontal.
	/// </summary>
	[ActionIdFieldInfo(categoryName = "Interface", friendlyName = "Up")]
	public const int NavigateUp = 30;

	[ActionIdFieldInfo(categoryName = "Interface", friendlyName = "Down")]
	public const int NavigateDown = 31;

	[ActionIdFieldInfo(categoryName = "Interface", friendlyName = "Right")]
	public const int NavigateRight = 32;

	[ActionIdFieldInfo(categoryName = "Interface", friendlyName = "Left")]
	public const int NavigateLeft = 33;

	/// <summary>
	/// Previous and Next are also friendly names in Menu and Scanner, so only category and id tell
	/// these apart.
	/// </summary>
	[ActionIdFieldInfo(categoryName = "Interface", friendlyName = "Previous")]
	public const int ActionPrevious = 67;

	[ActionIdFieldInfo(categoryName = "Interface", friendlyName = "Next")]
	public const int ActionNext = 68;

	[ActionIdFieldInfo(categoryName = "Interface", friendlyName = "Help")]
	public const int ToolTips = 35;

	/// <summary>
	/// TargetHorizontal (87) is one below TargetVertical (88), the reverse of their declaration
	/// order.
	/// </summary>
	[ActionIdFieldInfo(categoryName = "Interface", friendlyName = "Target Vertical")]
	public const int TargetVertical = 88;

	[ActionIdFieldInfo(categoryName = "Interface", friendlyName = "Target Horizontal")]
	public const int TargetHorizontal = 87;

	/// <summary>
	/// MovementZ and MovementX carry one friendly name, Motion, across two ids; Reticle, Target
	/// Movement, Target Rotation and Position pair ids the same way.
	/// </summary>
	[ActionIdFieldInfo(categoryName = "Buildanaut", friendlyName = "Motion")]
	public const int MovementZ = 17;

	[ActionIdFieldInfo(categoryName = "Buildanaut", friendlyName = "Motion")]
	public const int MovementX = 18;

	[ActionIdFieldInfo(categoryName = "Buildanaut", friendlyName = "Run")]
	public const int Run = 34;

	[ActionIdFieldInfo(categoryName = "Buildanaut", friendlyName = "Action (Interact Climb Jump)")]
	public const int ActionActive = 38;

	/// <summary>
	/// The equip actions fill ids 40 to 46, declared out of numeric order, with EquipTrailer (89)
	/// and EquipRadio (90) far above the rest.
	/// </summary>
	[ActionIdFieldInfo(categoryName = "Buildanaut", friendlyName = "Unequip")]
	public const int EquipEmpty = 40;

	[ActionIdFieldInfo(categoryName = "Buildanaut", friendlyName = "Laser Tool")]
	public const int EquipLaser = 43;

	[ActionIdFieldInfo(categoryName = "Buildanaut", friendlyName = "Pickaxe Tool")]
	public const int EquipPickaxe = 45;

	[ActionIdFieldInfo(categoryName = "Buildanaut", friendlyName = "Decorate Tool")]
	public const int EquipDecorate = 41;

	[ActionIdFieldInfo(categoryName = "Buildanaut", friendlyName = "Hammer Tool")]
	public const int EquipHammer = 44;

	[ActionIdFieldInfo(categoryName = "Buildanaut", friendlyName = "Trailer Tool")]
	public const int EquipTrailer = 89;

	[ActionIdFieldInfo(categoryName = "Buildanaut", friendlyName = "Shovel Tool")]
	public const int EquipShovel = 42;

	[ActionIdFieldInfo(categoryName = "Buildanaut", friendlyName = "Radio Tool")]
	public const int EquipRadio = 90;

	[ActionIdFieldInfo(categoryName = "Buildanaut", friendlyName = "Axe Tool")]
	public const int EquipAxe = 46;

	[ActionIdFieldInfo(categoryName = "Camera", friendlyName = "Look Vertical")]
	public const int LookVertical = 15;

	[ActionIdFieldInfo(categoryName = "Camera", friendlyName = "Look Horizontal")]
	public const int LookHorizontal = 16;

	[ActionIdFieldInfo(categoryName = "Camera", friendlyName = "Lock Rotation")]
	public const int LockRotation = 37;

	[ActionIdFieldInfo(categoryName = "Camera", friendlyName = "Zoom")]
	public const int CameraZoom = 39;

	[ActionIdFieldInfo(categoryName = "Camera", friendlyName = "Lock Camera")]
	public const int LockCamera = 80;

	/// <summary>
	/// Vehicle holds a single action, Accelerate, with id 19.
	/// </summary>
	[ActionIdFieldInfo(categoryName = "Vehicle", friendlyName = "Accelerate")]
	public const int Accelerate = 19;

	[ActionIdFieldInfo(categoryName = "Design", friendlyName = "Reticle")]
	public const int ReticleMovementX = 71;

	[ActionIdFieldInfo(categoryName = "Design", friendlyName = "Reticle")]
	public const int ReticleMovementY = 72;

	[ActionIdFieldInfo(categoryName = "Design", friendlyName = "Alternative")]
	public const int Alternative = 73;

	[ActionIdFieldInfo(categoryName = "Design", friendlyName = "Target Movement")]
	public const int TargetMovementX = 78;

	[ActionIdFieldInfo(categoryName = "Design", friendlyName = "Target Movement")]
	public const int TargetMovementY = 79;

	[ActionIdFieldInfo(categoryName = "Design", friendlyName = "Target Rotation")]
	public const int TargetRotationX = 82;

	[ActionIdFieldInfo(categoryName = "Design", friendlyName = "Target Rotation")]
	public const int TargetRotationY = 83;

	/// <summary>
	/// The _Mouse variants share the friendly name Target Rotation with TargetRotationX and Y, so
	/// four ids, 82, 83, 85 and 86, carry that name.
	/// </summary>
	[ActionIdFieldInfo(categoryName = "Design", friendlyName = "Target Rotation")]
	public const int TargetRotationX_Mouse = 85;

	[ActionIdFieldInfo(categoryName = "Design", friendlyName = "Target Rotation")]
	public const int TargetRotationY_Mouse = 86;

	[ActionIdFieldInfo(categoryName = "Design", friendlyName = "Mouse Action")]
	public const int MouseAction = 81;

	[ActionIdFieldInfo(categoryName = "Design", friendlyName = "Follow Mouse")]
	public const int FollowMouse = 84;

	/// <summary>
	/// Scanner ids range from 47 to 65; PositionUp is 58 and PositionDown 65, so that pair is not
	/// consecutive.
	/// </summary>
	[ActionIdFieldInfo(categoryName = "Scanner", friendlyName = "Step")]
	public const int StepVertical = 47;

	[ActionIdFieldInfo(categoryName = "Scanner", friendlyName = "Action")]
	public const int SideAction = 52;

	[ActionIdFieldInfo(categoryName = "Scanner", friendlyName = "Position")]
	public const int PositionVertical = 54;

	[ActionIdFieldInfo(categoryName = "Scanner", friendlyName = "Position")]
	public const int PositionHorizontal = 55;

	[ActionIdFieldInfo(categoryName = "Scanner", friendlyName = "Position Up")]
	public const int PositionUp = 58;

	[ActionIdFieldInfo(categoryName = "Scanner", friendlyName = "Position Down")]
	public const int PositionDown = 65;

	/// <summary>
	/// ScanConfirm and ScanCancel reuse the Menu friendly names Confirm and Cancel, but their ids
	/// are 60 and 61, not 2 and 3.
	/// </summary>
	[ActionIdFieldInfo(categoryName = "Scanner", friendlyName = "Confirm")]
	public const int ScanConfirm = 60;

	[ActionIdFieldInfo(categoryName = "Scanner", friendlyName = "Cancel")]
	public const int ScanCancel = 61;

	/// <summary>
	/// TypeNext and TypePrevious (62, 63) are declared last; the highest id here is HelpMenu at 95.
	/// </summary>
	[ActionIdFieldInfo(categoryName = "Scanner", friendlyName = "Next")]
	public const int TypeNext = 62;

	[ActionIdFieldInfo(categoryName = "Scanner", friendlyName = "Previous")]
	public const int TypePrevious = 63;
}

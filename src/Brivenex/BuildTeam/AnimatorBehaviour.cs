/*
 * Names the animation events a build team member can signal, from jumping and landing to tool,
 * jackhammer and laser handling.
 */
namespace Brivenex.BuildTeam
{
    public enum AnimatorBehaviour
    {
        Jump,
        Land,
        EquipTool,
        UnequipTool,
        HideTool,
        DisplayTool,
        EquipJackhammer,
        UseJackhammer,
        HideJackhammer,
        SetUpLaser,
        DropLaser,
        PickUpLaser,
        TakeDownLaser,
        Enter,
        Exit,
        PerformAction
    }
}

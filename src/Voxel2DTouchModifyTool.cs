/*
 * Touch and joystick editing of 2D terrain: the left joystick moves the camera body in its own
 * plane, the right one nudges a cursor offset, range buttons set ToolSize, and left and right
 * presses remove or add volume around the cursor voxel.
 */
using UnityEngine;
using TerrainEngine;
public class Voxel2DTouchModifyTool : TouchControl {
	public override void UpdateCursor ()
	{
		if(CursorObject == null || Manager == null)
			return;
		// The cursor sits CursorDistance plus twice ToolSize ahead of the camera, snapped to a
		// voxel, then shifted by CursorOffset and by half a voxel to its centre; its scale is
		// 2*ToolSize+1, so ToolSize 1 gives 3.
		CursorObject.transform.position = TerrainManager.Instance.Informations.GetWorldVoxelPosition(cameraTransform.position+ cameraTransform.transform.forward*(CursorDistance + ToolSize*2))+CursorOffset + new Vector3(0.5f,0.5f,0.5f);
		float Tool = ToolSize+ToolSize+1;
		CursorObject.transform.localScale = new Vector3(Tool,Tool,Tool);
	}
	
	public override void OnLeftDown ()
	{
		ModType = VoxelModificationType.SET_TYPE_REMOVE_VOLUME;
		Vector3 Pos = GetCursorVoxel();
		Modify(Manager.GetBlockXYFromWorldPosition(Pos),Pos,new Vector3(),ToolSize,ToolSize,0,false);
	}
	
	public override void OnRightDown ()
	{
		ModType = VoxelModificationType.SET_TYPE_ADD_VOLUME;
		Vector3 Pos = GetCursorVoxel();
		Modify(Manager.GetBlockXYFromWorldPosition(Pos),Pos,new Vector3(),ToolSize,ToolSize,0,false);
	}
	
	public override void UpdateDistance ()
	{
		if(RangeIncButton.IsKeyDown())
		{
			ToolSize ++;
		}
		else if(RangeDecButton.IsKeyDown())
		{
			ToolSize --;
		}
		if(ToolSize < 0)
			ToolSize = 0;
		// ToolSize stays within 0 to 10.
		ToolSize = Mathf.Clamp(ToolSize,0,10);
	}
	
	public override void UpdateCamera ()
	{
        Vector3 TempSpeed = Vector3.zero;
		TempSpeed += targetRigid.transform.right*LeftJoystik.position.x;
		TempSpeed += targetRigid.transform.up*LeftJoystik.position.y;
		TempSpeed *= Speed;
		targetRigid.velocity = TempSpeed;

        // While the right joystick is held past 0.4 on an axis, the offset moves one voxel per
        // call on that axis, kept within -20 to 20.
        if (RightJoystik.IsKeyDown())
        {
            if (RightJoystik.position.x > 0.4f)
            {
                CursorOffset.x++;
            }
            else if (RightJoystik.position.x < -0.4f)
            {
                CursorOffset.x--;
            }
            if (RightJoystik.position.y > 0.4f)
            {
                CursorOffset.y++;
            }
            else if (RightJoystik.position.y < -0.4f)
            {
                CursorOffset.y--;
            }
            CursorOffset.x = Mathf.Clamp(CursorOffset.x, -20, 20);
            CursorOffset.y = Mathf.Clamp(CursorOffset.y, -20, 20);
        }
	}
	public override Vector3 GetCursorVoxel ()
	{
		Vector3 Result;
		if(CursorObject != null)
			Result = CursorObject.transform.position;
		else
			Result = gameObject.transform.position;
        // The edit is on the front layer (voxel z 0) of the blocks at depth 0, as the mouse tool's.
        Result.z = 0;
		return Result;
	}
}

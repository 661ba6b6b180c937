/*
 * Base for editing tools driven by ToolInterface: every hook is virtual and empty here, so a
 * subclass overrides only what it needs. IsActiveTool decides from the configured keys and mouse
 * buttons whether the tool takes over. ResizeTool and Fill keep a voxel grid with a one-cell
 * border, and Preview hands that grid to the interface to be meshed now or on its next Update.
 */
using System;
using TerrainEngine.ConstructionKit;
using UnityEngine;

public class ToolSystem : MonoBehaviour
{
    public ToolInterface Interface;

    public KeyCode[] Keys;
    public KeyCode[] NonKeys;
    public int[] MouseButtons;
    public int[] MouseButtonsDown;
    public TempVoxel[][][] Temp;
    public bool ReplaceMode;
    public bool Modifier;

    public virtual void Init()
    {

    }

    /// <summary>
    /// Every listed button and key must be held, no NonKey may be held, and each MouseButtonsDown
    /// button must be pressed this very frame. Empty arrays pass, so a tool with all four empty is
    /// always active and wins whenever it comes first in the interface's list.
    /// </summary>
    public virtual bool IsActiveTool()
    {
        for(int Index = 0; Index < MouseButtons.Length; Index++)
        {
            if (!Input.GetMouseButton(MouseButtons[Index]))
            {
                return false;
            }
        }
        for (int Index = 0; Index < Keys.Length; Index++)
        {
            if (!Input.GetKey(Keys[Index]))
            {
                return false;
            }
        }
        for (int Index = 0; Index < NonKeys.Length; Index++)
        {
            if (Input.GetKey(NonKeys[Index]))
            {
                return false;
            }
        }
        for (int Index = 0; Index < MouseButtonsDown.Length; Index++)
        {
            if (!Input.GetMouseButtonDown(MouseButtonsDown[Index]))
            {
                return false;
            }
        }
        return true;
    }

    public virtual void DisableTool()
    {

    }

    public virtual void EnableTool()
    {

    }

    public virtual void InterfaceUpdate()
    {

    }

    public virtual void EnableRaycast()
    {

    }

    public bool IsCurrentTool()
    {
        return Interface.CurrentSystem == this;
    }

    public virtual bool IsReplaceMode()
    {
        // Voxel type 0 or a held LeftAlt puts any tool in replace mode, besides the ReplaceMode
        // flag.
        if (ReplaceMode || Interface.TypeId == 0 || Input.GetKey(KeyCode.LeftAlt))
        {
            return true;
        }
        return false;
    }

    public virtual void OnSelectType(int TypeId)
    {

    }

    public virtual void OnSelectTexture(int TextureId)
    {

    }

    public virtual void OnRotateObject(int Rotation)
    {

    }

    public virtual void OnChangeSize(int SizeX, int SizeY, int SizeZ)
    {

    }

    public virtual void OnObjectLoaded(ObjectDatas Data)
    {

    }


    public bool ResizeTool(int SizeX, int SizeY, int SizeZ)
    {
        // A size change on any axis rebuilds the whole grid and drops its contents. Only Temp[0]
        // and Temp[0][0] are measured, since every row is allocated alike. Sizes 3, 1, 3 give a 5
        // by 3 by 5 grid, and the result tells whether it was rebuilt.
        if (Temp == null || Temp.GetLength(0) != SizeX + 2 || Temp[0].GetLength(0) != SizeY + 2 || Temp[0][0].GetLength(0) != SizeZ + 2)
        {
            Temp = new TempVoxel[SizeX + 2][][];
            for (int X = 0; X < SizeX + 2; X++)
            {
                Temp[X] = new TempVoxel[SizeY + 2][];
                for (int Y = 0; Y < SizeY + 2; Y++)
                {
                    Temp[X][Y] = new TempVoxel[SizeZ + 2];
                    for (int Z = 0; Z < SizeZ + 2; Z++)
                    {
                        Temp[X][Y][Z] = new TempVoxel();
                    }
                }
            }
            return true;
        }
        return false;
    }

    public void Fill(int SizeX, int SizeY, int SizeZ)
    {
        // The ids are cast to byte, keeping their low 8 bits.
        Fill(SizeX, SizeY, SizeZ, (byte)Interface.TypeId, (byte)Interface.TextureId, (byte)Interface.Rotation);
    }

    public void Fill(int SizeX, int SizeY, int SizeZ, byte Type, byte Texture, byte Rotation)
    {
        CKVoxelInformation TypeInfo = Interface.Manager.Voxels[Type];
        TextureInformation TextureInfo = Interface.Manager.Textures[Texture];

        // Fills indices 1 to Size on each axis and leaves the border cells as they are. Temp must
        // already be at least Size + 2 long per axis, as ResizeTool makes it.
        for (int X = 1; X < SizeX + 1; X++)
        {
            for (int Y = 1; Y < SizeY + 1; Y++)
            {
                for (int Z = 1; Z < SizeZ + 1; Z++)
                {
                    Temp[X][Y][Z].Init(Type, Texture, Rotation, TypeInfo, TextureInfo);
                }
            }
        }
    }

    public virtual void Preview(bool Now = false)
    {
        // The interface keeps this same array, so later Fill calls change what it meshes.
        Interface.Temp = Temp;
        // False only sets a flag for ToolInterface.Update to rebuild once; true rebuilds
        // immediately.
        if (Now == false)
        {
            Interface.MustApplyMesh = true;
        }
        else
        {
            Interface.ApplyMesh();
        }
    }

    public virtual void OnStartDrag()
    {

    }

    public virtual void OnEndDrag()
    {

    }
}

/*
 * Mouse editing of 2D terrain with an on-screen panel. OnGUI picks the voxel type, tool size, sun
 * intensity, camera speed and the manager's GenerateLight flag, offers grass and flora
 * regeneration, and lists the Items counts. Update turns a mouse press into a square of voxel
 * points for the block under the cursor and flushes it, waiting until the previous flush finishes.
 * OnVoxelFlush keeps Items in step by counting removed voxels and spending placed ones.
 */
using UnityEngine;
using System.Collections.Generic;

public class Voxel2DModifyTool : MonoBehaviour {
    public TerrainObject TObject;

    public Light SunLight;
    public float Light = 0.5f;
    public TerrainEngine.MoveControl MoveController;
    public int Power = 10;

    public int ToolSize;
    public int SelectedID = 0;
    public int ModifyDepth = 0;
    GUIContent[] Buttons;

    /// <summary>
    /// Count per voxel type, indexed by type id and sized to the palette in Start.
    /// </summary>
    public int[] Items;

	// Use this for initialization
	void Start () {
        Items = new int[TerrainManager.Instance.Palette.GetDataCount()];

        Buttons = new GUIContent[TerrainManager.Instance.Palette.GetDataCount()];
        for (int i = 0; i < Buttons.Length; i++)
        {
            // Each button's tooltip is non-empty, so hovering it makes GUI.tooltip non-empty,
            // which Update treats as the pointer being over the panel.
            Buttons[i] = new GUIContent(TerrainManager.Instance.Palette.GetVoxelData<TerrainEngine.VoxelInformation>((byte)i).Name,"T");
        }
        if (TObject == null)
            TObject = GetComponent<TerrainObject>();
	}
    void OnGUI()
    {
        if (!DebugGUIProcessor.DrawGUI)
            return;
        // Columns are half the button count, rounded down, so seven types make three columns and
        // three rows.
        SelectedID = GUI.SelectionGrid(new Rect(0, 30, Screen.width, 60), SelectedID, Buttons, Buttons.Length / 2);
        GUI.Label(new Rect(0, 100, 100, 20), new GUIContent("Tool Size : " + ToolSize, "T"));
        // The slider is cast to int, so ToolSize runs from 0 to 80 in whole steps.
        ToolSize = (int)GUI.HorizontalSlider(new Rect(0, 120, 100, 20), ToolSize, 0.0f, 80);
        if (SunLight != null)
        {
            GUI.Label(new Rect(110, 100, 100, 20), new GUIContent("Light : " + Light, "T"));
            float NewLight = GUI.HorizontalSlider(new Rect(110, 120, 100, 20), Light, 0.0f, 1.0f);
            if (NewLight != Light)
            {
                SunLight.intensity = NewLight;
                Light = NewLight;
            }
        }
        if (MoveController != null)
        {
            GUI.Label(new Rect(220, 100, 150, 20), new GUIContent("Camera Speed : " + Power, "T"));
            int Pow = (int)GUI.HorizontalSlider(new Rect(220, 120, 150, 20), Power,1, 40);
            if (Pow != Power)
            {
                Power = Pow;
                MoveController.Power = Power;
            }
        }
        (TerrainManager.Instance as Voxel2DManager).GenerateLight = GUI.Toggle(new Rect(400, 100, 100, 20),(TerrainManager.Instance as Voxel2DManager).GenerateLight, "Generate Light");

        if (GUI.Button(new Rect(0, 140, 200, 20), new GUIContent("Regenerate Grass", "T")))
        {
            RegenerateGrass();
        }

        if (GUI.Button(new Rect(0, 160, 200, 20), new GUIContent("Regenerate Flore", "T")))
        {
            RegenerateFlore();
        }

        // Only types with a positive count are listed, one 20-pixel row each, starting below the
        // box header.
        GUI.Box(new Rect(0, 180, 200, Screen.height - 180), "Items");
        float y = 200;
        for (int i = 0; i < Items.Length; i++)
        {
            if(Items[i] > 0)
            {
                GUI.Box(new Rect(0, y, 200, 20), string.Empty);
                GUI.Label(new Rect(0, y, 100, 20), TerrainManager.Instance.Palette.GetVoxelData<TerrainEngine.VoxelInformation>((byte)i).Name);
                GUI.Label(new Rect(110, y, 90, 20), Items[i].ToString());
                y += 20;
            }
        }
    }
    public HashSet<VectorI3> TerrainList = new HashSet<VectorI3>();
	TerrainEngine.IAction CurrentFlushAction;
	// Update is called once per frame
	void Update () 
    {
		// Edits are skipped while a GUI control has focus or the pointer hovers one, so clicks on
		// the panel do not reach the terrain.
		if(GUIUtility.hotControl != 0 || GUIUtility.keyboardControl !=0 || GUI.tooltip != string.Empty)
		{
			return;
		}
		// One flush at a time: a press during a running flush is ignored rather than queued.
		if(CurrentFlushAction != null && !CurrentFlushAction.IsDone())
		{
			return;
		}
        bool LeftButton = TerrainEngine.InputManager.GetMouseButton(0);
        bool RightButton = TerrainEngine.InputManager.GetMouseButton(1);
        if (LeftButton || RightButton)
        {
            Vector3 pos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x,
                Input.mousePosition.y, 0));
            TerrainEngine.TerrainBlock CurrentTerrain = TerrainManager.Instance.GetBlockXYFromWorldPosition(pos);
            if (CurrentTerrain != null)
            {

                // Position relative to the block's world origin, converted to the voxel grid.
                VectorI3 VoxelPos = (VectorI3)(pos - CurrentTerrain.WorldPosition);

                TerrainEngine.VoxelsOperator Op = new TerrainEngine.VoxelsOperator();
                // A square of side 2*ToolSize+1 centred on the cursor, so ToolSize 2 gives 25
                // points. The right button writes type 0, the left the selected type.
                for (int x = -ToolSize; x < ToolSize + 1; x++)
                    for (int y = -ToolSize; y < ToolSize + 1; y++)
                    {
                        Op.Voxels.Add(new TerrainEngine.VoxelPoint(CurrentTerrain.BlockId,
                                                                       VoxelPos.x + x, VoxelPos.y + y, ModifyDepth,
															RightButton ? (byte)0 : (byte)SelectedID));
                    }

                TerrainManager.Instance.ModificationInterface.AddOperator(Op);
                // The returned action is kept so Update can tell when this flush is done.
                CurrentFlushAction = TerrainManager.Instance.ModificationInterface.Flush(ActionProcessor.Unity, TerrainThreads.INSTANT, TerrainThreads.ALL_THREADS, TerrainThreads.INSTANT);

            }
        }
	}
	void RegenerateGrass()
	{
        // Gathers grass changes for every block not in the CLOSED state into one operator and
        // flushes them together.
        TerrainList.Clear();
        TerrainManager.Instance.Container.GetAllBlocks(ref TerrainList);
		TerrainEngine.VoxelsOperator Op = new TerrainEngine.VoxelsOperator();
		foreach(VectorI3 Data in TerrainList)
		{
			TerrainEngine.TerrainBlock Block = TerrainManager.Instance.Container.GetBlock(Data) as TerrainEngine.TerrainBlock;
			if(Block != null && !Block.HasState(TerrainEngine.TerrainBlockStates.CLOSED))
			{
            	System.Collections.Generic.List<TerrainEngine.ComplexVoxelPoint> TempMod = new System.Collections.Generic.List<TerrainEngine.ComplexVoxelPoint>();
            	Voxel2DBiome.GenerateGrass(Block.Voxels,TempMod,Block);
				Op.Add(TempMod);
			}	
		}
		TerrainManager.Instance.ModificationInterface.AddOperator(Op);
		TerrainManager.Instance.ModificationInterface.Flush(ActionProcessor.Instance.UnityThread, TerrainThreads.INSTANT, TerrainThreads.ALL_THREADS, TerrainThreads.INSTANT);
	}
	void RegenerateFlore()
	{
        TerrainList.Clear();
        TerrainManager.Instance.Container.GetAllBlocks(ref TerrainList);
		TerrainEngine.VoxelsOperator Op = new TerrainEngine.VoxelsOperator();
		foreach(VectorI3 Data in TerrainList)
		{
			TerrainEngine.TerrainBlock Block = TerrainManager.Instance.Container.GetBlock(Data) as TerrainEngine.TerrainBlock;
			if(Block != null && !Block.HasState(TerrainEngine.TerrainBlockStates.CLOSED))
			{
            	System.Collections.Generic.List<TerrainEngine.ComplexVoxelPoint> TempMod = new System.Collections.Generic.List<TerrainEngine.ComplexVoxelPoint>();
            	// Each block gets a new generator seeded with 0, so every block starts from the
            	// same random sequence.
            	Voxel2DBiome.GenerateFlore(Block.Voxels,TempMod,new FastRandom(0),Block);
				Op.Add(TempMod);
			}	
		}
		TerrainManager.Instance.ModificationInterface.AddOperator(Op);
        TerrainManager.Instance.ModificationInterface.Flush(ActionProcessor.Unity, TerrainThreads.INSTANT, TerrainThreads.ALL_THREADS, TerrainThreads.INSTANT);
	}

    /// <summary>
    /// Removing a non-empty voxel adds one to its type's count; placing into an empty cell takes
    /// one from the new type's count, never going below zero. Replacing one non-empty type with
    /// another changes nothing. Always returns false.
    /// </summary>
    public bool OnVoxelFlush(object Obj, Vector3 Distance, object Data)
    {
        List<TerrainEngine.VoxelFlush> Flushs = (List<TerrainEngine.VoxelFlush>)Data;
        foreach (TerrainEngine.VoxelFlush Flush in Flushs)
        {
            if (Flush.OldType != (byte)VoxelTypes.EMPTY && Flush.NewType == (byte)VoxelTypes.EMPTY)
            {
                Items[Flush.OldType]++;
            }
            else if (Flush.OldType == (byte)VoxelTypes.EMPTY && Flush.NewType != (byte)VoxelTypes.EMPTY)
            {
                if (Items[Flush.NewType] > 0)
                    Items[Flush.NewType]--;
            }
        }
        return false;
    }
}

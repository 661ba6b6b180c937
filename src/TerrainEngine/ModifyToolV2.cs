/*
 * Provides a terrain editing tool that turns mouse and keyboard input into voxel or
 * block-processor edits, plus a rigidbody free-fly camera mover. Presets describe each brush;
 * UpdatePresets resolves their cursor objects, processor layers and type ids, and ActivePreset
 * copies the chosen one into the inherited tool fields (ToolType, ModType, Sphere, cursor size)
 * that the edit calls read. Each frame Update reads input, resizes or rotates the cursor and, on
 * left click, ModifyPreset routes to ModifyVoxel or ModifyProcessor by the preset's layer.
 * Processor edits are filtered per voxel through CanModifyVoxel and end with a flush whose pending
 * state blocks further edits. OnGUI lists enabled presets as buttons and help labels.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TerrainEngine;

public class ModifyToolV2 : ITerrainModifier
{
    /// <summary>
    /// Chooses how the cursor is built and placed: CUSTOM_OBJECT defers placement and scale to the
    /// base class, PLANE_BRUSH drapes a generated mesh over the ground, and PROCESSOR_OBJECT uses a
    /// uniform scale and yaw rotation.
    /// </summary>
    public enum BrushTypes
    {
        CUSTOM_OBJECT,
        PROCESSOR_OBJECT,
        PLANE_BRUSH,
        OBJECT_BRUSH,
    }

    /// <summary>
    /// Selects the edit path: VOXEL goes through Modify, PROCESSOR goes through the preset's
    /// IBlockProcessor.
    /// </summary>
    public enum GroundLayers
    {
        VOXEL,
        PROCESSOR,
    }

    [Serializable]
    public class ModifyToolPreset
    {
        public string Name;
        public bool Enabled;
        public KeyCode Key;

        public VoxelModificationType ModType;

        public string ObjectName;
        public float Volume;
        public bool Sphere;
        public bool OnKeyDown;
        public GroundLayers Layer;
        public BrushTypes BrushType;
        public GameObject Obj;
        public GameObject CursorObject;
        public bool AutoAlignToGround = true;
        public bool StrictVoxelPosition;
        /// <summary>
        /// Probability filter for processor edits, tested in CanModifyVoxel as a random value in
        /// [0, y] being at most x; the default 10 of 1000 lets roughly one voxel in a hundred
        /// through.
        /// </summary>
        public Vector2 RandomChance = new Vector2(10,1000);
        [NonSerialized]
        public int TypeId;
        public IBlockProcessor.ProcessorVoxelChangeType BlockModType;
        public IBlockProcessor ProcessorLayer;
        public string ProcessorName;
        public Material BrushMaterial;
        public KeyValuePair<string, int>[] Objects;

        /// <summary>
        /// Cache of the Objects keys, rebuilt when its length no longer matches Objects; it expects
        /// Objects to be assigned before the first read.
        /// </summary>
        string[] _ObjectsName;
        public int Selected;

        public string[] ObjectsName
        {
            get
            {
                if (_ObjectsName == null || Objects.Length != _ObjectsName.Length)
                {
                    _ObjectsName = new string[Objects.Length];
                    for (int i = 0; i < Objects.Length; i++)
                    {
                        _ObjectsName[i] = Objects[i].Key;
                    }
                }
                return _ObjectsName;
            }
        }
        /// <summary>
        /// Selected is an index into Objects and has to be within its bounds.
        /// </summary>
        public int GetTypeId()
        {
            return Objects[Selected].Value;
        }
    }
    public LayerMask ChunkLayer;
    public ClickMouseLook Look;
    public ModifyToolPreset[] Presets;
    private ModifyToolPreset CurrentPreset;
    VectorI3 LastPoint;
    /// <summary>
    /// Added on top of the largest cursor size for PROCESSOR_OBJECT brushes; changed with Shift
    /// plus the wheel.
    /// </summary>
    float ScaleOffset;
    /// <summary>
    /// Yaw in degrees, applied to processor edits and to the PROCESSOR_OBJECT cursor in
    /// GetCursorScale.
    /// </summary>
    float Rotation;
    /// <summary>
    /// Written by DrawPreset and read by the next OnGUI call to size the background box.
    /// </summary>
    float TotalHeight;
    /// <summary>
    /// Never resized, so its height stays 0 and the blocked strip in Update is 20 pixels tall.
    /// </summary>
    Rect ObjectsRect = new Rect();
    /// <summary>
    /// Toggled with F; when false, edits remove instead of adding.
    /// </summary>
    bool IsAdding = true;
    public bool CenterRaycast = true;
    int Radius 
    {
        // Largest of the three cursor sizes; e.g. 2, 3 and 1 give 3.
        get { return Mathf.Max(new int[] { CursorWidth, CursorHeight, CursorDepth }); }
    }
    /// <summary>
    /// At least 1 before the offset; e.g. sizes 0, 0, 0 with ScaleOffset 0.5 give 1.5.
    /// </summary>
    float Scale
    {
        get { return Mathf.Max(new int[] { CursorWidth, CursorHeight, CursorDepth, 1 }) + ScaleOffset; }
    }
    /// <summary>
    /// UpdatePresets runs first because it creates the plane brush cursor objects whose meshes
    /// SetCursorScale rebuilds.
    /// </summary>
    public override void OnInit()
    {
        UpdatePresets(Presets);
        if (Presets.Length > 0)
        {
            ActivePreset(Presets[0]);
        }
        SetCursorScale(1, 1, 1);
    }
    private void Update()
    {
        UpdateCursor();
        // Read once so every modifier branch below sees the same wheel value.
        float Scroll = Input.GetAxis("Mouse ScrollWheel");
        if (Input.GetKeyDown(KeyCode.F))
        {
            IsAdding = !IsAdding;
        }
        if (Look != null)
        {
            // For non-custom brushes, mouse look is active only while the right button is held,
            // leaving the left button for editing.
            if (CurrentPreset != null && (CurrentPreset.BrushType != BrushTypes.CUSTOM_OBJECT))
            {
                if (Look != null)
                {
                    if (TerrainEngine.InputManager.GetMouseButton(1))
                    {
                        Look.enabled = true;
                    }
                    else { Look.enabled = false; }
                }
            }
            else
            {
                Look.enabled = true;
            }
        }
        if (Scroll != 0)
        {
            if (Input.GetKey(KeyCode.LeftShift) && CurrentPreset != null)
            {
                if (CurrentPreset.BrushType == BrushTypes.PROCESSOR_OBJECT)
                {
                    ScaleOffset += Scroll;
                }
                else
                {
                    // The wheel value only gives a direction, so each notch changes the width by
                    // exactly 1.
                    SetCursorScale(CursorWidth + (Scroll > 0 ? 1 : -1), CursorHeight, CursorDepth);
                }
                // Re-applying the current preset refreshes the cursor object and shared tool
                // fields after the size change.
                ActivePreset(CurrentPreset);
            }
            else if (Input.GetKey(KeyCode.LeftAlt) && CurrentPreset != null)
            {
                SetCursorScale(CursorWidth, CursorHeight + (Scroll > 0 ? 1 : -1), CursorDepth);
                ActivePreset(CurrentPreset);
            }
            else if (Input.GetKey(KeyCode.LeftControl) && CurrentPreset != null)
            {
                // A wheel value of 0.1 turns 2 degrees; going past 360 snaps to 0 and below 0
                // snaps to 360, e.g. 350 plus 20 becomes 0.
                Rotation += Scroll * 20;
                if(Rotation>360)
                {
                    Rotation = 0;
                }else if(Rotation<0)
                {
                    Rotation = 360;
                }
                ActivePreset(CurrentPreset);
            }
            else
            {
                // Without a modifier key the wheel moves the cursor one unit nearer or farther.
                CursorDistance += (Scroll > 0 ? 1 : -1);
            }
        }
        if (Input.GetKeyDown(KeyCode.KeypadPlus))
        {
            ScaleUp();
        }
        else if (Input.GetKeyDown(KeyCode.KeypadMinus))
        {
            ScaleDown();
        }
        if (CurrentPreset != null && CurrentPreset.BrushType == BrushTypes.PROCESSOR_OBJECT)
        {
            if (CurrentPreset.Obj != null && CurrentPreset.CursorObject != null)
            {
                // The cursor is dropped when its name no longer matches Obj's, and ActivePreset
                // then builds a new one.
                if (CurrentPreset.CursorObject.name != CurrentPreset.Obj.name)
                {
                    Destroy(CurrentPreset.CursorObject);
                    CurrentPreset.CursorObject = null;
                    ActivePreset(CurrentPreset);
                }
            }
        }

        // GUI rects count y from the top while mousePosition counts from the bottom, so y is
        // flipped; with a 1080 pixel screen a mouse y of 1070 becomes 10, inside the 20 pixel
        // strip, and no edit happens.
        Rect ObjRect = new Rect(0, 0, Screen.width, ObjectsRect.height + 20);
        if (ObjRect.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
        {
            return;
        }
        if (CurrentPreset != null && !CurrentPreset.Enabled)
        {
            return;
        }
        if (TerrainEngine.InputManager.GetMouseButton(0))
        {
            if (CurrentPreset != null)
            {
                // OnKeyDown presets fire once per press; others fire every frame the button is
                // held.
                if (!CurrentPreset.OnKeyDown || (CurrentPreset.OnKeyDown && TerrainEngine.InputManager.GetMouseButtonDown(0)))
                {
                    ModifyPreset(CurrentPreset);
                }
            }
        }
        else if (TerrainEngine.InputManager.GetMouseButtonDown(2))
        {
            // Runs only on frames where the left button is up.
            RotatePreset(CurrentPreset);
        }
    }
    private void OnGUI()
    {
        // Nothing is drawn until the terrain manager has moved past STARTED.
        if (TerrainManager.Instance == null || TerrainManager.Instance.State <= TerrainManager.LoadingStates.STARTED)
        {
            return;
        }
        // Uses the height DrawPreset stored on the previous call, so the first frame's box has
        // height 0.
        GUI.Box(new Rect(25, 25, 210, TotalHeight), string.Empty);
        DrawPreset(ref TotalHeight, 30, 30, Presets);
    }

    public void UpdatePresets(ModifyToolPreset[] Presets)
    {
        foreach (ModifyToolPreset Preset in Presets)
        {
            // The clone is named like its source because Update and ActivePreset compare cursor
            // names to decide when to rebuild.
            if (Preset.Obj != null&&Preset.CursorObject==null)
            {
                Preset.CursorObject = Instantiate(Preset.Obj) as GameObject;
                Preset.CursorObject.name = Preset.Obj.name;
                Preset.CursorObject.SetActiveRecursively(false);
            }
            else if(Preset.Obj==null&& Preset.BrushType == BrushTypes.PLANE_BRUSH)
            {
                // A plane brush with no Obj gets an empty mesh here; SetCursorScale fills it with
                // vertices.
                Preset.CursorObject = new GameObject();
                Preset.CursorObject.name = "Brush";
                MeshFilter mf = Preset.CursorObject.AddComponent<MeshFilter>();
                MeshRenderer mr = Preset.CursorObject.AddComponent<MeshRenderer>();
                Mesh m = new Mesh();
                mf.sharedMesh = m;
                mr.sharedMaterial = Preset.BrushMaterial;
            }
            if (Preset.Layer != GroundLayers.VOXEL)
            {
                if (Preset.ProcessorLayer == null)
                {
                    Debug.LogWarning("No Processor Object in ProcessorLayer : " + Preset.ObjectName + ". Searching By ProcessorName...");
                    // Falls back to a lookup by ProcessorName; when that fails the preset is
                    // skipped and keeps its current TypeId and Objects.
                    Preset.ProcessorLayer = Manager.GetProcessor(Preset.ProcessorName);
                    if (Preset.ProcessorLayer == null)
                    {
                        Debug.LogError("Processor not found for Preset : " + Preset.ObjectName + ", Processor : " + Preset.ProcessorName);
                        continue;
                    }
                }
                if (Preset.ProcessorLayer.enabled)
                {
                    // A disabled processor yields an empty Objects list.
                    Preset.Objects = Preset.ProcessorLayer.GetDatas();
                }
                else
                {
                    Preset.Objects = new KeyValuePair<string, int>[] { };
                }
            }
            if (Preset.Layer == GroundLayers.VOXEL)
            {
                // TypeId becomes the id of the first block whose name matches ObjectName. With
                // no match, TypeId is left unchanged.
                for (int i = 0; i < BlocksId.Length; i++)
                {
                    if (BlockNames[i].text == Preset.ObjectName)
                    {
                        Preset.TypeId = BlocksId[i];
                        break;
                    }
                }
            }
            else
            {
                // With a null or empty ObjectName, TypeId is left unchanged.
                if(Preset.ObjectName!=null&& Preset.ObjectName.Length>0)
                {
                    Preset.TypeId = Preset.ProcessorLayer.GetDataIdByName(Preset.ObjectName);
                }
            }
        }
    }
    /// <summary>
    /// Each enabled preset takes one 20 pixel row; e.g. from y 30 with two enabled presets the
    /// three help labels end at 30 + 40 + 60 = 130, which becomes TotalHeight.
    /// </summary>
    public void DrawPreset(ref float TotalHeight, float x, float y, ModifyToolPreset[] Presets)
    {
        for (int i = 0; i < Presets.Length; i++)
        {
            if (!Presets[i].Enabled)
            {
                continue;
            }
            // The active preset is drawn blue; the color is reset to white after each row.
            if (System.Object.ReferenceEquals(CurrentPreset,Presets[i]))
            {
                GUI.color = Color.blue;
            }
            GUI.Label(new Rect(x, y, 100, 20), Presets[i].Key.ToString());
            // A preset activates on its button or on a GUI event whose key matches its Key.
            if (GUI.Button(new Rect(x + 100, y, 100, 20), Presets[i].Name) || Event.current.keyCode == Presets[i].Key)
            {
                ActivePreset(Presets[i]);
            }
            GUI.color = Color.white;

            y += 20;
        }
        GUI.Label(new Rect(x, y, 200, 20), "+ : Tool Size + 1"); y += 20;
        GUI.Label(new Rect(x, y, 200, 20), "- : Tool Size - 1"); y += 20;
        GUI.Label(new Rect(x, y, 200, 20), "Alt+Wheel : Tool Height"); y += 20;

        TotalHeight = y;
    }

    public void ModifyPreset(ModifyToolPreset Preset)
    {
        if (Preset == null)
        {
            return;
        }
        // Activating first makes the shared tool fields match this preset before the edit reads
        // them.
        ActivePreset(Preset);
        // Skips while IsFlushing reports true, such as while the flush started by ModifyProcessor
        // is still pending.
        if (IsFlushing())
        {
            return;
        }
        if(CurrentPreset.Layer == GroundLayers.VOXEL)
        {
            ModifyVoxel();
        }
        else
        {
            ModifyProcessor();
        }
    }
    /// <summary>
    /// The target comes from the cursor object's block and voxel when CursorTObject exists,
    /// otherwise from a raycast into a chunk.
    /// </summary>
    public void ModifyVoxel()
    {
        Vector3 Position = new Vector3();
        TerrainBlock Block = null;
        if (CursorTObject != null)
        {
            if(CursorTObject.CurrentBlock == null)
            {
                return;
            }
            Block = CursorTObject.CurrentBlock;
            if (Block == null)
            { return; }
            Position = GetCursorVoxel();
        }
        else
        {
            TerrainChunkScript Chunk = Raycast(CenterRaycast, ref Position);
            if (Chunk == null || !Chunk.ChunkRef.IsValid(ref Block))
            {
                return;
            }
        }
        // The tool size follows the largest cursor dimension.
        ToolSize = Radius;
        // In remove mode the modification is swapped for one call: ADD and REMOVE swap,
        // SET_TYPE_ADD becomes REMOVE, SET_TYPE_REMOVE becomes SET_TYPE_ADD, and SET_TYPE writes
        // type 0.
        if (!IsAdding)
        {
            if (ModType == VoxelModificationType.ADD_VOLUME)
            {
                ModType = VoxelModificationType.REMOVE_VOLUME;
            }
            else if (ModType == VoxelModificationType.REMOVE_VOLUME)
            {
                ModType = VoxelModificationType.ADD_VOLUME;
            }
            else if (ModType == VoxelModificationType.SET_TYPE_ADD_VOLUME)
            {
                ModType = VoxelModificationType.REMOVE_VOLUME;
            }
            else if (ModType == VoxelModificationType.SET_TYPE_REMOVE_VOLUME)
            {
                ModType = VoxelModificationType.SET_TYPE_ADD_VOLUME;
            }
            else if (ModType == VoxelModificationType.SET_TYPE)
            {
                ToolType = 0;
            }
        }
        Modify(Block, Position, Vector3.zero, CursorWidth, CursorHeight, CursorDepth, false);
        // Restoring both fields from the preset keeps the remove-mode swap from leaking into the
        // next edit.
        ToolType = CurrentPreset.TypeId;
        ModType = CurrentPreset.ModType;
    }
    /// <summary>
    /// Expects CursorTObject to be set, as it is read without a null test.
    /// </summary>
    public void ModifyProcessor()
    {
        if(IsFlushing())
        {
            return;
        }
        TerrainBlock Block = CursorTObject.CurrentBlock;
        if (Block == null)
        {
            return;
        }
        VectorI3 Position = CursorTObject.LocalVoxel;
        // A y of -1 means no voxel under the cursor; repeating the last voxel is skipped so
        // holding the button does not edit the same point every frame.
        if (Position.y == -1 || LastPoint == Position)
        {
            return;
        }
        LastPoint = Position;
        if(!IsAdding)
        {
            // Type 0 is written in remove mode; it is restored from the preset after the edit.
            ToolType = 0;
        }
        if (CurrentPreset.BrushType == BrushTypes.PROCESSOR_OBJECT)
        {
            // Single point placement scaled by Scale and turned by Rotation; CanModifyVoxel is
            // passed as the per-voxel filter.
            CurrentPreset.ProcessorLayer.ModifyPoint(Block, Position.x, Position.y, Position.z, ToolType, Rotation,Scale, false, CurrentPreset.BlockModType, false, CanModifyVoxel);
        }
        else
        {
            if (Sphere)
            {
                // CursorWidth serves as the sphere radius.
                CurrentPreset.ProcessorLayer.ModifySphere(Block, Position.x, Position.y, Position.z, CursorWidth, ToolType, Rotation, Scale, true, CurrentPreset.BlockModType, CanModifyVoxel);
            }
            else
            {
                // With AutoAlignToGround the height is 0, since CanModifyVoxel moves each voxel
                // onto the ground anyway.
                CurrentPreset.ProcessorLayer.ModifyCube(Block, Position.x, Position.y, Position.z, CursorWidth, CurrentPreset.AutoAlignToGround ? 0 : CursorHeight, CursorDepth, ToolType, Rotation, Scale, true, CurrentPreset.BlockModType, CanModifyVoxel);
            }
        }
        ToolType = CurrentPreset.TypeId;
        // The returned action is kept so IsFlushing can hold back further edits until it
        // completes.
        FlushAction = CurrentPreset.ProcessorLayer.Flush(ActionProcessor.Instance.UnityThread);
    }

    /// <summary>
    /// Per-voxel filter called by the processor; it may move y and Block by reference to the ground
    /// surface and returns false to skip the voxel.
    /// </summary>
    public bool CanModifyVoxel(ref TerrainBlock Block,ref int x, ref int y, ref int z)
    {
        if (CurrentPreset.AutoAlignToGround)
        {
            byte LowOrUpper = 0;
            ITerrainBlock outb = null;
            // Snaps y to the nearest lower or upper surface height and takes the block that holds
            // it; -1 or no block means there is no ground.
            y = (int)Block.GetLowerOrUpperHeight(ref outb, x, y, z, ref LowOrUpper, null).x;
            Block = outb as TerrainBlock;
            if (y == -1||Block==null)
            {
                return false;
            }
        }
        // PROCESSOR_OBJECT always passes; other brushes pass at random, e.g. RandomChance (10,
        // 1000) accepts a draw of 7 and rejects 500.
        if (CurrentPreset.BrushType == BrushTypes.PROCESSOR_OBJECT || UnityEngine.Random.Range(0, CurrentPreset.RandomChance.y) <= CurrentPreset.RandomChance.x)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Updates the cursor again after Update has applied scale and preset changes for this frame.
    /// </summary>
    void LateUpdate()
    {
        UpdateCursor();
    }

    /// <summary>
    /// Swaps width and depth to turn the box a quarter turn; e.g. 3, 2, 1 becomes 1, 2, 3.
    /// </summary>
    public void RotatePreset(ModifyToolPreset Preset)
    {
        if(Preset==null)
        {
            return;
        }
        SetCursorScale(CursorDepth, CursorHeight, CursorWidth);
        ActivePreset(Preset);
    }
    /// <summary>
    /// Switching to a different preset first hides the previous one's cursor; a null argument only
    /// does that.
    /// </summary>
    public void ActivePreset(ModifyToolPreset Preset)
    {
        if (!System.Object.ReferenceEquals(CurrentPreset, Preset))
        {
            DisablePreset(CurrentPreset);
        }
        if (Preset == null)
        {
            return;
        }
        CurrentPreset = Preset;
        ToolVolume = Preset.Volume;
        ToolType = Preset.TypeId;
        Sphere = Preset.Sphere;
        OnKeyDown = Preset.OnKeyDown;
        ModType = Preset.ModType;
        // For processor object brushes the cursor comes from the processor for the current TypeId
        // and is replaced when its name differs.
        if (CurrentPreset.BrushType == BrushTypes.PROCESSOR_OBJECT)
        {
            if (CurrentPreset.Layer == GroundLayers.PROCESSOR)
            {
                GameObject Cursor = CurrentPreset.ProcessorLayer.GetCursor(CurrentPreset.TypeId);
                if (Cursor != null)
                {
                    if (CurrentPreset.CursorObject == null || CurrentPreset.CursorObject.name != Cursor.name)
                    {
                        if (CurrentPreset.CursorObject != null)
                        {
                            Destroy(CurrentPreset.CursorObject);
                        }
                        CurrentPreset.CursorObject = Instantiate(Cursor) as GameObject;
                        CurrentPreset.CursorObject.name = Cursor.name;
                        CursorObject = CurrentPreset.CursorObject;
                    }
                }
            }
        }
        // Assigned again for every preset so the cursor follows the preset even when no processor
        // cursor was built.
        CursorObject = Preset.CursorObject;
        CusorStrictVoxelPosition = CurrentPreset.StrictVoxelPosition;
        if (CursorObject != null)
        {
            CursorObject.SetActiveRecursively(true);
        }
        UpdateCursor();
    }
    /// <summary>
    /// Clears the base cursor references and hides this preset's cursor object.
    /// </summary>
    public void DisablePreset(ModifyToolPreset Preset)
    {
        if (Preset == null)
        {
            return;
        }
        CursorObject = null;
        CursorTObject = null;
        if (Preset.CursorObject != null)
        {
            Preset.CursorObject.SetActiveRecursively(false);
        }
    }
    public override void UpdateCursor()
    {
        // Without a preset or TObject the base update is skipped.
        if (CurrentPreset == null || TObject == null)
        {
            return;
        }
        base.UpdateCursor();
    }
    public void ScaleUp()
    {
        SetCursorScale(CursorWidth + 1, CursorHeight + 1, CursorDepth + 1);
    }
    public void ScaleDown()
    {
        SetCursorScale(CursorWidth - 1, CursorHeight - 1, CursorDepth - 1);
    }

    /// <summary>
    /// After the base stores the new size, every plane brush mesh is rebuilt at twice the width and
    /// depth, at least 1 each; e.g. width 3 and depth 0 give a 6 by 2 plane.
    /// </summary>
    public override void SetCursorScale(int Width, int Height, int Depth)
    {
        base.SetCursorScale(Width, Height, Depth);
        foreach (ModifyToolPreset Preset in Presets)
        {
            if (Preset.BrushType == BrushTypes.PLANE_BRUSH)
            {
                // Requires each plane brush preset to have a CursorObject with a MeshFilter.
                Mesh M = Preset.CursorObject.GetComponent<MeshFilter>().sharedMesh;
                MeshUtils.CreatePlane(M, Mathf.Max(CursorWidth, 1) * 2, Mathf.Max(CursorDepth, 1) * 2, MeshUtils.Orientation.Horizontal, MeshUtils.AnchorPoint.Center);
            }
        }
    }
    public override Vector3 GetCursorPosition()
    {
        Vector3 Position = new Vector3();
        if(CurrentPreset.BrushType != BrushTypes.CUSTOM_OBJECT)
        {
            // Returns the origin, the tool's own position or the cursor's last position when no
            // target can be found.
            if (TObject.CurrentBlock == null || CursorTObject == null)
            { return Position; }
            if (CursorTObject.CurrentBlock == null)
            { return transform.position; }

            // Casts from the screen center or the mouse up to 200 units, hitting only ChunkLayer.
            Ray r = GetComponent<Camera>().ScreenPointToRay(CenterRaycast ? new Vector3(Screen.width / 2, Screen.height / 2, 0) : Input.mousePosition);
            RaycastHit Out = new RaycastHit();
            if(Physics.Raycast(r,out Out,200,ChunkLayer.value))
            {
                 Position = Out.point;
            }
            else
            {
                return CursorObject.transform.position;
            }
            if(CurrentPreset.BrushType == BrushTypes.PLANE_BRUSH)
            {
                // The plane is centered at terrain height and each vertex is lifted to the terrain
                // under it, 0.5 above it; e.g. center 10 and vertex ground 12 give a local y of
                // 2.5.
                Position.y = CursorTObject.CurrentBlock.GetHeight(Position, 0).y;
                Mesh M = CursorObject.GetComponent<MeshFilter>().sharedMesh;
                Vector3[] verts = M.vertices;
                float Height = 0;
                for (int i = 0; i < verts.Length; i++)
                {
                    Height = CursorTObject.CurrentBlock.GetHeight(Position.x + verts[i].x, Position.y, Position.z + verts[i].z, 0).y;
                    // A height of -1 means no terrain there, so that vertex keeps its previous y.
                    if (Height == -1)
                    {
                        continue;
                    }
                    verts[i].y = Height - Position.y+0.5f;
                }
                M.vertices = verts;
            }
        }
        else
        {
            return base.GetCursorPosition();
        }
        return Position;
    }
    public override Vector3 GetCursorScale()
    {
        // The plane's size is already in its mesh, so it is not scaled.
        if (CurrentPreset.BrushType == BrushTypes.PLANE_BRUSH)
        {
            return new Vector3(1, 1, 1);
        }
        else if (CurrentPreset.BrushType == BrushTypes.PROCESSOR_OBJECT)
        {
            if (CursorObject != null)
            {
                // Rotation is applied here so the cursor shows the yaw that processor edits will
                // use.
                CursorObject.transform.rotation = Quaternion.Euler(0, Rotation, 0);
            }
            return new Vector3(Scale, Scale, Scale);
        }
        else
        {
            return base.GetCursorScale();
        }
    }
}
namespace TerrainEngine
{
    /// <summary>
    /// Moves the camera object by setting its rigidbody velocity each frame, relative to its yaw.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public class MoveControl : MonoBehaviour
    {
        public Camera CurrentCam;
        public Transform CTransform;
        public Rigidbody CRigidbody;
        private Vector3 _velocity = Vector3.zero;
        public float Power = 5f;
        public float ShiftPower = 2f;
        public bool DisableCursor = true;
        // Use this for initialization
        void Start()
        {
            if (DisableCursor)
            {
                Cursor.visible = false;
                // Hides and locks the cursor, and Update repeats this every frame.
                Cursor.lockState = CursorLockMode.Locked;
            }
            CurrentCam = GetComponent<Camera>();
            CTransform = transform;
            CRigidbody = CTransform.GetComponent<Rigidbody>();
        }

        // Update is called once per frame
        void Update()
        {
            if (DisableCursor)
            {
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
            }
            Vector3 MDirection = Vector3.zero;
            MDirection.x = InputManager.GetAxis("Horizontal");
            MDirection.z = InputManager.GetAxis("Vertical");
            // Q rises and Z descends, and Space adds a further 1 upward.
            MDirection.y = (Input.GetKey(KeyCode.Q) ? 1 : Input.GetKey(KeyCode.Z) ? -1 : 0);
            if (Input.GetKey(KeyCode.Space))
            {
                MDirection.y += 1;
            }
            if (gameObject.GetComponent<Rigidbody>().useGravity)
            {
                // With gravity on, a downward term is added, e.g. -9.81 times 0.05 gives about
                // -0.49.
                MDirection.y += Physics.gravity.y * 0.05f;
            }
            // On an orthographic camera the vertical axis zooms instead of moving forward.
            if (CurrentCam != null && CurrentCam.orthographic && MDirection.z != 0)
            {
                CurrentCam.orthographicSize -= MDirection.z * 0.1f;
                MDirection.z = 0;
            }

            float CPower = Power;
            if (Input.GetKey(KeyCode.LeftShift))
            {
                CPower *= ShiftPower;
            }
            if (MDirection.x != 0)
            {
                // Only the sign of the axis is kept, so partial input moves at full power.
                MDirection.x = Mathf.Sign(MDirection.x) * CPower;
            }
            if (MDirection.z != 0)
            {
                MDirection.z = Mathf.Sign(MDirection.z) * CPower;
            }
            MDirection.y *= CPower;
            float Angle = CTransform.localRotation.eulerAngles.y;
            // Adding 90 degrees to the yaw makes a yaw of 0 give cos 0 and sin 1, so x input maps
            // to world x and z input to world z.
            Angle = Angle * Mathf.Deg2Rad + Mathf.PI * 0.5f;
            Vector3 Cdirection = Vector3.zero;
            Cdirection.x = -Mathf.Cos(Angle) * MDirection.z + Mathf.Sin(Angle) * MDirection.x;
            Cdirection.y = MDirection.y;
            Cdirection.z = Mathf.Sin(Angle) * MDirection.z + Mathf.Cos(Angle) * MDirection.x;
            // CPower is applied again here, and halving each frame makes velocity converge on the
            // target; with Power 5 a held forward key gives 25 per step and velocity settles at
            // 25.
            _velocity += Cdirection * CPower;
            _velocity *= 0.5f;
            CRigidbody.velocity = _velocity;
        }
    }
}

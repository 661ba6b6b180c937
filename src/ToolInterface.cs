/*
 * Runs an in-game voxel construction editor and passes the actual edits to ToolSystem components.
 * OnGUI draws the type and texture pickers and the load and save controls, and marks when the
 * cursor is over them. FixedUpdate casts a ray from the cursor, snaps the hit to the voxel grid
 * and resolves the chunk and its CKDatas. Update chooses the tool from its input rules, switches
 * tools, flushes pending modifications and drives the current tool. Tools read shared state from
 * here and publish a voxel grid in Temp, which ApplyMesh turns into the preview mesh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

using Random = UnityEngine.Random;
using TerrainEngine;
using TerrainEngine.ConstructionKit;
using UnityEngine.SceneManagement;

public class ToolInterface : MonoBehaviour
{
    public CKChunkProcessor Manager;
    public int TypeId;
    public int TextureId;
    public int Rotation;
    [HideInInspector]
    public GameObject PreviewObject;
    public Material TransparentMaterial;
    public LayerMask Layer;

    public string SaveName = "NewMap";
    private string[] _VoxelNames;
    private GUIContent[] _VoxelTextures;
    private List<string> Files = new List<string>();
    /// <summary>
    /// -1 means no file is picked, so the load window shows the file list.
    /// </summary>
    private int Selected = -1;
    private bool LoadWindow;
    private String[] StrFiles;

    public ActiveDisableContainer OnEnableEvent;
    public ActiveDisableContainer OnDisableEvent;

    public Camera CurrentCam;

    public List<ToolSystem> Systems;
    public ToolSystem DefaultTool;
    public ToolSystem CurrentSystem;
    public ToolSystem LastSystem;
    public ToolSystem LastGUISelected;

    //Temporary Mesh
    private TempMesh TMesh = new TempMesh();

    public Vector3 point;
    public Vector3 pointOffset;

    //Selection
    public TerrainChunkRef ChunkRef;
    public CKDatas Datas;

    //Temporary datas
    public TempVoxel[][][] Temp;

    public bool IsDragging;
    public Vector3 StartDragPosition;

    /// <summary>
    /// ToolSystem.Preview sets this when it defers the rebuild. Update consumes it once and calls
    /// ApplyMesh.
    /// </summary>
    public bool MustApplyMesh;

    public float Scale { get { return TerrainManager.Instance.Informations.Scale; } }

    public GameObject HelpGUI;

    string[] VoxelNames
    {
        get
        {
            // Rebuilt only when missing or when the voxel count changes, so a rename that keeps
            // the count is not picked up.
            if(_VoxelNames == null || _VoxelNames.Length != Manager.Voxels.Length)
            {
                _VoxelNames = new string[Manager.Voxels.Length];
                for (int i = 0; i < _VoxelNames.Length; i++)
                {
                    _VoxelNames[i] = Manager.Voxels[i].Name;
                }
            }
            return _VoxelNames;
        }
    }

    GUIContent[] VoxelTextures
    {
        get
        {
            if(_VoxelTextures == null || _VoxelTextures.Length != Manager.Textures.Length)
            {
                _VoxelTextures = new GUIContent[Manager.Textures.Length];
                for (int i = 0; i < _VoxelTextures.Length; i++)
                {
                    _VoxelTextures[i] = new GUIContent(Manager.Textures[i].Top);
                }
            }
            return _VoxelTextures;
        }
    }


    /// <summary>
    /// Half a voxel on each axis: with Scale 1 it is (0.5, 0.5, 0.5).
    /// </summary>
    public Vector3 ScaleOffset { get { return new Vector3(Scale, Scale, Scale) * 0.5f; } }

    public TerrainBlock Block
    {
        get
        {
            TerrainBlock _Block = null;
            // Returns whatever block ChunkRef.IsValid writes into the ref argument, or null if it
            // writes none. WorldPosition and GetWorldPosition rely on this.
            ChunkRef.IsValid(ref _Block);
            return _Block;
        }
    }

    public Vector3 WorldPosition { get { return TerrainChunk.GetWorldPosition(Block, ChunkRef.ChunkId); } }

    // Use this for initialization
    void Start()
    {
        if (CurrentCam == null)
        {
            CurrentCam = Camera.main;
        }

        // Builds the preview object, then collects tools. Child ToolSystem components are taken
        // only when none are set in the inspector, and DefaultTool is added if not listed. Each
        // tool gets Interface before Init, so Init can already use it.
        PreviewObject = new GameObject();
        PreviewObject.AddComponent<MeshFilter>().sharedMesh = new Mesh();
        PreviewObject.AddComponent<MeshRenderer>();

        if (Manager == null)
        {
            Manager = FindObjectOfType(typeof(CKChunkProcessor)) as CKChunkProcessor;
        }
        if (Systems == null)
        {
            Systems = new List<ToolSystem>();
        }

        if (Systems.Count == 0)
        {
            Systems.AddRange(gameObject.GetComponentsInChildren<ToolSystem>());
        }
        if (DefaultTool != null && !Systems.Contains(DefaultTool))
        {
            Systems.Add(DefaultTool);
        }
        foreach (ToolSystem ToolSystem in Systems)
        {
            ToolSystem.Interface = this;
            ToolSystem.Init();
        }
        LastGUISelected = DefaultTool;
    }

    void OnEnable()
    {
        if(OnEnableEvent != null)
        {
            OnEnableEvent.Call();
        }
    }

    void OnDisable()
    {
        if (OnDisableEvent != null)
        {
            OnDisableEvent.Call();
        }
    }

    public Vector3 GetWorldPosition(Vector3 Position)
    {
        Vector3 _Position = Block.GetVoxelFromWorldPosition(Position, false);
        _Position = Block.GetWorldVoxel(_Position) * Scale;

        return _Position;
    }

    public void CheckMouse(params Rect[] Values)
    {
        // Input's mouse y grows upward while GUI rects grow downward, hence the flip. The flag is
        // only ever set here; OnGUI clears it at the start of each pass.
        Vector2 Position = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
        foreach (Rect Value in Values)
        {
            if (Value.Contains(Position))
            {
                MouseIsOnGUI = true;
                return;
            }
        }
    }

    /// <summary>
    /// Written in OnGUI, which Unity runs after Update, so FixedUpdate and Update read the value
    /// left by the previous GUI pass.
    /// </summary>
    public bool MouseIsOnGUI;
    void OnGUI()
    {
        if (Manager == null) return;
        if (!DebugGUIProcessor.DrawGUI) return;
        if (!Manager.IsLoaded) return;

        if (CurrentCam == null)
        {
            CurrentCam = Camera.main;
        }
        if (CurrentCam == null)
        {
            return;
        }

        MouseIsOnGUI = false;
        Rect LoadButton = new Rect(Screen.width - 200, 30, 100, 20);
        Rect DialogWindow = new Rect(Screen.width / 2 - 200, Screen.height / 2 - 250, 400, 500);
        Rect SaveInput = new Rect((Screen.width - 400), 30, 200, 20);
        Rect SaveButton = new Rect((Screen.width - 100), 30, 100, 20);
        Rect TypeSelector = new Rect(0, Screen.height - 80, Screen.width, 80);
        Rect TextureSelector = new Rect(Screen.width - 80, 50, 80, Screen.height - 20);
        Rect ToolBar = new Rect(0, 30, 60, Screen.height);
        Rect Footer = new Rect(0, 30, Screen.width, 60);

        // The load dialog is added to this check only while it is open, inside the branch below.
        CheckMouse(Footer, TypeSelector, TextureSelector, ToolBar);
        GUI.backgroundColor = Color.white;
        GUI.color = Color.white;

        // Both setters return early on an unchanged value, so running them every GUI pass notifies
        // tools only on a real change.
        SetTexture(GUI.SelectionGrid(TextureSelector, TextureId, VoxelTextures, 2));
        // Half as many columns as voxels gives two rows: 10 voxels make 5 columns.
        SetType(GUI.SelectionGrid(TypeSelector, TypeId, VoxelNames, VoxelNames.Length / 2));

        if (GUI.Button(LoadButton, "Load"))
        {
            // Snapshot of Files taken when the window is toggled. The list drawn below uses this
            // copy.
            StrFiles = Files.ToArray();
            LoadWindow = !LoadWindow;
        }
        else if (LoadWindow)
        {
            // Because of the else, the dialog is not drawn in the frame the Load button is
            // clicked.
            GUI.Box(DialogWindow, "Load Menu");
            CheckMouse(DialogWindow);
            if (Selected == -1)
            {
                // The grid is 20 pixels tall per file plus 20. Picking an entry leaves -1, which
                // swaps the list for a single button on the next pass.
                Selected = GUI.SelectionGrid(new Rect(Screen.width / 2 - 190, Screen.height / 2 - 230, 380, StrFiles.Length * 20 + 20), Selected, StrFiles, 1);
            }
            else
            {
                if (GUI.Button(new Rect(Screen.width / 2 - 190, Screen.height / 2 - 200, 380, 20), "Load as Object"))
                {
                    // Resetting to -1 and closing means the dialog shows the file list again when
                    // it is next opened.
                    Selected = -1;
                    LoadWindow = false;
                }
            }
        }
        SaveName = GUI.TextField(SaveInput, SaveName);
        if (GUI.Button(SaveButton, "Save"))
        {
            if (TerrainManager.Instance.Server != null)
            {
                TerrainManager.Instance.Server.SaveAll();
            }
        }
    }

    /// <summary>
    /// Shifts down by a quarter voxel before dividing, so a hit lying on a voxel boundary falls
    /// into the lower cell. With Scale 1, P = 3.0 gives 2.75, which becomes 2. It floors, so
    /// P = -0.5 gives -1.
    /// </summary>
    public int GetVoxelPoint(float P)
    {
        return Mathf.FloorToInt((P - Scale * 0.25f) / Scale);
    }

    public float GetWorldPoint(int P)
    {
        // Inverse of the division in GetVoxelPoint: cell 3 with Scale 0.5 gives 1.5.
        return P * Scale;
    }

    void FixedUpdate()
    {
        // Skipped while the cursor is over the GUI, which leaves point, ChunkRef and Datas as they
        // were.
        if (MouseIsOnGUI)
        {
            return;
        }

        // A camera set in the inspector is kept; Camera.main is taken only when none is set.
        if (CurrentCam == null)
        {
            CurrentCam = Camera.main;
        }
        if (CurrentCam == null)
        {
            return;
        }

        Ray ray = CurrentCam.ScreenPointToRay(Input.mousePosition);
        RaycastHit info;
        Vector3 normal = new Vector3();
        point = new Vector3();

        // Rays reach 500 units and hit only colliders on Layer.
        if (Physics.Raycast(ray, out info, 500, Layer))
        {
            normal = info.normal;
            point = info.point;
            point.x = GetVoxelPoint(point.x);
            point.y = GetVoxelPoint(point.y);
            point.z = GetVoxelPoint(point.z);

            // Outside replace mode, a hit on a face whose normal is positive is pushed one cell
            // along that axis. With Scale 1 and a voxel spanning x 2 to 3, a hit on its +x face at
            // 3.0 snaps to 2 and moves to 3. A hit on its -x face at 2.0 already snaps to 1, so
            // negative normals need no shift.
            if (CurrentSystem != null && CurrentSystem.IsReplaceMode())
            {
                // Makes the preview 1% larger than its built size, so its faces sit just outside
                // those of voxels at the same place.
                PreviewObject.transform.localScale = new Vector3(1.01f, 1.01f, 1.01f);
            }
            else
            {
                //I had to increment the position by 1 to avoid problems with the free insert tool.
                if (normal.x > 0)
                {
                    point.x += 1;
                }
                if (normal.y > 0)
                {
                    point.y += 1;
                }
                if (normal.z > 0)
                {
                    point.z += 1;
                }

                PreviewObject.transform.localScale = new Vector3(1f, 1f, 1f);
            }

            // The int casts are exact, since GetVoxelPoint returned whole numbers, possibly
            // shifted by 1.
            point.x = GetWorldPoint((int)point.x);
            point.y = GetWorldPoint((int)point.y);
            point.z = GetWorldPoint((int)point.z);

            VectorI3 ChunkPosition = TerrainManager.Instance.Informations.GetChunkGlobalPosition(point);
            VectorI3 BlockPosition = TerrainManager.Instance.Informations.GetBlockFromWorldPosition(point);

            // This local Block hides the Block property. A missing block leaves _ChunkRef as a
            // new, unfilled reference.
            TerrainBlock Block = TerrainManager.Instance.Container.GetBlock(BlockPosition) as TerrainBlock;
            TerrainChunkRef _ChunkRef = new TerrainChunkRef();
            if (Block != null)
            {
                Block.GetChunkFromGlobalPosition(ChunkPosition, ref _ChunkRef);
            }
            // ChunkRef is replaced on every hit. Datas is read only when the reference is valid
            // and is set to null otherwise.
            ChunkRef = _ChunkRef;
            if (_ChunkRef.IsValid())
            {
                Datas = Block.Voxels.GetCustomData<CKDatas>(Manager.InternalDataName);
            }
            else
            {
                Datas = null;
            }

            // Each tool gets EnableRaycast once, on the first hit after it becomes current.
            // LastSystem records this, and Update uses it to hold back drag tracking until then.
            if (LastSystem != CurrentSystem && CurrentSystem != null)
            {
                LastSystem = CurrentSystem;
                LastSystem.EnableRaycast();
            }
        }
        else
        {
            // A miss clears ChunkRef, which hides the preview and stops tool updates in Update.
            // point stays at the zero vector and Datas keeps its last value.
            ChunkRef = TerrainChunkRef.Null;
        }
    }

    void Update()
    {
        if (Manager == null || !Manager.IsLoaded) return;

        // A deferred preview is rebuilt first, even on frames where the cursor is over the GUI.
        if (MustApplyMesh)
        {
            MustApplyMesh = false;
            ApplyMesh();
        }

        // Scrolling steps through voxel types unless LeftShift is held, and it also works over the
        // GUI. SetType clamps at both ends.
        if (!Input.GetKey(KeyCode.LeftShift))
        {
            if (Input.GetAxis("Mouse ScrollWheel") > 0)
            {
                SetType(TypeId + 1);
            }
            else
            if (Input.GetAxis("Mouse ScrollWheel") < 0)
            {
                SetType(TypeId - 1);
            }
        }

        if (MouseIsOnGUI)
        {
            return;
        }

        // Starts from the last GUI-picked tool. The first tool in Systems whose input rule holds
        // overrides it, so list order sets priority.
        ToolSystem System = LastGUISelected;

        bool _CanPreview = false;
        foreach (ToolSystem ToolSystem in Systems)
        {
            if (ToolSystem.IsActiveTool())
            {
                System = ToolSystem;
                break;
            }
        }

        // Escape, or having no candidate, returns to DefaultTool and forgets the GUI pick.
        if (Input.GetKey(KeyCode.Escape) || System == null)
        {
            LastGUISelected = null;
            System = DefaultTool;
        }

        if (CurrentSystem != null && CurrentSystem != System)
        {
            CurrentSystem.DisableTool();
        }

        // UpdateDrag runs while CurrentSystem still holds the outgoing tool, so that tool gets
        // OnEndDrag for any open drag before the new one is enabled.
        if (CurrentSystem != System)
        {
            UpdateDrag(true);
            CurrentSystem = System;
            System.EnableTool();
            _CanPreview = true;
        }

        // Drag is tracked only on frames without a switch, and only after FixedUpdate has given
        // the current tool its EnableRaycast.
        if (!_CanPreview && LastSystem == CurrentSystem)
        {
            UpdateDrag(false);
        }

        // The preview is shown only while the cursor is over a valid chunk. Comparing first avoids
        // calling SetActive every frame.
        if (PreviewObject.activeInHierarchy != ChunkRef.IsValid())
        {
            PreviewObject.SetActive(ChunkRef.IsValid());
        }

        // Pending modifications are flushed every frame before the chunk check, so they go out
        // even when the cursor is over nothing.
        if (Manager._Modifications.Count != 0)
        {
            Manager.Flush(Manager._Modifications, true, true);
        }

        if (!ChunkRef.IsValid())
        {
            return;
        }

        // R steps the rotation 0, 1, 2, 3 and back to 0.
        if (Input.GetKeyDown(KeyCode.R))
        {
            SetRotation(Rotation + 1);
        }

        if (CurrentSystem != null)
        {
            CurrentSystem.InterfaceUpdate();
        }
        // On the frame of a switch, the new tool's preview is built at once, after its
        // InterfaceUpdate.
        if (_CanPreview)
        {
            CurrentSystem.Preview(true);
        }
    }

    public VectorI3 GetVoxelFromWorldPosition(Vector3 WorldPosition, TerrainBlock Block, int ChunkId)
    {
        // Subtracts the chunk origin and divides by the voxel size: world x 5, with a chunk at x 4
        // and Scale 0.5, gives 2 before the VectorI3 conversion.
        return (VectorI3)((WorldPosition - Block.GetChunkWorldPosition(ChunkId)) / TerrainManager.Instance.Informations.Scale);
    }

    public void SetType(int Value)
    {
        // Compared before clamping, so an out-of-range value still notifies. With 5 voxels and
        // TypeId 4, scrolling up passes 5, which clamps back to 4 and calls OnSelectType(4) again.
        if (TypeId == Value)
        {
            return;
        }
        TypeId = Value;
        if (TypeId < 0)
        {
            TypeId = 0;
        }
        else if (TypeId >= Manager.Voxels.Length)
        {
            TypeId = Manager.Voxels.Length - 1;
        }
        foreach(ToolSystem ToolSystem in Systems)
        {
            ToolSystem.OnSelectType(TypeId);
        }
    }

    public void SetTexture(int Value)
    {
        if (TextureId == Value)
        {
            return;
        }
        // Unlike SetType, there is no clamp; the value is stored and forwarded as given.
        TextureId = Value;
        foreach (ToolSystem ToolSystem in Systems)
        {
            ToolSystem.OnSelectTexture(Value);
        }
    }

    public void SetRotation(int Value)
    {
        if (Rotation == Value)
        {
            return;
        }

        Rotation = Value;
        // Any value above 3 becomes 0 and any below 0 becomes 3, so 4 gives 0 and -1 gives 3.
        if (Rotation > 3)
        {
            Rotation = 0;
        }
        else if (Rotation < 0)
        {
            Rotation = 3;
        }
        foreach (ToolSystem ToolSystem in Systems)
        {
            ToolSystem.OnRotateObject(Rotation);
        }
    }
   
    public void ApplyMesh()
    {
        // Temp is published by a tool's Preview; until then there is nothing to build.
        if (Temp == null)
        {
            return;
        }

        TMesh.Clear();
        TempMeshArray MeshArray = new TempMeshArray();

        // Temp carries a one-cell border on every side, so the inner size is each length minus 2:
        // a 5 by 3 by 5 grid meshes 3 by 1 by 3 voxels.
        CKChunkProcessor.GenerateMesh(Manager, Temp, TMesh, ref MeshArray,
            Temp.GetLength(0) - 2, Temp[0].GetLength(0) - 2, Temp[0][0].GetLength(0) - 2,
            0, 0, 0, TerrainManager.Instance.Informations.Scale);

        TMesh.RecalculateTangents();
        MeshRenderer Rend = PreviewObject.GetComponent<MeshRenderer>();
        MeshFilter Filter = PreviewObject.GetComponent<MeshFilter>();

        if (Filter.sharedMesh == null)
        {
            Filter.sharedMesh = new Mesh();
        }

        // Clearing first drops the old indices, so a shorter vertex array cannot leave triangles
        // pointing past its end.
        Filter.sharedMesh.Clear();
        Filter.sharedMesh.vertices = TMesh.Vertices.ToArray();

        // One submesh per material, in the order later given to sharedMaterials, so submesh i
        // renders with material i.
        Filter.sharedMesh.subMeshCount = MeshArray.Materials.Length;

        for (int Index = 0; Index < MeshArray.Materials.Length; Index++)
        {
            Filter.sharedMesh.SetIndices(MeshArray.Indices[Index], MeshTopology.Triangles, Index);
        }

        Filter.sharedMesh.uv = TMesh.Uvs.ToArray();
        Filter.sharedMesh.normals = TMesh.Normals.ToArray();
        Filter.sharedMesh.tangents = TMesh.Tangents.ToArray();

        Rend.sharedMaterials = MeshArray.Materials;
    }

    public void ApplyObjectData(ObjectDatas Data)
    {
        foreach (ToolSystem ToolSystem in Systems)
        {
            ToolSystem.OnObjectLoaded(Data);
        }
    }

    public void UpdateDrag(bool ForceEnd)
    {
        // Holding the left button starts a drag once and records point as its start. IsDragging is
        // set even without a valid chunk: OnStartDrag is then skipped, but OnEndDrag still fires
        // on release.
        if (Input.GetMouseButton(0) && !ForceEnd)
        {
            if (!IsDragging)
            {
                IsDragging = true;
                StartDragPosition = point;
                if (CurrentSystem != null && ChunkRef.IsValid())
                {
                    CurrentSystem.OnStartDrag();
                }
            }
        }
        else
        {
            // Releasing the button, or ForceEnd, ends an open drag and resets the start to the
            // zero vector.
            if (IsDragging)
            {
                IsDragging = false;
                if (CurrentSystem != null)
                {
                    CurrentSystem.OnEndDrag();
                }
                StartDragPosition = new Vector3();
            }
        }
    }

    public void ClearAll()
    {

    }
}

using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

/// <summary>
/// Base of the voxel editing tools. It tracks the object and the cursor in the terrain, places
/// and scales the cursor object, finds the chunk under the screen, and edits the voxels with a
/// box or sphere operator flushed through the manager's ModificationInterface.
/// </summary>
public abstract class ITerrainModifier : MonoBehaviour
{
    [HideInInspector]
    public TerrainManager Manager;
    [HideInInspector]
    public byte[] BlocksId = new byte[0];
    [HideInInspector]
    public GUIContent[] BlockNames = new GUIContent[0];
    [HideInInspector]
    public TerrainObject TObject;
    [HideInInspector]
    public TerrainObject CursorTObject;

    public int ToolSize = 1;
    public VoxelModificationType ModType = VoxelModificationType.SET_TYPE_ADD_VOLUME;
    public int ToolType = 1;
    public float ToolVolume = 1f;
    public bool Sphere;
    public bool OnKeyDown;
    public int CursorWidth = 1;
    public int CursorHeight = 1;
    public int CursorDepth = 1;
    public int CursorDistance = 10;
    public GameObject CursorObject;
    public bool CusorStrictVoxelPosition;
    public float RaycastDistance = 500f;
    public TerrainThreads FlushThread = TerrainThreads.INSTANT;
    public TerrainThreads GenerateThread = TerrainThreads.ALL_THREADS;
    public TerrainThreads BuildThread = TerrainThreads.INSTANT;

    [HideInInspector]
    public IAction FlushAction;

    private bool IsInited;
    private GameObject CursorHolder;

    public virtual void Start()
    {
        TObject = GetComponent<TerrainObject>();
        if (TObject == null)
            TObject = gameObject.AddComponent<TerrainObject>();
        if (Manager == null)
            Manager = TerrainManager.Instance;
        // The block ids are read before the tool's presets look their types up in them.
        InitBlocks();
        OnInit();
    }

    public virtual void OnInit()
    {
    }

    /// <summary>
    /// Fills BlocksId and BlockNames from the palette, id 0 (the empty voxel) included.
    /// </summary>
    public virtual void InitBlocks()
    {
        if (IsInited)
            return;
        if (Manager == null)
            Manager = TerrainManager.Instance;
        if (Manager == null || Manager.Palette == null)
            return;
        List<byte> Ids = new List<byte>();
        List<GUIContent> Names = new List<GUIContent>();
        for (int i = 0; i < Manager.Palette.DataCount; i++)
        {
            VoxelInformation Info = Manager.Palette.GetVoxelData<VoxelInformation>((byte)i);
            if (Info == null)
                continue;
            Ids.Add((byte)i);
            Names.Add(new GUIContent(Info.Name));
        }
        BlocksId = Ids.ToArray();
        BlockNames = Names.ToArray();
        IsInited = true;
    }

    public bool IsFlushing()
    {
        return FlushAction != null && !FlushAction.IsDone();
    }

    /// <summary>
    /// Chunk under the screen centre (or the mouse), and the hit point in Position.
    /// </summary>
    public TerrainChunkScript Raycast(bool Center, ref Vector3 Position)
    {
        Camera Cam = GetComponent<Camera>();
        if (Cam == null)
            Cam = Camera.main;
        if (Cam == null)
            return null;
        Ray R = Cam.ScreenPointToRay(Center ? new Vector3(Screen.width / 2, Screen.height / 2, 0) : Input.mousePosition);
        RaycastHit Hit;
        if (!Physics.Raycast(R, out Hit, RaycastDistance))
            return null;
        Position = Hit.point;
        return TerrainManager.GetGameObjectChunk(Hit.collider.gameObject);
    }

    /// <summary>
    /// World position of the voxel the cursor points at.
    /// </summary>
    public virtual Vector3 GetCursorVoxel()
    {
        Vector3 Position = CursorObject != null ? CursorObject.transform.position : GetCursorPosition();
        if (CusorStrictVoxelPosition && TerrainManager.Instance != null)
            Position = TerrainManager.Instance.Informations.GetWorldVoxelPosition(Position);
        return Position;
    }

    public virtual Vector3 GetCursorPosition()
    {
        Vector3 Position = transform.position + transform.forward * CursorDistance;
        Raycast(true, ref Position);
        return Position;
    }

    public virtual Vector3 GetCursorScale()
    {
        float Scale = TerrainManager.Instance != null ? TerrainManager.Instance.Informations.Scale : 1f;
        return new Vector3(CursorWidth, CursorHeight, CursorDepth) * Scale;
    }

    public virtual void SetCursorScale(int Width, int Height, int Depth)
    {
        CursorWidth = Mathf.Max(0, Width);
        CursorHeight = Mathf.Max(0, Height);
        CursorDepth = Mathf.Max(0, Depth);
    }

    /// <summary>
    /// Places the cursor object and the cursor's TerrainObject at the cursor. The TerrainObject is
    /// made on the first update, and taken back after a tool drops it (ModifyToolV2 between
    /// presets).
    /// </summary>
    public virtual void UpdateCursor()
    {
        InitBlocks();
        if (CursorTObject == null)
        {
            if (CursorHolder == null)
            {
                CursorHolder = new GameObject(name + "-Cursor");
                CursorHolder.AddComponent<TerrainObject>();
            }
            CursorTObject = CursorHolder.GetComponent<TerrainObject>();
        }
        Vector3 Position = GetCursorPosition();
        if (CusorStrictVoxelPosition && TerrainManager.Instance != null)
            Position = TerrainManager.Instance.Informations.GetWorldVoxelPosition(Position);
        if (CursorObject != null)
        {
            CursorObject.transform.position = Position;
            CursorObject.transform.localScale = GetCursorScale();
        }
        if (CursorTObject != null)
        {
            CursorTObject.transform.position = Position;
            CursorTObject.UpdatePosition();
        }
    }

    /// <summary>
    /// Edits the voxels around world position Position + Offset in Block: a sphere of radius
    /// ToolSize, or a Width x Height x Depth box, with ToolType, ToolVolume and ModType.
    /// </summary>
    public virtual void Modify(TerrainBlock Block, Vector3 Position, Vector3 Offset, int Width, int Height, int Depth, bool Remove)
    {
        if (Block == null || TerrainManager.Instance == null || TerrainManager.Instance.ModificationInterface == null)
            return;
        VectorI3 Voxel = Block.GetVoxelFromWorldPosition(Position + Offset, Remove);
        VoxelModificationType Mod = ModType;
        if (Remove && Mod == VoxelModificationType.ADD_VOLUME)
            Mod = VoxelModificationType.REMOVE_VOLUME;
        ITerrainOperator Operator;
        if (Sphere)
        {
            SphereOperator S = new SphereOperator();
            S.InitPosition(Block, Voxel);
            S.Init((byte)ToolType, ToolVolume, Mod, false);
            S.Radius = Mathf.Max(ToolSize, Width);
            Operator = S;
        }
        else
        {
            BoxOperator B = new BoxOperator();
            B.InitPosition(Block, Voxel);
            B.Init((byte)ToolType, ToolVolume, Mod, false);
            B.SizeX = Width;
            B.SizeY = Height;
            B.SizeZ = Depth;
            Operator = B;
        }
        TerrainManager.Instance.ModificationInterface.AddOperator(Operator);
        FlushAction = TerrainManager.Instance.ModificationInterface.Flush(ActionProcessor.Unity, FlushThread, GenerateThread, BuildThread);
    }
}

using System;
using System.IO;
using System.Linq;
using Brivenex.TerrainEngineExpanded;
using TerrainEngine;
using TerrainEngine.ConstructionKit;
using UnityEngine;
using Xunit;

/// <summary>
/// The terrain engine's editing tools as a caller holds them: ModifyToolV2 and MoveControl on the
/// viewer camera, UndoRedoProcessor as a processor of the game's terrain.
/// </summary>
public class TerrainEditTests : GameTest
{
    /// <summary>
    /// The game's terrain scene (seed 3) with the given processor added to the manager before it
    /// starts; steps frames (bounded) until the blocks around the viewer are built and the
    /// viewer's column (32, 32) has a collider. The viewer then looks straight down.
    /// </summary>
    static TerrainManager Load(Action<GameObject> AddProcessors = null)
    {
        TerrainManager Manager = Scenes.BuildTerrain(3, AddProcessors);
        Camera.main.transform.rotation = Quaternion.Euler(90, 0, 0);
        RaycastHit Hit;
        StepUntil(() => Manager.isLoaded && Manager.Container.Blocks.Count == 9 && Manager.Builder.Actions.Count == 0 && !Manager.Builder.BlockBuilder.IsGenerating
            && Aim(out Hit), 3000, "terrain built");
        return Manager;
    }

    /// <summary>Where the viewer's aim (screen centre, straight down from (32, 50, 32)) meets the terrain.</summary>
    static bool Aim(out RaycastHit Hit)
    {
        return Physics.Raycast(new Vector3(32.01f, 50, 32.01f), Vector3.down, out Hit, 500, 256);
    }

    static void Press(KeyCode Key)
    {
        Input.HostSetKey(Key, true);
        EngineHost.Step(1);
        Input.HostSetKey(Key, false);
        EngineHost.Step(1);
    }

    static ModifyToolV2 HeldTool(params ModifyToolV2.ModifyToolPreset[] Presets)
    {
        ModifyToolV2 Tool = Camera.main.gameObject.AddComponent<ModifyToolV2>();
        Tool.Presets = Presets;
        Tool.ChunkLayer = 256;
        EngineHost.Step(2);
        return Tool;
    }

    static ModifyToolV2.ModifyToolPreset DirtSphere()
    {
        return new ModifyToolV2.ModifyToolPreset { Name = "Dirt", Enabled = true, Key = KeyCode.Alpha1, Layer = ModifyToolV2.GroundLayers.VOXEL, BrushType = ModifyToolV2.BrushTypes.CUSTOM_OBJECT, ModType = VoxelModificationType.SET_TYPE_ADD_VOLUME, Volume = 1, Sphere = true, OnKeyDown = true, ObjectName = "Dirt" };
    }

    static byte TypeAt(TerrainBlock Block, VectorI3 Voxel)
    {
        byte Type = 0;
        float Volume = 0;
        Block.Voxels.GetTypeAndVolume(Voxel.x, Voxel.y, Voxel.z, ref Type, ref Volume);
        return Type;
    }

    static void WaitFlush(ITerrainModifier Tool)
    {
        for (int Frame = 0; Frame < 600 && Tool.IsFlushing(); Frame++)
            EngineHost.Step(1);
        Assert.False(Tool.IsFlushing());
    }

    /// <summary>
    /// A click with the Dirt sphere preset (cursor 1x1x1, so radius 1) sets the voxel at the aim to
    /// Dirt, leaves voxels two away as they were, and the surface there rises.
    /// </summary>
    [Fact]
    public void ClickSetsTheVoxelAtTheAim()
    {
        TerrainManager Manager = Load();
        ModifyToolV2 Tool = HeldTool(DirtSphere());
        // One id a palette entry, from id 0.
        Assert.Equal(Enumerable.Range(0, Manager.Palette.DataCount).Select(i => (byte)i), Tool.BlocksId);
        RaycastHit Hit;
        Assert.True(Aim(out Hit));
        float Before = Hit.point.y;
        TerrainBlock Block = Manager.GetBlockFromWorldPosition(Hit.point);
        VectorI3 Voxel = Block.GetVoxelFromWorldPosition(Hit.point, false), Far = Voxel + new VectorI3(2, 0, 0);
        byte FarType = TypeAt(Block, Far);
        Assert.NotEqual(2, TypeAt(Block, Voxel));
        // The cursor's terrain object follows the aim.
        Assert.InRange(Vector3.Distance(Tool.CursorTObject.transform.position, Hit.point), 0f, 0.05f);

        Press(KeyCode.Mouse0);
        WaitFlush(Tool);
        for (int Frame = 0; Frame < 300 && !(Aim(out Hit) && Hit.point.y > Before + 0.4f); Frame++)
            EngineHost.Step(1);

        Assert.Equal(2, TypeAt(Block, Voxel));
        Assert.Equal(FarType, TypeAt(Block, Far));
        Assert.True(Aim(out Hit));
        Assert.InRange(Hit.point.y, Before + 0.4f, Before + 2.5f);
    }

    /// <summary>
    /// The key of a processor preset selects it; a click then places the hand-placed processor's
    /// tree on the ground at the aim.
    /// </summary>
    [Fact]
    public void ProcessorPresetPlacesAnObjectAtTheAim()
    {
        TerrainManager Manager = Load();
        ModifyToolV2 Tool = HeldTool(DirtSphere(), new ModifyToolV2.ModifyToolPreset { Name = "Tree", Enabled = true, Key = KeyCode.Alpha2, Layer = ModifyToolV2.GroundLayers.PROCESSOR, BrushType = ModifyToolV2.BrushTypes.PROCESSOR_OBJECT, ProcessorName = "HandPlaced", ObjectName = "Tree", BlockModType = IBlockProcessor.ProcessorVoxelChangeType.SET, OnKeyDown = true });
        HandPlacedProcessor Processor = UnityEngine.Object.FindObjectOfType<HandPlacedProcessor>();
        RaycastHit Hit;
        Assert.True(Aim(out Hit));

        Press(KeyCode.Alpha2);
        Assert.InRange(Vector3.Distance(Tool.CursorObject.transform.position, Hit.point), 0f, 0.05f);
        Press(KeyCode.Mouse0);
        WaitFlush(Tool);

        TerrainBlock Block = Manager.GetBlockFromWorldPosition(Hit.point);
        VectorI3 Voxel = Block.GetVoxelFromWorldPosition(Hit.point, false);
        GameObjectDatas Data = Block.Voxels.GetCustomData<GameObjectDatas>(Processor.InternalDataName);
        Assert.Contains(Enumerable.Range(0, Manager.Informations.VoxelsPerAxis), y => Data.GetByte(Voxel.x, y, Voxel.z) != 0);
    }

    /// <summary>
    /// Holding W moves the camera forward (along its yaw) through its Rigidbody's velocity.
    /// </summary>
    [Fact]
    public void MoveControlMovesTheCamera()
    {
        GameObject Camera = new GameObject("Camera");
        Camera.AddComponent<Camera>();
        Camera.AddComponent<Rigidbody>().useGravity = false;
        Camera.transform.rotation = Quaternion.Euler(0, 90, 0);
        Camera.AddComponent<MoveControl>();
        EngineHost.Step(1);

        Input.HostSetKey(KeyCode.W, true);
        EngineHost.Step(60);
        Input.HostSetKey(KeyCode.W, false);

        // Yaw 90 looks along +x; the speed settles at Power * Power = 25 units a second.
        Vector3 P = Camera.transform.position;
        Assert.InRange(P.x, 20f, 25f);
        Assert.InRange(Math.Abs(P.z) + Math.Abs(P.y), 0f, 0.01f);
    }

    /// <summary>
    /// Undo (B) restores the voxels a flush changed and redo (Y) sets them again; an edit made
    /// after an undo drops the undone one, so redo then does nothing.
    /// </summary>
    [Fact]
    public void UndoThenRedoAVoxelEdit()
    {
        TerrainManager Manager = Load(Terrain => new GameObject("Undo").AddComponent<UndoRedoProcessor>().transform.parent = Terrain.transform);
        UndoRedoProcessor Undo = UndoRedoProcessor.Instance;
        ModifyToolV2 Tool = HeldTool(DirtSphere());
        RaycastHit Hit;
        Assert.True(Aim(out Hit));
        TerrainBlock Block = Manager.GetBlockFromWorldPosition(Hit.point);
        VectorI3 Voxel = Block.GetVoxelFromWorldPosition(Hit.point, false);
        byte Type = TypeAt(Block, Voxel);

        Press(KeyCode.Mouse0);
        WaitFlush(Tool);
        Assert.Equal(2, TypeAt(Block, Voxel));
        Assert.Single(Undo.Actions);

        Press(KeyCode.B);
        Assert.Equal(Type, TypeAt(Block, Voxel));
        Assert.Equal(0, Undo.CurrentId);
        Press(KeyCode.Y);
        Assert.Equal(2, TypeAt(Block, Voxel));
        Assert.Single(Undo.Actions);

        Press(KeyCode.B);
        Press(KeyCode.Mouse0);
        WaitFlush(Tool);
        Assert.Single(Undo.Actions);
        Assert.Equal(1, Undo.CurrentId);
    }

    /// <summary>
    /// A caller's tool for ToolProcessor: while the left button is held it follows the aim, and on
    /// release it empties a box of voxels where the aim ends.
    /// </summary>
    class DigTool : ITerrainTool
    {
        public override bool OnModificationStart(ITerrainToolContainer Container)
        {
            return true;
        }

        public override bool OnModificationUpdate(ITerrainToolContainer Container)
        {
            return true;
        }

        public override bool OnModificationEnd(ITerrainToolContainer Container)
        {
            ToolProcessor.RaycastPoint Point = Container.Processor.CurrentPoint;
            BoxOperator Box = new BoxOperator();
            Box.InitPosition(Point.Block, Point.Block.GetVoxelFromWorldPosition(Point.Position, true));
            Box.Init(0, 0f, VoxelModificationType.SET_TYPE_SET_VOLUME, false);
            Box.SizeX = Box.SizeY = Box.SizeZ = 1;
            TerrainManager.Instance.ModificationInterface.AddOperator(Box);
            TerrainManager.Instance.ModificationInterface.Flush(ActionProcessor.Unity, TerrainThreads.INSTANT, TerrainThreads.ALL_THREADS, TerrainThreads.INSTANT);
            return true;
        }
    }

    /// <summary>
    /// ToolProcessor selects its container on Ctrl+1 and runs the container's handed-in tool with
    /// the raycast from the screen centre: releasing the button digs at the aim.
    /// </summary>
    [Fact]
    public void ToolProcessorRunsAHandedInToolAtTheAim()
    {
        ToolProcessor Processor = null;
        Load(Terrain =>
        {
            GameObject Holder = new GameObject("Tools");
            Holder.transform.parent = Terrain.transform;
            Processor = Holder.AddComponent<ToolProcessor>();
            Processor.CenterRaycast = true;
            ITerrainToolContainer Container = Holder.AddComponent<ITerrainToolContainer>();
            DigTool Tool = Holder.AddComponent<DigTool>();
            Tool.PressedMouse = 0;
            Container.Tools = new ITerrainTool[] { Tool };
            Processor.Containers = new[] { Container };
        });
        RaycastHit Hit;
        Assert.True(Aim(out Hit));
        float Before = Hit.point.y;

        Input.HostSetKey(KeyCode.LeftControl, true);
        Input.HostSetKey(KeyCode.Alpha1, true);
        EngineHost.Step(1);
        Assert.NotNull(Processor.CurrentContainer);
        Input.HostSetKey(KeyCode.Mouse0, true);
        EngineHost.Step(2);
        Assert.NotNull(Processor.CurrentContainer.CurrentTool);
        Assert.InRange(Vector3.Distance(Processor.StartPoint.Position, Hit.point), 0f, 0.05f);
        Input.HostSetKey(KeyCode.Mouse0, false);
        for (int Frame = 0; Frame < 300 && !(Aim(out Hit) && Hit.point.y < Before - 1f); Frame++)
            EngineHost.Step(1);

        Assert.Null(Processor.CurrentContainer.CurrentTool);
        Assert.True(Aim(out Hit));
        Assert.InRange(Hit.point.y, Before - 4f, Before - 1f);
    }

    /// <summary>
    /// A caller's kit tool: a click places a piece of the selected type at the voxel the editor
    /// targets.
    /// </summary>
    class PlaceTool : ToolSystem
    {
        byte Type;

        public PlaceTool()
        {
            Keys = NonKeys = new KeyCode[0];
            MouseButtons = MouseButtonsDown = new int[0];
        }

        public override void OnSelectType(int TypeId)
        {
            Type = (byte)TypeId;
        }

        public override void InterfaceUpdate()
        {
            if (!Input.GetMouseButtonDown(0))
                return;
            VectorI3 V = Interface.GetVoxelFromWorldPosition(Interface.point, Interface.Block, Interface.ChunkRef.ChunkId);
            Interface.Manager._Modifications.Enqueue(new CKVoxelModification(Interface.ChunkRef, V.x, V.y, V.z, Type, (byte)Interface.TextureId, (byte)Interface.Rotation));
        }
    }

    /// <summary>
    /// The construction kit as a processor of the game's terrain, with an empty type and a block
    /// whose top is one quad; its editor collects the tool handed in on its object, and the wheel
    /// selects the block (clamped to the last type). A click at the aim places the block above
    /// the ground and its chunk is meshed; the save holds it; undo (B) removes it.
    /// </summary>
    [Fact]
    public void KitPlacesAPieceWithAHandedInToolAndUndoesIt()
    {
        CKChunkProcessor Kit = null;
        TerrainManager Manager = Load(Terrain =>
        {
            Terrain.GetComponent<TerrainManager>().Informations.SaveEnabled = true;
            new GameObject("Undo").AddComponent<UndoRedoProcessor>().transform.parent = Terrain.transform;
            GameObject Holder = new GameObject("Kit");
            Holder.transform.parent = Terrain.transform;
            Kit = Holder.AddComponent<CKChunkProcessor>();
            Kit.DataName = "Kit";
            Kit.ChunkLayer = 256;
            CKVoxelInformation Block = new CKVoxelInformation { Name = "Block" };
            TempMesh Top = Block.TMesh[CKVoxelInformation.Top];
            Top.Vertices.AddRange(new[] { new Vector3(0, 1, 0), new Vector3(0, 1, 1), new Vector3(1, 1, 1), new Vector3(1, 1, 0) });
            Top.Uvs.AddRange(new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) });
            Top.Indices.AddRange(new[] { 0, 1, 2, 0, 2, 3 });
            Kit.Voxels = new[] { new CKVoxelInformation { Name = "Empty" }, Block };
            Kit.Textures = new[] { new TextureInformation() };
        });
        GameObject Editor = new GameObject("Editor");
        Editor.SetActive(false);
        ToolInterface Interface = Editor.AddComponent<ToolInterface>();
        Editor.AddComponent<PlaceTool>();
        Interface.Layer = 256;
        // The editor picks through the camera set on it while Camera.main looks up.
        Camera Own = new GameObject("Editor Camera").AddComponent<Camera>();
        Own.transform.SetPositionAndRotation(Camera.main.transform.position, Camera.main.transform.rotation);
        Interface.CurrentCam = Own;
        Camera.main.transform.rotation = Quaternion.Euler(-90, 0, 0);
        Editor.SetActive(true);
        Input.HostSetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f, 0));
        for (int i = 0; i < 3; i++)
        {
            Input.HostSetAxis("Mouse ScrollWheel", 1);
            EngineHost.Step(1);
        }
        Assert.Equal(1, Interface.TypeId);
        Assert.True(Interface.ChunkRef.IsValid());
        Camera.main.transform.rotation = Own.transform.rotation;
        // Hits at negative coordinates fall into the cell below, as positive ones do.
        Assert.Equal(-1, Interface.GetVoxelPoint(-0.5f * Interface.Scale));

        RaycastHit Hit;
        Assert.True(Aim(out Hit));
        TerrainBlock Block = Manager.GetBlockFromWorldPosition(Hit.point);
        VectorI3 Voxel = Block.GetVoxelFromWorldPosition(Interface.point, false);
        CKDatas Datas = Block.Voxels.GetCustomData<CKDatas>(Kit.InternalDataName);
        Assert.Equal(0, Datas.GetType(Voxel.x, Voxel.y, Voxel.z));

        Press(KeyCode.Mouse0);
        EngineHost.Step(1);
        Assert.Equal(1, Datas.GetType(Voxel.x, Voxel.y, Voxel.z));
        CKChunkScript Chunk = null;
        for (int Frame = 0; Frame < 300 && Chunk == null; Frame++)
        {
            EngineHost.Step(1);
            Chunk = UnityEngine.Object.FindObjectsOfType<CKChunkScript>().FirstOrDefault(C => C.CRenderer != null && C.CRenderer.enabled);
        }
        Assert.NotNull(Chunk);
        // The top quad at the placed voxel, shifted by half a voxel.
        Vector3 Corner = Interface.point - new Vector3(0.5f, 0.5f, 0.5f);
        Mesh Piece = Chunk.GetMesh(false);
        Assert.Contains(Piece.vertices, V => Vector3.Distance(Chunk.transform.TransformPoint(V), Corner + Vector3.up) < 0.01f);
        Assert.Equal(6, Piece.GetIndices(0).Length);
        Assert.All(Piece.GetIndices(0), i => Assert.InRange(i, 0, Piece.vertexCount - 1));

        // As the editor's Save button.
        TerrainBlockServer Saved = Manager.Server.Blocks.OfType<TerrainBlockServer>().First(B => B.Voxels == Block.Voxels);
        string SavePath = Manager.Server.TerrainSave.GetPath(Saved);
        File.Delete(SavePath);
        Manager.Server.SaveAll();
        for (int Frame = 0; Frame < 300 && !(File.Exists(SavePath) && !Manager.Server.IsSaving()); Frame++)
            EngineHost.Step(1);
        Assert.False(Block.Voxels.Dirty);

        Press(KeyCode.B);
        Assert.Equal(0, Datas.GetType(Voxel.x, Voxel.y, Voxel.z));
        for (int Frame = 0; Frame < 300 && Chunk.CRenderer.enabled; Frame++)
            EngineHost.Step(1);
        Assert.False(Chunk.CRenderer.enabled);

        Manager.Server.Information.LoadEnabled = true;
        Assert.True(Manager.Server.TerrainSave.LoadTerrain(null, Saved, Block.Voxels));
        Assert.Equal(1, Datas.GetType(Voxel.x, Voxel.y, Voxel.z));
        File.Delete(SavePath);
    }
}

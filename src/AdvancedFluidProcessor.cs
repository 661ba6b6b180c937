/*
 * Sets up a fluid layer on top of the terrain engine. The processor names its per-block custom
 * data "Fluid-" plus DataName, registers that data on each block's datas, and remembers its slot
 * index and a hash of the name. The index travels in FluidGenerateAndBuildEvent objects, which are
 * placed on LOD groups and on the block builder. The hash is used when a terrain block closes, to
 * find and close the fluid scripts attached to it. GetGenerator copies the ocean, fluid and box
 * settings into a new AdvancedFluidGenerator, so ScriptHashCode only carries the name's hash there
 * once OnBlockDataCreate has run.
 */
using UnityEngine;
using TerrainEngine;

/// <summary>
/// 高级流体处理
/// </summary>
public class AdvancedFluidProcessor : IBlockProcessor
{
    /// <summary>
    /// 海平面高度
    /// </summary>
    public float OceanLevel;


    /// <summary>
    /// 是否生成海平面
    /// </summary>
	public bool GenerateOcean = true;

    /// <summary>
    /// 河流Biome ID
    /// </summary>
	public string BiomeName = "River";

    /// <summary>
    /// 流体类型
    /// </summary>
    public string FluidName = "Water";

    /// <summary>
    /// 主生成设置
    /// </summary>
    public AdvancedFluidGenerator.CustomBox[] Boxes;

    /// <summary>
    /// 标识符
    /// </summary>
    public int ScriptHashCode;

    /// <summary>
    /// UVScale
    /// </summary>
    public float UVScale =1f;

    /// <summary>
    /// 预制模型
    /// </summary>
    public GameObject DefaultMeshObject;

    /// <summary>
    /// State
    /// </summary>
    [BitMask(typeof(MeshDataStates))]
    public MeshDataStates State;

    /// <summary>
    /// Init
    /// </summary>
    /// <param name="Manager"></param>
    public override void OnInitManager(TerrainManager Manager)
    {
        base.OnInitManager(Manager);
        InternalDataName = "Fluid-" + DataName;
        // The manager's start resets the object pools, so the pooled template is set up again.
        AdvancedFluidData.IsInited = false;
    }

    /// <summary>
    /// Slot of the fluid data in a block's custom data list. OnBlockDataCreate sets it and each
    /// event copies it; it stays 0 until then.
    /// </summary>
    private int InternalIndex;
    public override void OnTerrainLODUpdate(TerrainChunkGenerateAndBuildGroup Group,int Level)
    {
        // Events are taken from the pool under the key "FluidGenerateAndBuildEvent". Each LOD
        // update gives the group a fresh event carrying this processor and the current index.
        FluidGenerateAndBuildEvent e = PoolManager.Pool.GetData<FluidGenerateAndBuildEvent>("FluidGenerateAndBuildEvent", false);
        e.Processor = this;
        e.InternalIndex = InternalIndex;
        Group.Event = e;
    }


    public override void OnTerrainUnityClose(TerrainEngine.TerrainBlock Terrain)
    {
        // The container is looked up by the name hash without creating one, so blocks that never
        // had fluid scripts are skipped.
        ITerrainScript.SubScriptsContainer Container = Terrain.Script.GetContainer(ScriptHashCode, false);
        if (Container != null)
        {
            for (int i = 0; i < Container.Scripts.Count; i++)
            {
                // Script slots may be null, so each one is checked before Close(true).
                if (Container.Scripts.array[i] != null)
                {
                    Container.Scripts.array[i].Close(true);
                }
            }
        }
    }

    /// <summary>
    /// 动态创建Block时
    /// </summary>
    /// <param name="Data"></param>
    public override void OnBlockDataCreate(TerrainEngine.TerrainDatas Data)
    {
        AdvancedFluidData FluidData = Data.GetCustomData<AdvancedFluidData>(InternalDataName);
        // The data is created and registered only when the name is not yet present; later blocks
        // reuse it and only refresh the index.
        if (FluidData == null)
        {
            FluidData = new AdvancedFluidData();
            Data.RegisterCustomData(InternalDataName, FluidData);
            InternalIndex = Data.GetCustomDataIndex(InternalDataName);
            ScriptHashCode = InternalDataName.GetHashCode();
        }
        else
        {
            InternalIndex = Data.GetCustomDataIndex(InternalDataName);
        }

        // The builder gets an event only when it has none, so an event set earlier is kept.
        if (TerrainManager.Instance.Builder.BlockBuilder.Event == null)
        {
            FluidGenerateAndBuildEvent e = new FluidGenerateAndBuildEvent();
            e.Processor = this;
            e.InternalIndex = InternalIndex;
            TerrainManager.Instance.Builder.BlockBuilder.Event = e;
        }

    }



    public override TerrainEngine.IWorldGenerator.GeneratorTypes GetGeneratorType()
    {
        return TerrainEngine.IWorldGenerator.GeneratorTypes.TERRAIN;
    }

    public override TerrainEngine.IWorldGenerator GetGenerator()
    {
        // The name is rebuilt here the same way as in OnInitManager, so the generator's DataName
        // matches even if this runs first.
        InternalDataName = "Fluid-" + DataName;
        return new AdvancedFluidGenerator()
        {
            GenerateOcean = this.GenerateOcean,
            OceanLevel = this.OceanLevel,
            FluidName = this.FluidName,
            Boxes = this.Boxes,
            ScriptHashCode = this.ScriptHashCode,
            Name = InternalName,
            DataName =InternalDataName
        };
    }

}

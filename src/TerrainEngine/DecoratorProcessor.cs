/*
 * Decorator processor: at manager init it builds node levels and an octree from the terrain sizes.
 * The first time each block's data is created it attaches a DecoratorData and, once overall,
 * registers a repeating UpdateLOD action. That action compares the viewer position copied in
 * Update with the last handled position and, after a move of at least UpdateDistance, queues one
 * DecoratorUpdateAction per loaded block that is not closed. The remaining classes hold
 * serializable decorator settings.
 */
namespace TerrainEngine
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class DecoratorProcessor : IBlockProcessor
    {
        /// <summary>
        /// Threshold in world units, measured with Vector3.Distance between LastPosition and
        /// CurrentPosition.
        /// </summary>
        public float UpdateDistance = 8f;

        public UnityEngine.Transform Viewer;

        public DecoratorContainer Container;

        public ExecuteAction UpdateLODAction;

        public NodeLevelInformation NodeLevels;

        public OctreeChildsArray<int> NodesArray;

        /// <summary>
        /// Written by Update from Viewer and read by UpdateLOD inside an action thread.
        /// </summary>
        public UnityEngine.Vector3 CurrentPosition;

        /// <summary>
        /// Starts at the origin, so with the default 8 a viewer at (3,0,4) (distance 5) triggers
        /// nothing, while one at (6,0,8) (distance 10) triggers the first update.
        /// </summary>
        private UnityEngine.Vector3 LastPosition;

        private ActionProgressCounter Progress;

        /// <summary>
        /// Reused between updates and cleared at the start of each UpdateNodes.
        /// </summary>
        private System.Collections.Generic.List<TerrainEngine.ITerrainBlock> Blocks;

        public DecoratorProcessor()
            : base()
        {
            this.Blocks = new System.Collections.Generic.List<TerrainEngine.ITerrainBlock>();
        }

        public override void OnInitManager(TerrainManager Manager)
        {
            // Base runs first so TerrainObjects exists before the octree is set up.
            base.OnInitManager(Manager);
            this.InitOctree(Manager.Informations);
        }

        public override void OnBlockDataCreate(TerrainEngine.TerrainDatas Data)
        {
            // Registration happens only when this block's data has no entry under
            // InternalDataName, so repeated calls for the same data add nothing.
            TerrainEngine.DecoratorData customData = Data.GetCustomData<TerrainEngine.DecoratorData>(this.InternalDataName);
            if (customData == null)
            {
                customData = new TerrainEngine.DecoratorData();
                Data.RegisterCustomData(this.InternalDataName, customData);
                customData.InitOctree(this);
                // The null check means only the first registered block creates and queues the LOD
                // action.
                if (this.UpdateLODAction == null)
                {
                    this.UpdateLODAction = new TerrainEngine.ExecuteAction("UpdateDecoratorLOD", new TerrainEngine.ExecuteAction.ExecuteActionDelegate(this.UpdateLOD));
                    ActionProcessor.Add(this.UpdateLODAction, 0, true, int.MaxValue);
                }
            }
        }

        public void Update()
        {
            if (this.Viewer == null)
            {
                return;
            }
            this.CurrentPosition = this.Viewer.transform.position;
        }

        public void InitOctree(TerrainEngine.TerrainInformation Informations)
        {
            if (this.NodeLevels == null)
            {
                this.NodeLevels = new TerrainEngine.NodeLevelInformation();
            }
            int i = this.NodeLevels.SetMaxLevel(Informations.VoxelsPerAxis, Informations.VoxelPerChunk);
            this.NodeLevels.GenerateDistancePowers(Informations.VoxelsPerAxis, Informations.VoxelPerChunk);
            // The level value returned by SetMaxLevel sizes the node array under a root node at
            // the origin.
            this.NodesArray = new TerrainEngine.OctreeChildsArray<int>(new TerrainEngine.OctreeNode<int>(0, 0, 0, -1), i);
            // Subdivision starts at the root over ChunkPerBlock and reports each node to
            // OnNodeSubDivise, which does nothing here.
            this.NodesArray.Array[0].SubDivise((System.Byte)0, this.NodesArray, 0, 0, 0, 0, Informations.ChunkPerBlock, new TerrainEngine.OctreeNode<int>.OnSubDiviseDelegate(this.OnNodeSubDivise));
        }

        public void OnNodeSubDivise(System.Int32 NodeIndex, System.Int32 x, System.Int32 y, System.Int32 z, System.Int32 Size)
        {
        }

        public System.Boolean UpdateLOD(TerrainEngine.ActionThread Thread)
        {
            if (UnityEngine.Vector3.Distance(this.LastPosition, this.CurrentPosition) >= this.UpdateDistance)
            {
                // LastPosition is updated before the nodes are refreshed, so the next trigger
                // needs another full UpdateDistance of movement.
                this.LastPosition = this.CurrentPosition;
                this.UpdateNodes(Thread);
            }
            return false;
        }

        public void UpdateNodes(TerrainEngine.ActionThread Thread)
        {
            this.Blocks.Clear();
            TerrainManager.Instance.Container.GetBlocksByDistance(this.Blocks, this.CurrentPosition);
            TerrainEngine.ITerrainBlock b = null;
            for (System.Int32 i = 0; i < this.Blocks.Count; i++)
            {
                b = this.Blocks[i];
                // Null, closed and not-yet-loaded blocks are skipped.
                if (b == null || b.HasState(TerrainEngine.TerrainBlockStates.CLOSED) || !b.HasState(TerrainEngine.TerrainBlockStates.LOADED))
                {
                    continue;
                }
                // A new action object is made for every block on every refresh.
                TerrainEngine.DecoratorUpdateAction a = new TerrainEngine.DecoratorUpdateAction();
                a.Processor = this;
                a.Block = b;
                TerrainEngine.ThreadManager.Instance.AddAction(a);
            }
        }
    }

    public class DecoratorUpdateAction : TerrainEngine.IAction
    {
        public TerrainEngine.DecoratorProcessor Processor;

        public TerrainEngine.ITerrainBlock Block;

        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<System.Int32, System.Boolean>> L;

        public DecoratorUpdateAction()
            : base()
        {
        }

        public override System.Boolean OnThreadUpdate(TerrainEngine.ActionThread Thread)
        {
            // Reads the block's decorator data and only logs it before running the base update.
            TerrainEngine.DecoratorData customData = this.Block.Voxels.GetCustomData<TerrainEngine.DecoratorData>();
            UnityEngine.Debug.Log("Update Decorator : " + customData);
            return base.OnThreadUpdate(Thread);
        }
    }

    [System.Serializable]
    public class DecoratorObject
    {
        public System.Int32 ObjectId;

        public System.Int32 MaterialId;

        public UnityEngine.Texture2D Texture;

        public UnityEngine.MeshFilter Filter;

        public System.Boolean IsTexture;

        public DecoratorObject()
            : base()
        {
        }
    }

    [System.Serializable]
    public class DecoratorPreset
    {
        public System.Int32 ObjectId;

        public System.Single Density = 100f;

        public System.String VoxelName;

        public TerrainEngine.DecoratorSide Side;

        [UnityEngine.HideInInspector]
        public System.Int32 VoxelId;

        public System.Int32 MaxOctreeLevel;

        public DecoratorPreset()
            : base()
        {
        }
    }

    [System.Serializable]
    public class DecoratorContainer
    {
        public System.Single Density;

        public TerrainEngine.VoxelSizes ChunkSize = TerrainEngine.VoxelSizes.SIZE_16;

        public System.Collections.Generic.List<TerrainEngine.DecoratorObject> Objects;

        public System.Collections.Generic.List<TerrainEngine.DecoratorPreset> Presets;

        public DecoratorContainer()
            : base()
        {
        }
    }
}

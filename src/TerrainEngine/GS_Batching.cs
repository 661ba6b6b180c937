/*
 * A LOD script that, instead of showing its own object, adds an instance to a shared
 * BatchingScript for its patch of the terrain block and removes it when out of range. OnInit
 * computes the instance's block-local transform and finds or creates the batching script keyed by
 * the object's name hash and patch hash. Active and Disable look it up again by the same keys and
 * add the affected batch container to GameObjectProcessor's dirty list once.
 */
using UnityEngine;
using System;
using System.Linq;

namespace TerrainEngine
{
    public class GS_Batching : GS_LOD
    {
        public static int BatchingHash = "GS_BATCHING".GetHashCode();

        public GS_BatchingInfo Info;
        public BatchingScript.BatchingInstance Instance;

        public int Hashcode;

        public override void OnInit(TerrainBlock Terrain,Vector3 Position,float Scale,Quaternion Rotation,int SpawnIndex, int Index)
        {
            Terrain.CheckGameObject();

            Instance.Position = Position-Terrain.WorldPosition;
            Instance.Rotation = Rotation*Info.RotationOffset;
            Instance.Scale = Scale;
            Instance.Index = 65535;
            Instance.ContainerIndex = 255;

            // Dividing the block-local position by BatchPatchSize groups nearby objects into one
            // cell, whose hash selects the shared batching script.
            Hashcode = new VectorI3(Instance.Position.x/Info.BatchPatchSize, Instance.Position.y/Info.BatchPatchSize, Instance.Position.z/Info.BatchPatchSize).GetHashCode();

            BatchingScript BScript = Terrain.Script.GetSubScript<BatchingScript>(Container.OriginalName.GetHashCode(), Hashcode);
            if (BScript == null)
            {
                GameObject BScriptObject = GameObjectPool.GetGameObject("BatchingScript");
                BScript = BScriptObject.GetComponent<BatchingScript>();

                BScript.Init(Container.OriginalName.GetHashCode(), Hashcode, null, Terrain.Script);
            }
            BScript.Alignment = Info.Alignment;
            BScript.Position = Container.Terrain.WorldPosition-Vector3.one*0.005f;
            BScript.IsQuad = Info.IsQuad;
            BScript.State = Info.Shadow;
            BScript.SetMesh(Container.OriginalName, Info.CMesh, Info.MatContainer.MatArray.SharedMaterials);

            // The base call runs last; it resets States and State, leaving the object out of range
            // until the first LOD check.
            base.OnInit(Terrain, Position, Scale, Rotation, SpawnIndex, Index);
        }

        public override float OnLODUpdate(GS_LODSwitcher Switcher, float Range)
        {
            CheckRange(Switcher, Range);

            // Unlike GS_LOD, an in-range instance also waits, until it nears either edge: MinRange
            // 0, MaxRange 200 and Range 50 give min(50,150)/50-0.1 = 0.9.
            if (Range > MaxRange)
                return ((Range-MaxRange)/50f)-0.1f;
            else if (Range < MinRange)
                return ((MinRange-Range)/50f)-0.1f;

            return (Mathf.Min(Range-MinRange, MaxRange-Range)/50f)-0.1f;
        }

        public override void Active(GS_LODSwitcher Switcher, float Range)
        {
            BatchingScript BScript = Container.Terrain.Script.GetSubScript<BatchingScript>(Container.OriginalName.GetHashCode(), Hashcode);
            // The container is added to the dirty list only when AddInstance reports success, and
            // only if not already listed.
            if (BScript.AddInstance(ref Instance)) {
                if (!GameObjectProcessor.DirtyLODContainer.Contains(BScript.Containers[Instance.ContainerIndex]))
                    GameObjectProcessor.DirtyLODContainer.Add(BScript.Containers[Instance.ContainerIndex]);
            }
        }

        public override void Disable(GS_LODSwitcher Switcher)
        {
            BatchingScript BScript = Container.Terrain.Script.GetSubScript<BatchingScript>(Container.OriginalName.GetHashCode(), Hashcode);
            BatchingScript.BatchingContainer BContainer = BScript.RemoveInstance(ref Instance);

            // When RemoveInstance returns null, nothing is marked dirty.
            if (BContainer != null) {
                if (!GameObjectProcessor.DirtyLODContainer.Contains(BContainer))
                    GameObjectProcessor.DirtyLODContainer.Add(BContainer);
            }
        }
    }

    public class GS_BatchingInfo : MonoBehaviour
    {
        public Mesh CMesh;
        public GS_MaterialContainer MatContainer;
        public Quaternion RotationOffset;
        public int BatchPatchSize = 256;
        public GameObjectInfo.MeshAlignment Alignment;
        public bool IsQuad;

        [BitMask(typeof(MeshDataStates))]
        public MeshDataStates Shadow;
    }
}

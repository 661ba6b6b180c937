/*
 * Processor script that spawns configured prefabs where a voxel is removed. Start resolves each
 * entry's ObjectId by name through the parent processor; on each flush event that turns a
 * non-empty voxel into an empty one, matching enabled entries get a pooled CreateGameObjectAction
 * queued to run on Unity.
 */
using System;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

public class SpawnOnRemoveProcessorScript : IProcessorScript
{
    public List<SpawnOnRemoveInfo> Objects;

    public SpawnOnRemoveProcessorScript()
        : base()
    {
    }

    private void Start()
    {
        foreach (SpawnOnRemoveInfo Object in this.Objects)
        {
            // Ids of 0 or below are looked up by Name; the base processor's lookup returns 0.
            if (Object.ObjectId <= 0)
            {
                Object.ObjectId = this.Processor.GetDataIdByName(Object.Name);
            }
            Object.HasObject = Object.Obj != null;
        }
    }

    public override void OnFlushEvent(ITerrainBlock Block, ICustomTerrainData Datas, IObjectBaseInformations CurrentInfo, Int32 Current, Int32 New, Int32 x, Int32 y, Int32 z)
    {
        // Zero means empty, and Current is the stored id plus one, so Current 3 matches an entry
        // whose ObjectId is 2.
        if (Current != 0 && New == 0)
        {
            // A fresh generator seeded with 0 is made on every event.
            SFastRandom Random = new SFastRandom(0L);
            foreach (SpawnOnRemoveInfo Object in this.Objects)
            {
                if (!Object.Enable)
                {
                    continue;
                }
                if (Object.ObjectId != Current - 1 || !Object.HasObject)
                {
                    continue;
                }
                Vector3 Scale = CurrentInfo.GetScale(ref Random, x, y, z);
                Single S2 = Datas.GetScale(x, y, z);
                // A non-zero per-voxel scale from the data replaces all three axes of the computed
                // scale.
                if (S2 != 0)
                {
                    Scale.x = Scale.y = Scale.z = S2;
                }
                Vector3 Position = Block.GetWorldPosition(x, y + 1, z, true);
                // A y of -1 is treated as a failed height lookup, and the position is recomputed
                // with the last argument false.
                if (Position.y == -1)
                {
                    Debug.LogError("Can not find Height :" + Position + ",P=" + x + "," + y + "," + z);
                    Position = Block.GetWorldPosition(x, y, z, false);
                }
                CreateGameObjectAction Create = PoolManager.Pool.GetData<CreateGameObjectAction>("CreateGameObjectAction", false);
                // Only Scale.x is used for all three axes, and rotation is only around Y from the
                // voxel's stored orientation.
                Create.Init(Object.Obj, Position + Object.PositionOffset, Quaternion.Euler(0, Datas.GetOrientation(x, y, z), 0), new Vector3(Scale.x, Scale.x, Scale.x), Object.DespawnTime, false, -1);
                ActionProcessor.AddToUnity(Create);
            }
        }
    }

    [Serializable]
    public class SpawnOnRemoveInfo
    {
        public Boolean Enable;

        public String Name;

        public GameObject Obj;

        public Vector3 PositionOffset;

        public Single DespawnTime;

        [HideInInspector]
        public Int32 ObjectId;

        [HideInInspector]
        public Boolean HasObject;

        public SpawnOnRemoveInfo()
            : base()
        {
        }
    }
}

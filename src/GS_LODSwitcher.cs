/*
 * Drives the LOD scripts of one spawned object: on each UnityUpdate whose check time has passed it
 * measures the XZ distance from the object to the camera container, passes it to every script's
 * OnLODUpdate and waits for the smallest wait they return. It registers itself with
 * GameObjectProcessor on init and, on removal, unregisters when the spawn index is not -1 and
 * disables every script.
 */
using UnityEngine;
using System;
using UnityEngine.Rendering;

using TerrainEngine;

public class GS_LODSwitcher : IGameObjectSpawnScript
{
    public Transform CTransform;

    public float LastRange;
    public float NextCheckTime;
    public float LastWait;

    public override float UnityUpdate()
    {
        if (NextCheckTime < ThreadManager.UnityTime)
        {
            Vector2 PlayerPos = new Vector2();
            PlayerPos.x = CTransform.position.x;
            PlayerPos.y = CTransform.position.z;

            float Range = ITerrainCameraHandler.Instance.Container.GetClosestXZDistance(PlayerPos);
            // Distances under 0.1 or unchanged since the last check skip the scripts and reuse the
            // previous wait.
            if (Range < 0.1f || LastRange == Range) {
                NextCheckTime = ThreadManager.UnityTime+LastWait;
                return LastWait;
            }

            LastRange = Range;

            // Starting the minimum at 8 means no script can push the next check further off than
            // that.
            float Min = 8;
            float Temp = 0f;
            for (int i = Container.ScriptsCount; i >= 0; i--)
            {
                if (object.ReferenceEquals(Container.Scripts[i], null))
                    continue;

                Temp = Container.Scripts[i].OnLODUpdate(this, Range);
                if (Temp < Min)
                    Min = Temp;
            }
            
            LastWait = Min;

            NextCheckTime = ThreadManager.UnityTime+Min;
            return Min;
        }
        // Before the check time, it reports the time left until then.
        return NextCheckTime-ThreadManager.UnityTime;
    }

    public override void OnInit(TerrainBlock Terrain, Vector3 Position, float Scale, Quaternion Rotation, int SpawnIndex, int ScriptIndex)
    {
        CTransform = Container.transform;
        Container.Switcher = this;

        LastRange = 0;
        NextCheckTime = 0;

        GameObjectProcessor.AddLodSwitcher(this, Container.Spawn);
    }

    public override void OnRemove(GameObjectClientDatas.ClientGameObjectSpawn Spawn)
    {
        if (Spawn.Index != -1) {
            GameObjectProcessor.RemoveLodSwitcher(this, Spawn);
        }

        for (int i = Container.ScriptsCount; i >= 0; i--)
        {
            if (!object.ReferenceEquals(Container.Scripts[i], null))
                Container.Scripts[i].Disable(this);
        }
    }
}

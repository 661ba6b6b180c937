/*
 * Runs in two phases kept apart by Created. The first call takes or instantiates the object,
 * places it, activates it and calls OnEnd. Later calls wait until Time.time reaches RemoveAt, then
 * give the object back the way it was made. Init resets every field for reuse, and Clear drops the
 * references to the prefab, the object and the callback.
 */
using System;
using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Unity-thread action that places a copy of Prefab (from its GameObjectPool when UsePool,
    /// PoolId -1 meaning the pool named after the prefab). OnEnd is called once the object exists.
    /// With a RemoveTime the action stays queued and removes the object after that many seconds.
    /// It closes itself when finished.
    /// </summary>
    public class CreateGameObjectAction : IAction
    {
        public GameObject Prefab;
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Scale;
        public float RemoveTime;
        public bool UsePool;
        public int PoolId = -1;
        public GameObject CreatedObject;
        public Action<CreateGameObjectAction> OnEnd;
        private float RemoveAt;
        private bool Created;

        public void Init(GameObject Prefab, Vector3 Position, Quaternion Rotation, Vector3 Scale, float RemoveTime, bool UsePool, int PoolId)
        {
            this.Prefab = Prefab;
            this.Position = Position;
            this.Rotation = Rotation;
            this.Scale = Scale;
            this.RemoveTime = RemoveTime;
            this.UsePool = UsePool;
            this.PoolId = PoolId;
            CreatedObject = null;
            Created = false;
        }

        /// <summary>
        /// Returning false keeps the action queued, so it runs again on the thread's next pass.
        /// </summary>
        public override bool OnExecute(ActionThread Thread)
        {
            if (!Created)
            {
                if (Prefab == null)
                {
                    Close();
                    return true;
                }
                if (UsePool)
                {
                    // A PoolId of -1 is resolved once and stored, so the later removal goes to the
                    // same pool.
                    if (PoolId < 0)
                        PoolId = GameObjectPool.GetPoolId(Prefab.name, true);
                    GameObjectPoolInfo P = GameObjectPool.Pools.array[PoolId];
                    // The prefab becomes the pool's default only when the pool has none; a default
                    // already set is left in place.
                    if (P.DefaultObject == null)
                        P.DefaultObject = Prefab;
                    CreatedObject = P.GetDefaultObject(false, false);
                }
                else
                    CreatedObject = UnityEngine.Object.Instantiate(Prefab);
                Transform T = CreatedObject.transform;
                T.position = Position;
                T.rotation = Rotation;
                T.localScale = Scale;
                // The object is activated only after its transform is set, so it never shows at
                // its old place.
                CreatedObject.SetActive(true);
                Created = true;
                // For example, Time.time 10 and RemoveTime 3 give RemoveAt 13, and removal happens
                // on the first pass at or after 13.
                RemoveAt = Time.time + RemoveTime;
                if (OnEnd != null)
                    OnEnd(this);
                // With a RemoveTime of 0 or less, control falls through to Close and the action
                // ends at once, leaving the object in the scene.
                if (RemoveTime > 0)
                    return false;
            }
            else if (Time.time < RemoveAt)
                return false;
            else if (CreatedObject != null)
            {
                // The object goes back to its pool or is destroyed, whichever matches how it was
                // made.
                if (UsePool)
                    GameObjectPool.Pools.array[PoolId].CloseObject(CreatedObject);
                else
                    UnityEngine.Object.Destroy(CreatedObject);
            }
            Close();
            return true;
        }

        /// <summary>
        /// UsePool, PoolId and RemoveTime are not reset here; Init sets them again.
        /// </summary>
        public override void Clear()
        {
            Prefab = null;
            CreatedObject = null;
            Created = false;
            OnEnd = null;
        }
    }
}

using UnityEngine;

namespace TerrainEngine
{
    /// <summary>
    /// Unity-thread action that hands an object back to its GameObjectPool (PoolId -1: the pool it
    /// came from; an object no pool made is destroyed) and then closes itself. For an object a
    /// GameObjectProcessor spawned, its spawn scripts get OnRemove first.
    /// </summary>
    public class GameObjectPoolRemoveAction : IAction
    {
        public int PoolId = -1;
        public GameObject Object;
        public bool Spawned;

        public void Init(int PoolId, GameObject Object)
        {
            this.PoolId = PoolId;
            this.Object = Object;
            Spawned = false;
        }

        public void Init(GameObjectProcessor Processor, GameObject Object)
        {
            Init(-1, Object);
            Spawned = true;
        }

        /// <summary>
        /// Gives the spawn scripts of a spawned object their OnRemove, then releases the object.
        /// </summary>
        public static void Release(GameObject Object, int PoolId, bool Spawned)
        {
            if (Object == null)
                return;
            IGameObjectsScriptsContainer Scripts = Spawned ? Object.GetComponent<IGameObjectsScriptsContainer>() : null;
            if (Scripts != null)
            {
                for (int i = 0; i <= Scripts.ScriptsCount; i++)
                {
                    if (Scripts.Scripts[i] != null)
                        Scripts.Scripts[i].OnRemove(Scripts.Spawn);
                }
            }
            if (PoolId >= 0)
                GameObjectPool.Pools.array[PoolId].CloseObject(Object);
            else
                GameObjectPool.CloseGameObject(Object);
        }

        public override bool OnExecute(ActionThread Thread)
        {
            Release(Object, PoolId, Spawned);
            Close();
            return true;
        }

        public override void Clear()
        {
            Object = null;
            PoolId = -1;
            Spawned = false;
        }
    }
}

using System;
using System.Collections.Generic;

namespace TerrainEngine
{
    /// <summary>
    /// A set of named pools. Each worker thread has its own manager (ActionThread.Pool) and Pool is
    /// the shared one. Every pool of every manager is also listed in Pools, whose slot 0 is a
    /// placeholder, so a PoolInfoRef index is valid from any thread.
    /// </summary>
    public class PoolManager
    {
        public static FList<PoolInfo> Pools = CreateRegistry();
        public static readonly PoolManager Pool = new PoolManager();

        public static UnityPool UPool
        {
            get { return Pool.UnityPool; }
        }

        public readonly UnityPool UnityPool;
        private readonly Dictionary<string, int> Names = new Dictionary<string, int>();

        public PoolManager()
        {
            UnityPool = new UnityPool(this);
        }

        private static FList<PoolInfo> CreateRegistry()
        {
            FList<PoolInfo> List = new FList<PoolInfo>(64);
            List.Add(new PoolInfo("None", 0));
            return List;
        }

        public PoolInfoRef GetPool(string Name)
        {
            lock (Names)
            {
                int Index;
                if (!Names.TryGetValue(Name, out Index))
                {
                    lock (Pools)
                    {
                        Index = Pools.Count;
                        Pools.Add(new PoolInfo(Name, Index));
                    }
                    Names.Add(Name, Index);
                }
                return new PoolInfoRef(Index);
            }
        }

        /// <summary>
        /// With Shared the object comes from the shared manager's pool of that name (Pool), else
        /// from this manager's own.
        /// </summary>
        public T GetData<T>(string Name, bool Shared) where T : IPoolable, new()
        {
            return (Shared ? PoolManager.Pool : this).GetPool(Name).GetData<T>();
        }

        /// <summary>
        /// Calls Stat(name, created, enqueued, dequeued, deleted) for each pool of this manager.
        /// </summary>
        public void GetStats(Action<string, int, int, int, int> Stat)
        {
            lock (Names)
            {
                foreach (KeyValuePair<string, int> Pair in Names)
                {
                    PoolInfo P = Pools.array[Pair.Value];
                    Stat(P.Name, P.CreatedObject, P.Enqueue, P.Dequeue, P.Deleted);
                }
            }
        }

        /// <summary>
        /// Empties every pool and restarts its counters. Pools keep their index, so handles taken
        /// earlier stay valid.
        /// </summary>
        public static void Reset()
        {
            for (int i = 0; i < Pools.Count; i++)
                Pools.array[i].FreeMemory(true);
        }
    }
}

using System;

namespace TerrainEngine
{
    /// <summary>
    /// Releases pooled memory: objects waiting in pools that allow it are dropped, then the
    /// garbage collector runs.
    /// </summary>
    public static class MemoryAllocator
    {
        public static void CleanMemory()
        {
            for (int i = 0; i < PoolManager.Pools.Count; i++)
            {
                if (PoolManager.Pools.array[i].CanFreeMemory)
                    PoolManager.Pools.array[i].FreeMemory(false);
            }
            GC.Collect();
        }
    }
}

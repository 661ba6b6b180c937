namespace TerrainEngine
{
    /// <summary>
    /// Handle to a pool by its index in PoolManager.Pools. Index 0 means the pool was not fetched
    /// yet; it still works and uses the shared placeholder pool.
    /// </summary>
    public struct PoolInfoRef
    {
        public int Index;

        public PoolInfoRef(int Index)
        {
            this.Index = Index;
        }

        public T GetData<T>() where T : IPoolable, new()
        {
            return PoolManager.Pools.array[Index].GetData<T>();
        }

        public int CreatedObject
        {
            get { return PoolManager.Pools.array[Index].CreatedObject; }
        }
    }
}

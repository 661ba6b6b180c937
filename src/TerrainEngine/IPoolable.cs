namespace TerrainEngine
{
    /// <summary>
    /// Base of the objects that pools recycle. Close clears the object and hands it back to the pool
    /// that made it; an object made with new has no pool and is only cleared.
    /// </summary>
    public abstract class IPoolable
    {
        public PoolInfo Pool;

        public virtual void Clear()
        {

        }

        public virtual void Close()
        {
            Clear();
            if (Pool != null)
                Pool.CloseObject(this);
        }
    }
}

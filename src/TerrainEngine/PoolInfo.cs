using System.Collections.Generic;

namespace TerrainEngine
{
    /// <summary>
    /// One named pool of IPoolable objects. GetData reuses a closed object or makes a new one and
    /// marks it as belonging here; CloseObject takes it back. Calls are locked, so objects may be
    /// taken and closed from any thread.
    /// </summary>
    public class PoolInfo
    {
        public string Name;
        public int Index;
        public bool CanFreeMemory = true;
        public int CreatedObject, Enqueue, Dequeue, Deleted;
        private readonly Stack<IPoolable> Free = new Stack<IPoolable>();

        public PoolInfo(string Name, int Index)
        {
            this.Name = Name;
            this.Index = Index;
        }

        public T GetData<T>() where T : IPoolable, new()
        {
            T Obj = null;
            lock (Free)
            {
                if (Free.Count != 0 && Free.Peek() is T)
                {
                    Obj = (T)Free.Pop();
                    Dequeue++;
                }
                else
                {
                    CreatedObject++;
                }
            }
            if (Obj == null)
                Obj = new T();
            Obj.Pool = this;
            return Obj;
        }

        /// <summary>
        /// The object leaves the pool's care until it is handed out again, so closing it twice
        /// does not queue it twice.
        /// </summary>
        public void CloseObject(IPoolable Obj)
        {
            lock (Free)
            {
                if (Obj.Pool != this)
                    return;
                Obj.Pool = null;
                Free.Push(Obj);
                Enqueue++;
            }
        }

        /// <summary>
        /// Drops the waiting objects; with ResetStats the counters start again from zero.
        /// </summary>
        public void FreeMemory(bool ResetStats)
        {
            lock (Free)
            {
                Deleted += Free.Count;
                Free.Clear();
                if (ResetStats)
                    CreatedObject = Enqueue = Dequeue = Deleted = 0;
            }
        }
    }
}

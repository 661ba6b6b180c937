/*
 * Lets other threads hand items to a consumer. AddUnsafe and AddRangeUnsafe stage items in
 * Interdata under a lock, and Process moves them into List in arrival order. WaitingCount mirrors
 * the staged count so Process can skip locking when nothing is pending.
 */
using System.Collections.Generic;

namespace TerrainEngine
{
    public class TransitionList<T>
    {
        public List<T> Interdata;
        public List<T> List;
        public volatile int WaitingCount;

        public TransitionList()
        {
            Interdata = new List<T>();
            List = new List<T>();
            WaitingCount = 0;
        }

        public int Count
        {
            get { return List.Count; }
        }

        public int TotalCount
        {
            get { return List.Count + WaitingCount; }
        }

        /// <summary>
        /// The unlocked WaitingCount check is only a shortcut: an item added just after it is
        /// picked up by the next Process call.
        /// </summary>
        public void Process()
        {
            if (WaitingCount == 0) return;

            lock (Interdata)
            {
                List.AddRange(Interdata);
                Interdata.Clear();

                WaitingCount = 0;
            }
        }

        public void AddUnsafe(T obj)
        {
            lock (Interdata)
            {
                Interdata.Add(obj);
                WaitingCount = Interdata.Count;
            }
        }

        public void AddRangeUnsafe(T[] objs)
        {
            lock (Interdata)
            {
                Interdata.AddRange(objs);
                WaitingCount = Interdata.Count;
            }
        }

        /// <summary>
        /// This method, AddRangeSafe, Remove and ToArray use List without the lock, so they must
        /// not run at the same time as Process or each other.
        /// </summary>
        public void AddSafe(T obj)
        {
            List.Add(obj);
        }

        public void AddRangeSafe(T[] obj)
        {
            List.AddRange(obj);
        }

        public bool Remove(T obj)
        {
            return List.Remove(obj);
        }

        public void Clear()
        {
            List.Clear();
            lock (Interdata)
            {
                Interdata.Clear();
                WaitingCount = 0;
            }
        }

        public T[] ToArray()
        {
            return List.ToArray();
        }
    }
}

/*
 * Uses the same staging scheme as TransitionList but feeds a Queue. Other threads add to Interdata
 * under a lock, and Process enqueues the staged items in the order they arrived; the consumer then
 * dequeues from List directly.
 */
using System.Collections.Generic;

namespace TerrainEngine
{
    public class TransitionQueue<T>
    {
        public List<T> Interdata;
        public Queue<T> List;
        public volatile int WaitingCount;

        public TransitionQueue()
        {
            Interdata = new List<T>();
            List = new Queue<T>();
            WaitingCount = 0;
        }

        public int Count
        {
            get { return List.Count; }
        }

        /// <summary>
        /// List is a plain Queue with no lock, so dequeuing from it must not overlap this method.
        /// </summary>
        public void Process()
        {
            if (WaitingCount == 0) return;

            lock (Interdata)
            {
                for (int i = 0; i < Interdata.Count; i++)
                {
                    List.Enqueue(Interdata[i]);
                }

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
        /// The queue is cleared outside the lock, while staged items are discarded under it.
        /// </summary>
        public void Clear()
        {
            List.Clear();
            lock (Interdata)
            {
                Interdata.Clear();
                WaitingCount = 0;
            }
        }
    }
}

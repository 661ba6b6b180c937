using System;
using System.Collections.Generic;

namespace TerrainEngine
{
    /// <summary>
    /// Growable list whose backing array is public, so items can be read and changed in place and
    /// the array can be locked. Count may be set directly after writing into the array; Length is
    /// the same item count. Every add grows the array when it is full.
    /// </summary>
    public class FList<T>
    {
        public T[] array;
        public int Count;
        public int GrowBy;

        public FList() : this(4, 0)
        {
        }

        public FList(int Capacity) : this(Capacity, 0)
        {
        }

        /// <summary>
        /// GrowBy is the number of slots added when the array is full; 0 doubles it.
        /// </summary>
        public FList(int Capacity, int GrowBy)
        {
            array = new T[Math.Max(1, Capacity)];
            this.GrowBy = GrowBy;
        }

        public FList(FList<T> Copy) : this(Copy.Count, Copy.GrowBy)
        {
            Array.Copy(Copy.array, array, Copy.Count);
            Count = Copy.Count;
        }

        public int Length
        {
            get { return Count; }
        }

        /// <summary>
        /// Makes room for Extra more items after Count.
        /// </summary>
        public void CheckArray(int Extra)
        {
            int Needed = Count + Extra;
            if (Needed <= array.Length)
                return;
            int Size = GrowBy > 0 ? array.Length + GrowBy : array.Length * 2;
            Array.Resize(ref array, Math.Max(Size, Needed));
        }

        public void Add(T Item)
        {
            if (Count == array.Length)
                CheckArray(1);
            // The item is stored before it is counted, so a reader on another thread never
            // meets an empty slot.
            array[Count] = Item;
            Count++;
        }

        public void AddSafe(T Item)
        {
            Add(Item);
        }

        public void AddUnsafe(T Item)
        {
            Add(Item);
        }

        public void AddSafe(T A, T B, T C, T D)
        {
            CheckArray(4);
            array[Count++] = A;
            array[Count++] = B;
            array[Count++] = C;
            array[Count++] = D;
        }

        public void AddRange(FList<T> Items)
        {
            CheckArray(Items.Count);
            Array.Copy(Items.array, 0, array, Count, Items.Count);
            Count += Items.Count;
        }

        public void AddRange(T[] Items)
        {
            CheckArray(Items.Length);
            Array.Copy(Items, 0, array, Count, Items.Length);
            Count += Items.Length;
        }

        public int IndexOf(T Item)
        {
            return Array.IndexOf(array, Item, 0, Count);
        }

        public bool Contains(T Item)
        {
            return IndexOf(Item) >= 0;
        }

        public bool Remove(T Item)
        {
            int Index = IndexOf(Item);
            if (Index < 0)
                return false;
            RemoveAt(Index);
            return true;
        }

        public void RemoveAt(int Index)
        {
            Count--;
            if (Index < Count)
                Array.Copy(array, Index + 1, array, Index, Count - Index);
            array[Count] = default(T);
        }

        public void Sort(IComparer<T> Comparer)
        {
            Array.Sort(array, 0, Count, Comparer);
        }

        public T[] ToArray()
        {
            T[] Result = new T[Count];
            Array.Copy(array, Result, Count);
            return Result;
        }

        /// <summary>
        /// Empties the list and drops the references it held.
        /// </summary>
        public void Clear()
        {
            Array.Clear(array, 0, array.Length);
            Count = 0;
        }

        /// <summary>
        /// Empties the list but leaves the old items in the array.
        /// </summary>
        public void ClearFast()
        {
            Count = 0;
        }
    }
}

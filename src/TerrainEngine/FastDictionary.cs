/*
 * Chained hash map. Buckets holds the index of the first entry of each chain, and each entry links
 * to the next through next, with -1 ending a chain. Add appends at Count and nothing removes a
 * single pair, so the entry array stays dense. Grow doubles the arrays and relinks every entry.
 */
using System.Collections.Generic;

namespace TerrainEngine
{
    /// <summary>
    /// Hash map whose entries are kept dense in insertion order: entries[0..Count-1] are every
    /// stored pair, so callers can walk them directly.
    /// </summary>
    public class FastDictionary<K, V>
    {
        public struct Entry
        {
            public K key;
            public V value;
            public int next;
        }

        public Entry[] entries;
        public int Count;
        private int[] Buckets;
        private readonly IEqualityComparer<K> Comparer = EqualityComparer<K>.Default;

        public FastDictionary() : this(8)
        {
        }

        public FastDictionary(int Capacity)
        {
            if (Capacity < 2)
                Capacity = 2;
            entries = new Entry[Capacity];
            Buckets = new int[Capacity];
            for (int i = 0; i < Capacity; i++)
                Buckets[i] = -1;
        }

        private int Bucket(K Key)
        {
            // The mask clears the sign bit so a negative hash code still gives a valid bucket; for
            // example, hash 13 with 8 buckets lands in bucket 5.
            return (Comparer.GetHashCode(Key) & 0x7FFFFFFF) % Buckets.Length;
        }

        private int Find(K Key)
        {
            // Walks the chain from the bucket head until -1, comparing keys with the default
            // comparer.
            for (int i = Buckets[Bucket(Key)]; i >= 0; i = entries[i].next)
            {
                if (Comparer.Equals(entries[i].key, Key))
                    return i;
            }
            return -1;
        }

        public bool TryGetValue(K Key, out V Value)
        {
            int i = Find(Key);
            Value = i >= 0 ? entries[i].value : default(V);
            return i >= 0;
        }

        public bool ContainsKey(K Key)
        {
            return Find(Key) >= 0;
        }

        /// <summary>
        /// The indexer can only be set; reads go through TryGetValue.
        /// </summary>
        public V this[K Key]
        {
            set { Add(Key, value); }
        }

        /// <summary>
        /// Adds a new pair; a key that is already present gets its value replaced.
        /// </summary>
        public void Add(K Key, V Value)
        {
            int i = Find(Key);
            if (i >= 0)
            {
                entries[i].value = Value;
                return;
            }
            // The arrays grow before the new entry is written, so entries[Count] always exists.
            if (Count == entries.Length)
                Grow();
            int b = Bucket(Key);
            entries[Count].key = Key;
            entries[Count].value = Value;
            // The new entry is pushed onto the front of its bucket's chain.
            entries[Count].next = Buckets[b];
            Buckets[b] = Count;
            Count++;
        }

        private void Grow()
        {
            System.Array.Resize(ref entries, entries.Length * 2);
            // Buckets is rebuilt at the new length, and since the bucket count changed, every
            // stored entry is relinked.
            Buckets = new int[entries.Length];
            for (int i = 0; i < Buckets.Length; i++)
                Buckets[i] = -1;
            for (int i = 0; i < Count; i++)
            {
                int b = Bucket(entries[i].key);
                entries[i].next = Buckets[b];
                Buckets[b] = i;
            }
        }

        public void Clear()
        {
            // Only the used entries are cleared; the capacity is kept for reuse.
            System.Array.Clear(entries, 0, Count);
            for (int i = 0; i < Buckets.Length; i++)
                Buckets[i] = -1;
            Count = 0;
        }
    }
}

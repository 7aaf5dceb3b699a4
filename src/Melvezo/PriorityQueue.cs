/*
 * Keeps key-value pairs in one list sorted by key, so the smallest key is always at index 0 and
 * each enqueue scans for its place.
 */
using System;
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// Values ordered by key, smallest first; equal keys keep their enqueue order.
    /// </summary>
    public class PriorityQueue<TKey, TValue> where TKey : IComparable<TKey>
    {
        private readonly List<KeyValuePair<TKey, TValue>> items = new List<KeyValuePair<TKey, TValue>>();

        public int Count
        {
            get { return items.Count; }
        }

        public void Enqueue(TKey key, TValue value)
        {
            // The first strictly greater key marks the slot, so equal keys queue behind earlier
            // ones. With keys 1,3,3,5 a new 3 goes to index 3, before 5; with no greater key, -1
            // appends at the end.
            int index = items.FindIndex(kv => key.CompareTo(kv.Key) < 0);
            items.Insert(index < 0 ? items.Count : index, new KeyValuePair<TKey, TValue>(key, value));
        }

        public TValue PeekValue()
        {
            // On an empty queue this and Dequeue throw from the list indexer.
            return items[0].Value;
        }

        public TValue Dequeue()
        {
            var value = items[0].Value;
            items.RemoveAt(0);
            return value;
        }

        public bool Remove(TValue value)
        {
            int index = items.FindIndex(kv => EqualityComparer<TValue>.Default.Equals(kv.Value, value));
            if (index < 0)
                return false;
            items.RemoveAt(index);
            return true;
        }
    }
}

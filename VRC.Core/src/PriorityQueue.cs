/*
 * Items live in one list laid out as an implicit binary tree, where item i has children at 2i+1
 * and 2i+2 and the smallest item sits at index 0. Push appends and sifts up. Pop and Remove copy
 * the last item into the freed slot, shrink the list, then restore order from that slot.
 */
using System;
using System.Collections.Generic;

namespace VRC.Core
{
    /// <summary>
    /// A min-first binary heap ordered by the items' CompareTo. Remove finds an item by Equals.
    /// Not thread safe; ApiCache guards it with its own lock.
    /// </summary>
    public class PriorityQueue<T> where T : IComparable<T>
    {
        private readonly List<T> heap = new List<T>();

        public void Push(T item)
        {
            heap.Add(item);
            SiftUp(heap.Count - 1);
        }

        public bool Peek(out T item)
        {
            // On an empty heap, item is default(T) and the result is false.
            item = heap.Count > 0 ? heap[0] : default;
            return heap.Count > 0;
        }

        public bool Pop(out T item)
        {
            if (!Peek(out item)) return false;
            RemoveAt(0);
            return true;
        }

        /// <summary>
        /// Linear scan, O(n); only the first equal item is removed.
        /// </summary>
        public bool Remove(T item)
        {
            var comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < heap.Count; i++)
            {
                if (!comparer.Equals(heap[i], item)) continue;
                RemoveAt(i);
                return true;
            }
            return false;
        }

        public void Clear() => heap.Clear();

        private void RemoveAt(int index)
        {
            int last = heap.Count - 1;
            heap[index] = heap[last];
            heap.RemoveAt(last);
            // The removed slot was the last one, so no item moved and order already holds.
            if (index == last) return;
            // The item moved from the end may be smaller than its new parent or larger than its
            // children, so both sifts run; at most one of them moves it.
            SiftUp(index);
            SiftDown(index);
        }

        private void SiftUp(int index)
        {
            while (index > 0)
            {
                // For example, indexes 5 and 6 both have parent 2.
                int parent = (index - 1) / 2;
                if (heap[index].CompareTo(heap[parent]) >= 0) return;
                Swap(index, parent);
                index = parent;
            }
        }

        private void SiftDown(int index)
        {
            while (true)
            {
                int smallest = index;
                int left = 2 * index + 1, right = left + 1;
                if (left < heap.Count && heap[left].CompareTo(heap[smallest]) < 0) smallest = left;
                if (right < heap.Count && heap[right].CompareTo(heap[smallest]) < 0) smallest = right;
                // Neither child is smaller, so the item is in place.
                if (smallest == index) return;
                Swap(index, smallest);
                index = smallest;
            }
        }

        private void Swap(int a, int b) => (heap[a], heap[b]) = (heap[b], heap[a]);
    }
}

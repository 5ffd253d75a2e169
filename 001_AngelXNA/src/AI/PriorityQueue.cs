/*
 * A binary heap kept in an array, with the greatest element under the comparer at index 0. Enqueue
 * writes the item into the first free slot and sifts it up toward the root. Dequeue and Remove
 * both go through RemoveAt, which moves the last element into the freed slot and restores the heap
 * order. The array doubles in size when it is full and never shrinks.
 */
using System;
using System.Collections.Generic;

namespace AngelXNA.AI
{
    /// <summary>
    /// Binary heap ordered by a comparer: the element that compares greatest is at the top and is
    /// dequeued first. The indexer reads the heap storage in its internal order.
    /// </summary>
    public class PriorityQueue<T>
    {
        /// <summary>
        /// A positive result puts x nearer the top than y. On a zero result nothing moves, so equal
        /// elements come out in no fixed order.
        /// </summary>
        public interface IPriorityQueueComparer<U>
        {
            int Compare(ref U x, ref U y);
        }

        public interface IPriorityQueueEqualityComparer<U>
        {
            bool Equals(ref U x, ref U y);
        }

        private T[] m_heap;
        private int m_count;
        private IPriorityQueueComparer<T> m_comparer;

        public PriorityQueue(int capacity, IPriorityQueueComparer<T> comparer)
        {
            // A capacity of at least 1 means the doubling in Enqueue always grows the array, for
            // example from 1 to 2.
            m_heap = new T[Math.Max(1, capacity)];
            m_comparer = comparer;
        }

        public int Count
        {
            get { return m_count; }
        }

        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= m_count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                return m_heap[index];
            }
        }

        public void Clear()
        {
            // Only the used slots are reset, so the heap drops its references to the removed
            // items.
            Array.Clear(m_heap, 0, m_count);
            m_count = 0;
        }

        public void Enqueue(ref T item)
        {
            if (m_count == m_heap.Length)
            {
                Array.Resize(ref m_heap, m_heap.Length * 2);
            }
            m_heap[m_count] = item;
            // SiftUp compares only with ancestors, so it can run before m_count grows.
            SiftUp(m_count);
            ++m_count;
        }

        public T Dequeue()
        {
            if (m_count == 0)
            {
                throw new InvalidOperationException("The queue is empty.");
            }
            T top = m_heap[0];
            RemoveAt(0);
            return top;
        }

        /// <summary>
        /// Removes the first stored element equal to item under the given comparer. Returns
        /// whether one was found.
        /// </summary>
        public bool Remove(T item, IPriorityQueueEqualityComparer<T> equalityComparer)
        {
            // Linear scan in storage order, so the match found is not necessarily the one nearest
            // the top.
            for (int i = 0; i < m_count; ++i)
            {
                if (equalityComparer.Equals(ref m_heap[i], ref item))
                {
                    RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        private void RemoveAt(int index)
        {
            --m_count;
            if (index != m_count)
            {
                // The moved element may be smaller than its new children or, away from the root,
                // greater than its new parent. At most one of the two sifts moves it.
                m_heap[index] = m_heap[m_count];
                m_heap[m_count] = default(T);
                SiftDown(index);
                SiftUp(index);
            }
            else
            {
                m_heap[m_count] = default(T);
            }
        }

        private void SiftUp(int index)
        {
            while (index > 0)
            {
                // Slots 5 and 6 both have parent (5-1)/2 = (6-1)/2 = 2.
                int parent = (index - 1) / 2;
                if (m_comparer.Compare(ref m_heap[index], ref m_heap[parent]) <= 0)
                {
                    break;
                }
                Swap(index, parent);
                index = parent;
            }
        }

        private void SiftDown(int index)
        {
            while (true)
            {
                int left = 2 * index + 1;
                if (left >= m_count)
                {
                    break;
                }
                int best = left;
                int right = left + 1;
                // The right child is chosen only when it is strictly greater, so on a tie the left
                // child is taken.
                if (right < m_count && m_comparer.Compare(ref m_heap[right], ref m_heap[left]) > 0)
                {
                    best = right;
                }
                if (m_comparer.Compare(ref m_heap[best], ref m_heap[index]) <= 0)
                {
                    break;
                }
                Swap(index, best);
                index = best;
            }
        }

        private void Swap(int a, int b)
        {
            T temp = m_heap[a];
            m_heap[a] = m_heap[b];
            m_heap[b] = temp;
        }
    }
}

using System.Collections;
using System.Collections.Generic;

namespace Brivizo.Collections
{
    /// <summary>
    /// Keeps the last <c>capacity</c> items added; enumerates them newest first.
    /// </summary>
    public class Buffer<T> : IEnumerable<T>
    {
        readonly T[] items;
        // Index the next item goes to.
        int next;

        /// <summary>
        /// An empty buffer holding at most capacity items.
        /// </summary>
        public Buffer(int capacity)
        {
            items = new T[capacity];
        }

        /// <summary>
        /// The number of items held.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Adds an item, dropping the oldest when full.
        /// </summary>
        public void Add(T item)
        {
            if (items.Length == 0)
                return;
            items[next] = item;
            next = (next + 1) % items.Length;
            if (Count < items.Length)
                Count++;
        }

        /// <summary>
        /// The items, newest first.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 1; i <= Count; i++)
                yield return items[(next - i + items.Length) % items.Length];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

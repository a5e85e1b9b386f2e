namespace LORVIVIO.Base.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Queue of values ordered by priority: the priority the comparer sorts first comes out first,
    /// and values of equal priority come out in the order they were queued. Enumerating gives the
    /// entries in that same order.
    /// </summary>
    public class PriorityQueue<TPriority, TValue> : IEnumerable<KeyValuePair<TPriority, TValue>>
    {
        #region Member Data
        /// <summary>
        /// Values of each priority, in queue order.
        /// </summary>
        private readonly SortedDictionary<TPriority, List<TValue>> _entries;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Number of values queued.
        /// </summary>
        public int Count
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// An empty queue ordered by the comparer.
        /// </summary>
        public PriorityQueue(IComparer<TPriority> comparer)
        {
            this._entries = new SortedDictionary<TPriority, List<TValue>>(comparer);
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Queues a value behind the values of the same priority.
        /// </summary>
        public void Enqueue(TPriority priority, TValue value)
        {
            List<TValue> values;
            if (!this._entries.TryGetValue(priority, out values))
            {
                values = new List<TValue>();
                this._entries.Add(priority, values);
            }
            values.Add(value);
            ++this.Count;
        }

        /// <summary>
        /// Takes the first value out of the queue.
        /// </summary>
        /// <exception cref="InvalidOperationException">If the queue is empty.</exception>
        public TValue DequeueValue()
        {
            if (0 == this.Count)
                throw (new InvalidOperationException("The queue is empty."));

            KeyValuePair<TPriority, List<TValue>> first = this._entries.First();
            TValue value = first.Value[0];
            this.RemoveAt(first.Key, first.Value, 0);
            return (value);
        }

        /// <summary>
        /// Removes the first queued value equal to the entry's value with the entry's priority.
        /// </summary>
        /// <returns>False if there is no such entry.</returns>
        public bool Remove(KeyValuePair<TPriority, TValue> entry)
        {
            List<TValue> values;
            if (!this._entries.TryGetValue(entry.Key, out values))
                return (false);

            int index = values.IndexOf(entry.Value);
            if (index < 0)
                return (false);

            this.RemoveAt(entry.Key, values, index);
            return (true);
        }

        /// <summary>
        /// Enumerates the entries in queue order.
        /// </summary>
        public IEnumerator<KeyValuePair<TPriority, TValue>> GetEnumerator()
        {
            foreach (KeyValuePair<TPriority, List<TValue>> entry in this._entries)
            {
                foreach (TValue value in entry.Value)
                    yield return (new KeyValuePair<TPriority, TValue>(entry.Key, value));
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (this.GetEnumerator());
        }
        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Removes a value, and its priority once it holds no more values.
        /// </summary>
        private void RemoveAt(TPriority priority, List<TValue> values, int index)
        {
            values.RemoveAt(index);
            if (0 == values.Count)
                this._entries.Remove(priority);
            --this.Count;
        }
        #endregion // Private Methods
    }
}

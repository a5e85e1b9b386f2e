using System;
using System.Collections.Generic;

namespace LORVIVIO.Telemetry.Channels
{
    /// <summary>
    /// Buffers telemetry messages in memory before sending onward to the dispatcher.
    /// </summary>
    internal sealed class TelemetryBuffer
    {
        /// <summary>
        /// Gets the number items currently in the buffer.
        /// </summary>
        internal int Count => _queue.Count;

        /// <summary>
        /// Removes all telemetry items from the buffer and returns them, oldest first.
        /// </summary>
        internal IList<ITelemetry> Dequeue()
        {
            // The capacity is read outside the lock, so it is only a sizing hint and may differ
            // from the number actually dequeued.
            IList<ITelemetry> result = new List<ITelemetry>(_queue.Count);

            // Draining under the lock ensures an Enqueue never interleaves with the drain, so each
            // record is returned exactly once. An empty buffer yields an empty list.
            lock (_queueLock)
            {
                while (_queue.Count > 0)
                {
                    ITelemetry telemetry = _queue.Dequeue();
                    result.Add(telemetry);
                }
            }

            return result;
        }

        /// <summary>
        /// Adds the specified telemetry message to the back of the queue.
        /// </summary>
        /// <param name="telemetry">
        /// The telemetry message to add.
        /// </param>
        internal void Enqueue(ITelemetry telemetry)
        {
            lock (_queueLock)
            {
                _queue.Enqueue(telemetry);
            }
        }

        private readonly Queue<ITelemetry> _queue = new Queue<ITelemetry>();
        private readonly object _queueLock = new object();
    }
}

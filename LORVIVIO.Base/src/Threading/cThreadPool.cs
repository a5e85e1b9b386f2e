using System;
using System.Collections.Generic;
using System.Threading;

namespace LORVIVIO.Base.Threading
{
    /// <summary>
    /// Fixed-size pool of background worker threads that run queued work items in the order
    /// they were queued.
    /// </summary>
    public class cThreadPool : IDisposable
    {
        #region Properties
        /// <summary>
        /// The pool's threads, each with the state object of the work item it runs (null while
        /// idle).
        /// </summary>
        public Dictionary<Thread, Object> Threads { get; private set; }
        #endregion // Properties

        #region Member Data
        private readonly Queue<KeyValuePair<Func<Object, Object>, Object>> m_queue =
            new Queue<KeyValuePair<Func<Object, Object>, Object>>();
        private bool m_bShutdown;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Starts a pool of the given number of threads.
        /// </summary>
        public cThreadPool(int threadCount)
        {
            this.Threads = new Dictionary<Thread, Object>();
            for (int i = 0; i < threadCount; ++i)
            {
                Thread thread = new Thread(Work) { IsBackground = true, Name = String.Format("cThreadPool {0}", i) };
                lock (this.Threads)
                    this.Threads.Add(thread, null);
                thread.Start();
            }
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Queues a work item; a free thread calls it with the state object.
        /// </summary>
        public void QueueWorkItem(Func<Object, Object> callback, Object state)
        {
            lock (m_queue)
            {
                m_queue.Enqueue(new KeyValuePair<Func<Object, Object>, Object>(callback, state));
                Monitor.Pulse(m_queue);
            }
        }

        /// <summary>
        /// Lets the threads end once the queued items are done.
        /// </summary>
        public void Dispose()
        {
            lock (m_queue)
            {
                m_bShutdown = true;
                Monitor.PulseAll(m_queue);
            }
        }
        #endregion // Controller Methods

        #region Private Methods
        private void Work()
        {
            while (true)
            {
                KeyValuePair<Func<Object, Object>, Object> item;
                lock (m_queue)
                {
                    while (m_queue.Count == 0 && !m_bShutdown)
                        Monitor.Wait(m_queue);
                    if (m_queue.Count == 0)
                        return;
                    item = m_queue.Dequeue();
                }
                lock (this.Threads)
                    this.Threads[Thread.CurrentThread] = item.Value;
                try
                {
                    item.Key(item.Value);
                }
                finally
                {
                    lock (this.Threads)
                        this.Threads[Thread.CurrentThread] = null;
                }
            }
        }
        #endregion // Private Methods
    } // cThreadPool
} // LORVIVIO.Base.Threading namespace

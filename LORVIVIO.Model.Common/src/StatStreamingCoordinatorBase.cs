using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LORVIVIO.Base.ConfigParser;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// Base class for the coordinators that load statistics onto streamable objects. Tasks run at
    /// once on the calling thread, or are queued for the coordinator's own thread, which runs
    /// the derived class's ProcessTasks loop.
    /// </summary>
    public abstract class StatStreamingCoordinatorBase : IDisposable
    {
        #region Properties
        /// <summary>
        /// Name of the coordinator, used to name its thread.
        /// </summary>
        protected abstract string CoordinatorName { get; }

        /// <summary>
        /// The game view the coordinator was created with.
        /// </summary>
        public ConfigGameView GameView { get; private set; }

        /// <summary>
        /// Tasks waiting to run on the coordinator's thread.
        /// </summary>
        protected BlockingCollection<Task> TaskQueue { get; private set; }

        /// <summary>
        /// Cancels the tasks that have not yet run when the coordinator is disposed.
        /// </summary>
        protected CancellationTokenSource TaskCancellationSouce { get; private set; }
        #endregion // Properties

        #region Member Data
        private Thread m_thread;
        #endregion // Member Data

        #region Constructor(s)
        protected StatStreamingCoordinatorBase(ConfigGameView gv)
        {
            this.GameView = gv;
            this.TaskQueue = new BlockingCollection<Task>();
            this.TaskCancellationSouce = new CancellationTokenSource();
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Runs the task now on this thread, or queues it for the coordinator's thread (started
        /// on first use).
        /// </summary>
        protected void ExecuteTask(Task task, bool async)
        {
            if (async)
            {
                lock (this.TaskQueue)
                {
                    if (m_thread == null)
                    {
                        m_thread = new Thread(this.ProcessTasks);
                        m_thread.IsBackground = true;
                        m_thread.Start();
                    }
                }
                this.TaskQueue.Add(task);
            }
            else
            {
                task.RunSynchronously();
                task.Wait();
                task.Dispose();
            }
        }

        /// <summary>
        /// Runs the queued tasks; the coordinator's thread entry.
        /// </summary>
        protected abstract void ProcessTasks();

        /// <summary>
        /// Whether every requested stat is already loaded on the object.
        /// </summary>
        protected bool AreRequestedStatsLoaded(IStreamableObject obj, IEnumerable<StreamableStat> requestedStats)
        {
            return obj.AreStatsLoaded(requestedStats);
        }

        /// <summary>
        /// The requested stats the object has not yet loaded.
        /// </summary>
        protected IEnumerable<StreamableStat> StatsRequiredForObject(IStreamableObject obj, IEnumerable<StreamableStat> requestedStats)
        {
            return requestedStats.Where(stat => !obj.IsStatLoaded(stat));
        }

        /// <summary>
        /// Cancels the tasks not yet run and ends the coordinator's thread.
        /// </summary>
        public virtual void Dispose()
        {
            this.TaskCancellationSouce.Cancel();
            this.TaskQueue.CompleteAdding();
        }
        #endregion // Methods
    } // StatStreamingCoordinatorBase
} // LORVIVIO.Model.Common namespace

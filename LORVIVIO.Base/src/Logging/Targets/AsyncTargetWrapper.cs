using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging.Targets
{
    /// <summary>
    /// Asynchronous target wrapper that keeps messages until they
    /// can be processed in asynchronous operations.
    /// </summary>
    public class AsyncTargetWrapper : LogTargetBase
    {
        /// <summary>
        /// Creates a wrapper that forwards messages to the wrapped target on a background task.
        /// </summary>
        /// <param name="wrappedTarget">Target that receives the queued messages.</param>
        public AsyncTargetWrapper(ILogTarget wrappedTarget)
            : base(true, true, true)
        {
            // Rejected here because the background task dereferences the target without any
            // further check.
            if (null == wrappedTarget)
                throw new ArgumentNullException("wrappedTarget");
            
            this._wrappedTarget = wrappedTarget;
            // With no bound given, Add never blocks, so callers are not slowed down however much
            // the wrapped target lags.
            this._messageQueue = new BlockingCollection<LogMessageEventArgs> ();
            // LongRunning asks for a dedicated thread, because the consumer blocks for the whole
            // lifetime of the wrapper.
            this._processTask = Task.Factory.StartNew(MessageQueueProcessor, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Indicates whether this target has Queued messages waiting to be processed
        /// </summary>
        public Boolean HasQueuedMessages
        {
            // This is a snapshot only. A message just taken from the queue may still be in
            // progress.
            get { return this._messageQueue.Count != 0; }
        }

        /// <summary>
        /// Queues a log message for processing.
        /// </summary>
        /// <param name="args"></param>
        protected sealed override void ProcessMessageCore(LogMessageEventArgs args)
        {
            this._messageQueue.Add(args);
        }

        /// <summary>
        /// Stops accepting messages, waits for the queue to drain and shuts down the wrapped target.
        /// </summary>
        public override void Shutdown()
        {
            // Order matters. Completing adding ends the consuming loop once the queue is empty.
            // Waiting lets pending messages reach the wrapped target before it is shut down. Any
            // further Add throws.
            this._messageQueue.CompleteAdding();
            this._processTask.Wait();
            base.Shutdown();
            this._wrappedTarget.Shutdown();
        }

        /// <summary>
        /// Task to consume the blocking collection and dequeue messages to process
        /// </summary>
        private void MessageQueueProcessor()
        {
            // Blocks while the queue is empty, and finishes only after CompleteAdding has been
            // called and the queue has been drained. A message the wrapped target throws on is
            // dropped, and the loop goes on with the next one.
            foreach (LogMessageEventArgs eventArgs in this._messageQueue.GetConsumingEnumerable())
            {
                try
                {
                    this._wrappedTarget.ProcessMessages(new LogMessage(eventArgs, null));
                }
                catch (Exception)
                {
                }
            }
        }

        #region Member Data
        /// <summary>
        /// Queue of messages to be processed.
        /// </summary>
        private readonly BlockingCollection<LogMessageEventArgs> _messageQueue;

        /// <summary>
        /// Task that is responsible for processing the queued messages.
        /// </summary>
        private readonly Task _processTask;

        /// <summary>
        /// Wrapped log target.
        /// </summary>
        private readonly ILogTarget _wrappedTarget;
        #endregion // Member Data
    }

} // LORVIVIO.Base.Logging.Targets namespace

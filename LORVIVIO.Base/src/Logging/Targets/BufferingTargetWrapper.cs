#region Imports
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using LORVIVIO.Base.Logging.Model;
using Timer = System.Timers.Timer;
#endregion // Imports

namespace LORVIVIO.Base.Logging.Targets
{
    /// <summary>
    /// A target proxy that buffers and defers writing to the wrapped target until the time, number of messages or
    /// other specified criteria.
    /// </summary>
    public class BufferingTargetWrapper : TargetWrapperBase, IDisposable
    {
        #region Fields
        /// <summary>
        /// Used when no limit is set: 1000 buffered messages trigger a flush.
        /// </summary>
        private const int DefaultMessageLimit = 1000;

        private readonly object _messageBufferLock = new object();
        private readonly ISet<LogLevel> _flushOnMessageLevels;
        /// <summary>
        /// The timer's interval starts at the System.Timers default and the timer is not started
        /// until FlushTimeout is set to a non-zero value. Its Elapsed handler runs on a thread-pool
        /// thread.
        /// </summary>
        private readonly Timer _flushTimer;
        private readonly Queue<LogMessage> _messageBuffer;
        /// <summary>
        /// When this is non-null, timer-driven flushes are marshalled onto it with Send, which
        /// blocks the timer thread until the flush has finished.
        /// </summary>
        private readonly SynchronizationContext _syncContext;

        private uint _bufferMessageLimit;
        private TimeSpan _flushTimeout;
        private bool _isShutdown;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="BufferingTargetWrapper"/> class to initialise all properties to their defaults.
        /// </summary>
        /// <param name="wrappedTarget">The wrapped log target.</param>
        /// <param name="syncContext">The synchronization context used for non-blocking message log writes.</param>
        public BufferingTargetWrapper(ILogTarget wrappedTarget, SynchronizationContext syncContext = null) : base(wrappedTarget)
        {
            this._bufferMessageLimit = DefaultMessageLimit;

            this._flushTimer = new Timer();
            this._flushTimer.Elapsed += OnFlushTimerElapsed;

            this._flushOnMessageLevels = new HashSet<LogLevel>();
            this._messageBuffer = new Queue<LogMessage>();
            this._syncContext = syncContext;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the maximum amount of messages to buffer before the buffer is flushed and the number of messages is not reached.
        /// </summary>
        public uint BufferMessageLimit
        {
            get
            {
                return this._bufferMessageLimit;
            }

            set
            {
                // Lowering the limit below the current number of buffered messages flushes at
                // once. Flush takes the same lock again, which works because Monitor locks are
                // re-entrant.
                if (this._bufferMessageLimit != value)
                {
                    this._bufferMessageLimit = value;

                    lock (_messageBufferLock)
                    {
                        // A limit of 0 means every message triggers a flush.
                        if (this._messageBuffer.Count >= this._bufferMessageLimit)
                        {
                            this.Flush();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets a collection of <see cref="LogLevel"/> values where if <see cref="ILogMessage"/> object contains thie value they trigger a flush of the message buffer to the wrapped target.
        /// </summary>
        public ISet<LogLevel> FlushOnMessageLevels
        {
            get { return this._flushOnMessageLevels; }
        }

        /// <summary>
        /// Gets or sets a time period where if the buffer time limit is reached before the message limit the buffer is flushed to the wrapped target.
        /// </summary>
        public TimeSpan FlushTimeout
        {
            get
            {
                return this._flushTimeout;
            }

            set
            {
                if (this._flushTimeout != value)
                {
                    this._flushTimeout = value;
                    if (value != TimeSpan.Zero)
                    {
                        this._flushTimer.Interval = value.TotalMilliseconds;
                        if (!this._flushTimer.Enabled)
                        {
                            this._flushTimer.Start();
                        }
                    }
                    else
                    {
                        this._flushTimer.Stop();
                    }
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Flushes any pending output by calling the wrapped targets <see cref="Flush"/> method.
        /// </summary>
        /// <remarks>Only available when called from the managed thread.</remarks>
        public override void Flush()
        {
            // After shutdown the timer has been disposed, so flushing is skipped and any messages
            // still buffered are dropped.
            if (this._isShutdown)
            {
                return;
            }

            // Stop the flush timer so it wont also be running
            this._flushTimer.Stop();

            // The buffer is copied and cleared under the lock, but the wrapped target is called
            // outside it, so other threads can keep buffering while a write is slow.
            LogMessage[] bufferedMessages;
            lock (_messageBufferLock)
            {
                bufferedMessages = this._messageBuffer.ToArray();
                this._messageBuffer.Clear();
            }

            if (bufferedMessages.Any())
            {
                this.WrappedTarget.ProcessMessages(bufferedMessages);
            }

            // The timer is restarted only when an interval is set. If the wrapped target throws,
            // the restart is skipped and the timer stays stopped.
            if (this._flushTimeout != TimeSpan.Zero)
            {
                this._flushTimer.Start();
            }
        }

        /// <summary>
        /// Stops the flush timer and shuts down the wrapped target.
        /// </summary>
        public override void Shutdown()
        {
            if (this._isShutdown)
            {
                return;
            }

            // The handler is unhooked first, so a timer tick that fires during shutdown cannot
            // start a new flush.
            this._flushTimer.Elapsed -= OnFlushTimerElapsed;

            // The base shutdown flushes the buffer before the wrapped target shuts down.
            base.Shutdown();

            this._flushTimer.Dispose();
            // The flag is set last, so if base.Shutdown throws, calling Shutdown again will retry
            // it.
            this._isShutdown = true;
        }

        public void Dispose()
        {
            this.Shutdown();
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Buffers the specified messages and flushes the buffer when a flush level or the message limit is reached.
        /// </summary>
        /// <param name="messages">The messages to buffer.</param>
        protected sealed override void ProcessMessagesCore(params LogMessage[] messages)
        {
            bool forceFlush = false;
            lock (_messageBufferLock)
            {
                // Messages are queued in arrival order. A single message at one of the flush
                // levels causes the whole buffer to be flushed after the batch has been enqueued.
                foreach (var message in messages)
                {
                    this._messageBuffer.Enqueue(message);

                    forceFlush |= this._flushOnMessageLevels.Contains(message.Level);
                }

                // Uses >= so that a buffer already over the limit, for example after the limit was
                // lowered, still triggers a flush.
                forceFlush |= this._messageBuffer.Count >= this._bufferMessageLimit;
            }

            if (forceFlush)
            {
                this.Flush();
            }
        }
        #endregion

        #region Private Methods
        private void OnFlushTimerElapsed(object sender, EventArgs args)
        {
            bool hasMessages;
            lock (_messageBufferLock)
            {
                // The buffer is only checked here; Flush empties it under its own lock, so
                // messages that arrive in between are included.
                hasMessages = this._messageBuffer.Any();
            }

            if (hasMessages)
            {
                if (this._syncContext != null)
                {
                    this._syncContext.Send(state => this.Flush(), null);
                }
                else
                {
                    this.Flush();
                }
            }
        }
        #endregion
    } // LORVIVIO.Base.Logging.Targets.BuffereingTargetWrapper {Class}
} // LORVIVIO.Base.Logging.Targets {Namespace}

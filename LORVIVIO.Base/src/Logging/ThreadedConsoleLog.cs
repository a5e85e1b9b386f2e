/*
 * Queues log messages from any calling thread and writes them from one long-running background
 * task, with a console target that adds a coloured level prefix to each line. ProcessMessageCore
 * counts a message as unwritten and adds it to a blocking queue. MessageQueueProcessor drains that
 * queue and passes each message to the derived ThreadedProcessMessageCore, lowering the count even
 * when writing throws. Flush polls the count, and Shutdown closes the queue, waits for it to
 * drain, then shuts the base down.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Threaded <see cref="LogTargetBase"/> derived class.
    /// </summary>
    public abstract class ThreadedLogTargetBase : LogTargetBase
    {
        private readonly BlockingCollection<LogMessageEventArgs> _messageQueue;
        private readonly Task _processTask;
        /// <summary>
        /// Counts messages that have been queued but not yet handled by the consumer loop; Flush
        /// polls it.
        /// </summary>
        private int _unwritten;

        #region Constructor(s)
        protected ThreadedLogTargetBase(bool enabled, bool outputTimestamps, bool outputContext)
            : base(enabled, outputTimestamps, outputContext)
        {
            this._messageQueue = new BlockingCollection<LogMessageEventArgs>();
            this._processTask = Task.Factory.StartNew(this.MessageQueueProcessor, TaskCreationOptions.LongRunning);
        }
        #endregion // Constructor(s)

        public bool HasQueuedMessages
        {
            get { return (this._messageQueue.Count > 0); }
        }

        #region Message Processing Methods
        protected sealed override void ProcessMessageCore(LogMessageEventArgs args)
        {
            // The count is raised before the add, so a Flush that starts after this call always
            // waits for this message.
            Interlocked.Increment(ref this._unwritten);
            this._messageQueue.Add(args);
        }

        protected abstract void ThreadedProcessMessageCore(LogMessageEventArgs args);
        #endregion // Message Processing Methods

        #region Controller Methods
        /// <summary>
        /// Waits until every message queued so far is written (or the consumer loop has ended).
        /// </summary>
        public override void Flush()
        {
            // This also stops when the task has ended, so Flush cannot spin forever if the
            // consumer loop has finished.
            while (Volatile.Read(ref this._unwritten) > 0 && !this._processTask.IsCompleted)
                Thread.Sleep(1);
        }

        public override void Shutdown()
        {
            // After CompleteAdding, the consuming enumerable stops once the queue is empty, so
            // Wait returns only after the remaining messages are handled. Any Add after this point
            // throws InvalidOperationException.
            this._messageQueue.CompleteAdding();
            this._processTask.Wait();
            base.Shutdown();
        }

        private void MessageQueueProcessor()
        {
            // This blocks until a message arrives or adding is complete. A message whose processing
            // throws is dropped, and the loop goes on with the next one.
            foreach (LogMessageEventArgs args in this._messageQueue.GetConsumingEnumerable())
            {
                try
                {
                    this.ThreadedProcessMessageCore(args);
                }
                catch (Exception)
                {
                }
                finally
                {
                    // The count is lowered in finally, so a message whose write throws still
                    // counts as done and Flush does not hang on it.
                    Interlocked.Decrement(ref this._unwritten);
                }
            }
        }
        #endregion // Controller Methods
    } // ThreadedLogTargetBase
    /// <summary>
    /// Console log target class.  This differs from the abstract Log class: it
    /// will instantiate immediately and not require extra parameters to function.
    /// </summary>
    public class ThreadedConsoleLog : ThreadedLogTargetBase
    {
        #region Message Prefixes
        /// <summary>
        /// Every level that reaches ThreadedProcessMessageCore must have an entry in this table and
        /// in MessageColours. Otherwise the lookup throws KeyNotFoundException, and the consumer
        /// loop drops the message.
        /// </summary>
        private static readonly IDictionary<LogLevel, String> MessagePrefixes =
            new Dictionary<LogLevel, String>
            {
                { LogLevel.ToolException, "tool exception" },
                { LogLevel.ToolError, "tool error" },
                { LogLevel.Error, "error" },
                { LogLevel.Warning, "warn" },
                { LogLevel.Debug, "debug" },
                { LogLevel.Profile, "prof" },
                { LogLevel.ProfileEnd, "prof" },
                { LogLevel.Info, "info" }
            };
        #endregion // Message Prefixes

        #region Message Colours
        private static readonly IDictionary<LogLevel, ConsoleColor> MessageColours =
            new Dictionary<LogLevel, ConsoleColor>
            {
                { LogLevel.ToolException, System.ConsoleColor.Red },
                { LogLevel.ToolError, System.ConsoleColor.Red },
                { LogLevel.Error, System.ConsoleColor.Red },
                { LogLevel.Warning, System.ConsoleColor.Yellow },
                { LogLevel.Debug, System.ConsoleColor.Blue },
                { LogLevel.Profile, System.ConsoleColor.Cyan },
                { LogLevel.ProfileEnd, System.ConsoleColor.Cyan },
                { LogLevel.Info, System.ConsoleColor.Green }
            };
        #endregion // Message Colours

        #region Properties
        /// <summary>
        /// This is static, so every instance uses the same lock, and other code can take it to keep
        /// its console writes from mixing with these lines.
        /// </summary>
        public static object Lock
        {
            get { return _lock; }
        }
        #endregion // Properties

        #region Private Data
        private static readonly object _lock = new object();
        /// <summary>
        /// Open Profile sections, newest on top. Only the consumer task touches this stack, so it
        /// needs no lock of its own.
        /// </summary>
        private Stack<Pair<String, Stopwatch>> _contexts;
        #endregion // Private Data

        #region Controller Methods
        /// <summary>
        /// Width that the prefix and its opening bracket are padded to.
        /// </summary>
        private int _maxPadding = 6;
        #endregion // Controller Methods

        #region Constructor(s)
        public ThreadedConsoleLog()
            : base(true, true, false)
        {
            this._contexts = new Stack<Pair<String, Stopwatch>>();
        }
        #endregion // Constructor(s)

        #region Message Processing Methods
        protected override void ThreadedProcessMessageCore(LogMessageEventArgs args)
        {
            // ToolException, ToolError and Error go to standard error. Every other level goes to
            // standard output.
            TextWriter textwriter = ((args.Level == LogLevel.ToolException) || (args.Level == LogLevel.ToolError) || (args.Level == LogLevel.Error)) ?
                Console.Error : Console.Out;
            // Console colours are process-wide, so the whole line, including colour changes, is
            // written under the shared lock to stop lines from different targets mixing.
            lock (_lock)
            {
                if (this.Timestamp)
                    textwriter.Write("{0} ", args.Timestamp.ToLocalTime().ToString());

                WritePrefix(textwriter, ThreadedConsoleLog.MessageColours[args.Level],
                    ThreadedConsoleLog.MessagePrefixes[args.Level], args.Context);

                switch (args.Level)
                {
                    case LogLevel.Profile:
                        {
                            Pair<String, Stopwatch> context = new Pair<String, Stopwatch>(args.Message, new Stopwatch());
                            context.Second.Start();
                            this._contexts.Push(context);

                            textwriter.WriteLine("{0}", args.Message);
                        }
                        break;
                    // The pop pairs with the most recent Profile. If no Profile is open, Pop
                    // throws InvalidOperationException, and the consumer loop drops the message.
                    case LogLevel.ProfileEnd:
                        {
                            Pair<String, Stopwatch> context = this._contexts.Pop();
                            context.Second.Stop();

                            // The message text of this ProfileEnd is not printed; the line shows
                            // the name from the matching Profile and the time it took.
                            textwriter.WriteLine("'{0}' took: {1}", context.First, context.Second.Elapsed.ToHumanReadableString());
                        }
                        break;
                    default:
                        textwriter.WriteLine("{0}", args.Message);
                        break;
                }
            }
        }

        private void WritePrefix(TextWriter writer, ConsoleColor col, String prefix, String context)
        {
            // For "warn" (4 characters), PadLeft(6 - 4 = 2) gives " [". For "tool exception" (14
            // characters), Max(6 - 14, 0) is 0, so it stays "[" and the prefix runs past the
            // padding width.
            String leftPadding = "[".PadLeft(System.Math.Max(this._maxPadding - prefix.Length, 0));

            writer.Write(leftPadding);
            // The colour is set between writes, so only the prefix text is coloured; ResetColor
            // then restores the default for the rest of the line.
            Console.ForegroundColor = col;
            writer.Write(prefix);
            Console.ResetColor();
            writer.Write("] ");

            if (ShowContext)
            {
                writer.Write("[");
                Console.ForegroundColor = ConsoleColor.DarkGray;
                writer.Write(context);
                Console.ResetColor();
                writer.Write("] ");
            }
        }
        #endregion // Message Processing Methods
    }
} // LORVIVIO.Base.Logging namespace

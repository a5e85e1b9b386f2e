/*
 * Counts messages per level and remembers the last message seen at each level, so callers can ask
 * whether errors, warnings or profiling messages have arrived. Updates use Interlocked operations
 * on individual array slots rather than a lock.
 */
using System;
using System.Threading;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging.Targets
{
    public class StatisticsTarget : LogTargetBase
    {
        #region Member Data

        /// <summary>
        /// Both arrays are indexed by the numeric value of a LogLevel, so every level's value must
        /// be below the number of levels.
        /// </summary>
        private readonly LogMessage[] _lastMessage;

        private readonly Int32[] _messageCounts;
        #endregion // Member Data

        #region Constructor(s)
        public StatisticsTarget()
            : base(true, true, true)
        {
            // Prepare arrays.
            Int32 messageCounts = Enum.GetValues(typeof(LogLevel)).Length;
            this._lastMessage = new LogMessage[messageCounts];
            this._messageCounts = new Int32[messageCounts];
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Gets a value indicating whether or not the listener has any errors stored.
        /// </summary>
        public Boolean HasErrors
        {
            get
            {
                // Three error-type counts are summed; any one being non-zero makes this true.
                return this._messageCounts[(Int32)LogLevel.ToolException] +
                    this._messageCounts[(Int32)LogLevel.ToolError] +
                    this._messageCounts[(Int32)LogLevel.Error] > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the listener has any warnings stored.
        /// </summary>
        public Boolean HasWarnings
        {
            get { return this._messageCounts[(Int32)LogLevel.Warning] > 0; }
        }

        /// <summary>
        /// Gets a value indicating whether or not the listener has any profiling data stored.
        /// </summary>
        public Boolean HasProfiling
        {
            get { return this._messageCounts[(Int32)LogLevel.Profile] > 0; }
        }
        #endregion // Properties

        #region Public Methods

        /// <summary>
        /// Slots are reset one at a time, not as a single atomic step across all levels.
        /// </summary>
        public virtual void Clear()
        {
            foreach (LogLevel logLevel in Enum.GetValues(typeof(LogLevel)))
            {
                Interlocked.Exchange(ref this._lastMessage[(Int32)logLevel], null);
                Interlocked.Exchange(ref this._messageCounts[(Int32)logLevel], 0);
            }
        }

        public LogMessage GetLastMessageForLevel(LogLevel level)
        {
            // Null until a message at this level arrives, and again after Clear.
            return (this._lastMessage[(Int32)level]);
        }

        public Int32 GetMessageCountForLevel(LogLevel level)
        {
            return (this._messageCounts[(Int32)level]);
        }
        #endregion // Public Methods

        #region Overridden Core Methods
        protected override void ProcessMessagesCore(params LogMessage[] messages)
        {
            foreach (LogMessage message in messages)
            {
                LogLevel logLevel = message.Level;
                // The count and the last message are updated separately, so a concurrent reader
                // may briefly see the new count alongside the previous last message.
                Interlocked.Increment(ref this._messageCounts[(Int32)logLevel]);
                Interlocked.Exchange(ref this._lastMessage[(Int32)logLevel], message);
            }
        }
        #endregion // Overridden Core Methods
    } // StatisticsTarget
} // LORVIVIO.Base.Logging.Targets

using System;
using System.Collections.Generic;
using System.Diagnostics;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.TechArt.UI
{
    /// <summary>
    /// Log target intended for the debug output.
    /// </summary>
    public class DebugOutputTarget : LogTargetBase
    {
        #region Fields
        /// <summary>
        /// Lock object.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Log Level-Prefix dictionary.
        /// </summary>
        private static readonly IDictionary<LogLevel, String> _messagePrefixes =
            new Dictionary<LogLevel, String>()
        {
            { LogLevel.ToolException, "tool exception" },
            { LogLevel.ToolError, "tool error" },
            { LogLevel.Error, "error" },
            { LogLevel.Warning, "warn" },
            { LogLevel.ProfileEnd, "prof" },
            { LogLevel.Profile, "prof" },
            { LogLevel.Info, "info" },
            { LogLevel.Debug, "trace" }
        };

        /// <summary>
        /// Flag to determine whether to output the log-level prefix. Default is true.
        /// </summary>
        private bool _outputPrefix;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Flag to determine whether to output the log-level prefix.
        /// </summary>
        public bool ShowPrefix
        {
            // Reading the flag has no other effect.
            get { return _outputPrefix; }
            set { _outputPrefix = value; }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public DebugOutputTarget()
            : base(true, true, false)
        {
            // The prefix is shown by default.
            _outputPrefix = true;
        }
        #endregion // Constructor(s)

        #region LogTarget Methods
        /// <summary>
        /// Targets Log all received messages.
        /// </summary>
        /// <param name="messages">
        /// The messages to process.
        /// </param>
        protected override void ProcessMessagesCore(params LogMessage[] messages)
        {
            // The lock is static, so all instances share it and batches from different targets
            // never interleave.
            lock (_lock)
            {
                foreach (LogMessage message in messages)
                {
                    // Messages are handled in the order they arrive in the batch.
                    WriteToDebug(message);
                }
            }
        }
        #endregion // LogTarget Methods

        #region Private Methods
        /// <summary>
        /// Handles a single message; no output is currently written.
        /// </summary>
        /// <param name="message">
        /// The message to handle.
        /// </param>
        private void WriteToDebug(LogMessage message)
        {
            // Reads the timestamp and prefix setting without producing output.
            bool timestamp = Timestamp;
            bool outputPrefix = ShowPrefix;
        }
        #endregion // Private Methods
    } // DebugOutTarget
} // LORVIVIO.TechArt.UI

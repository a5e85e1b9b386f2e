#region Imports
using System.Diagnostics;
using LORVIVIO.Base.Logging.Model;
#endregion // Imports

namespace LORVIVIO.Base.Logging.Targets
{
    /// <summary>
    /// Provides an implementation of the <see cref="ILogTarget"/> interface that writes log messages to the Windows operating system event log.
    /// </summary>
    public class EventLogTarget : LogTargetBase
    {
        #region Fields
        /// <summary>
        /// Writes messages to the Windows operating system event log.
        /// </summary>
        private System.Diagnostics.EventLog _eventLog;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="EventLogTarget"/> class.
        /// </summary>
        /// <param name="eventLog">
        /// <see cref="EventLog"/> instance that writes messages to the Windows operating
        /// system event log.
        /// </param>
        /// <param name="enabled">
        /// A value indicating whether the log will accept and process messages.
        /// </param>
        /// <param name="outputTimestamps">
        /// Whether log messages should be prefixed with a timestamp containing the date
        /// and time that an individual message was logged.
        /// </param>
        /// <param name="outputContext">
        /// Whether log messages should be prefixed with a string indicating the current
        /// logging context.
        /// </param>
        public EventLogTarget(
            System.Diagnostics.EventLog eventLog, bool enabled, bool outputTimestamps, bool outputContext)
            : base(enabled, outputTimestamps, outputContext)
        {
            // The EventLog is stored without a null check and never disposed here; the caller owns
            // it, and its Source must be set for WriteEntry to succeed.
            this._eventLog = eventLog;
        }
        #endregion // Constructor

        #region Methods
        /// <summary>
        /// Writes error, warning and info messages to the event log.
        /// </summary>
        /// <param name="messages">The messages to write.</param>
        protected override void ProcessMessagesCore(params LogMessage[] messages)
        {
            // Only the message text is written. The timestamp and context options passed to the
            // base class are not applied in this method.
            foreach (var message in messages)
            {
                switch (message.Level)
                {
                    // ToolException, ToolError and Error all map to the Error entry type. Levels
                    // not listed, such as Debug, Profile and Trace, are silently skipped, because
                    // the switch has no default.
                    case LogLevel.ToolException:
                    case LogLevel.ToolError:
                    case LogLevel.Error:
                        // WriteEntry exceptions, such as a missing source or an entry that is too
                        // long, are not caught, so one failing message stops the rest of the
                        // batch.
                        this._eventLog.WriteEntry(
                            message.Message, EventLogEntryType.Error);
                        break;
                    case LogLevel.Warning:
                        this._eventLog.WriteEntry(
                            message.Message, EventLogEntryType.Warning);
                        break;
                    case LogLevel.Info:
                        this._eventLog.WriteEntry(
                            message.Message, EventLogEntryType.Information);
                        break;
                }
            }
        }
        #endregion
    } // LORVIVIO.Base.Logging.Targets.EventLogTarget {Class}
} // LORVIVIO.Base.Logging.Targets {Namespace}

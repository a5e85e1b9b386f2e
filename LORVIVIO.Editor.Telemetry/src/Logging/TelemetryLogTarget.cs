using System;
using System.Collections.Generic;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Model;
using LORVIVIO.Telemetry;
using LORVIVIO.Telemetry.DataContracts;

namespace LORVIVIO.Editor.Telemetry.Logging
{
    /// <summary>
    /// Telemetry client log target.
    /// </summary>
    internal class TelemetryLogTarget : ILogTarget
    {
        #region Fields
        /// <summary>
        /// Telemetry client instance.
        /// </summary>
        private readonly TelemetryClient _telemetryClient;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Enable/disable target telemetry tracking from LogMessage events.
        /// </summary>
        public bool Enabled
        {
            get;
            set;
        } = true;

        /// <summary>
        /// Show/hide the message "Context" property in telemetry.
        /// </summary>
        public bool ShowContext
        {
            get;
            set;
        } = true;

        /// <summary>
        /// Show/hide the LogMessage timestamps in telemetry.
        /// </summary>
        public bool Timestamp
        {
            get;
            set;
        } = true;
        #endregion // Properties
        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryLogTarget"/> class.
        /// </summary>
        /// <param name="telemetryClient">
        /// Telemetry client.
        /// </param>
        public TelemetryLogTarget(TelemetryClient telemetryClient)
        {
            if (telemetryClient == null)
            {
                throw new ArgumentNullException("telemetryClient");
            }
            _telemetryClient = telemetryClient;
        }
        #endregion // Constructor(s)

        #region ILogTarget Interface Methods
        /// <summary>
        /// Log level override value; or a null value.
        /// </summary>
        public LogLevel? LogLevelOverride
        {
            get;
            set;
        }

        /// <summary>
        /// Flush target.
        /// </summary>
        public void Flush()
        {
            // Flush and Shutdown both only flush; the client is not disposed here.
            this._telemetryClient.Flush();
        }

        /// <summary>
        /// Process log messages.
        /// </summary>
        /// <param name="logMessages">
        /// Log messages to process.
        /// </param>
        public void ProcessMessages(params LogMessage[] logMessages)
        {
            // While disabled, messages are dropped rather than kept for later.
            if (!this.Enabled)
                return;

            // Each message becomes its own event; an empty array tracks nothing.
            foreach (LogMessage logMessage in logMessages)
            {
                EventTelemetry telemetry = this.CreateTelemetryEvent(logMessage);
                this._telemetryClient.TrackEvent(telemetry);
            }
        }

        /// <summary>
        /// Shutdown target.
        /// </summary>
        public void Shutdown()
        {
            this._telemetryClient.Flush();
        }
        #endregion // ILogTarget Interface Methods

        #region Private Methods
        /// <summary>
        /// Creates an EventTelemetry instance from a LogMessage class instance.
        /// </summary>
        /// <param name="logMessage">
        /// Log message to process.
        /// </param>
        /// <returns>
        /// Newly created <see cref="EventTelemetry" /> instance.
        /// </returns>
        private EventTelemetry CreateTelemetryEvent(LogMessage logMessage)
        {
            Dictionary<String, String> properties = new Dictionary<string, string>();
            properties["LogLevel"] = logMessage.Level.ToString();
            properties["LogMessage"] = logMessage.Message;
            // Missing code and task id become null values, not absent keys.
            properties["LogMessageCode"] = logMessage.MessageCode?.ToString();
            properties["LogThread"] = logMessage.Thread;
            properties["LogTaskId"] = logMessage.TaskId?.ToString();
            if (this.ShowContext)
            {
                // The context key is left out entirely when ShowContext is off.
                properties["LogMessageContext"] = logMessage.Context;
            }

            EventTelemetry telemetry = new EventTelemetry("LogMessage", properties);
            if (this.Timestamp)
            {
                // Without this the event keeps whatever timestamp EventTelemetry assigns itself,
                // not the time the message was logged.
                telemetry.Timestamp = logMessage.Timestamp;
            }

            return telemetry;
        }
        #endregion // Private Methods 
    } // LORVIVIO.Editor.Telemetry.Logging.TelemetryLogTarget {Class}
} // LORVIVIO.Editor.Telemetry.Logging {Namespace}

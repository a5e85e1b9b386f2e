/*
 * Builds log messages with fixed text, each with its own numeric id and severity, and passes them
 * to whichever logger the shared TelemetryConfig holds at the time of the call. The logger is read
 * through the config on every call instead of being kept once, so replacing TelemetryConfig.Logger
 * later redirects these messages. The config's setter turns null into a no-op logger, so the
 * lookup never returns null.
 */
using System;

namespace LORVIVIO.Telemetry.Logging
{
    /// <summary>
    /// Provides the mechanism for sending Telemetry Library log messages to their destination.
    /// </summary>
    internal sealed class MessageSource
    {
        private readonly TelemetryConfig _config;

        /// <summary>
        /// Initialises a new instance of the <see cref="MessageSource"/> object.
        /// </summary>
        /// <param name="config">
        /// A telemetry configuration object from which this instance will resolves its
        /// logging destinations.
        /// </param>
        /// <exception cref="ArgumentNullException">The config object is null.</exception>
        public MessageSource(TelemetryConfig config)
        {
            // This is rejected here because every message method reads the logger through this
            // config.
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            _config = config;
        }

        private Extensibility.ITelemetrySystemLogger Logger
        {
            get { return _config.Logger; }
        }

        /// <summary>
        /// Id 1, Error. TelemetryClient calls this when an initialiser throws, so the failure is
        /// logged instead of reaching whoever called a Track method.
        /// </summary>
        internal void FailedToExecuteInitialiser(string initialiserName, string message)
        {
            var logMsg = new LogMessage(MessageSeverity.Error, 1,
                                        "Failed to run the '" + initialiserName + "' initialiser: " + message);
            Logger.HandleMessage(logMsg);
        }

        internal void ServerErrorProcessingTelemetryMessages(string message)
        {
            var logMsg = new LogMessage(MessageSeverity.Error, 2,
                                        "The server failed to correctly process the telemetry messages: " + message);
            Logger.HandleMessage(logMsg);
        }

        internal void TelemetryCompartmentKeyNotSet()
        {
            var logMsg = new LogMessage(MessageSeverity.Warning, 3,
                                "The Context.CompartmentKey wasn't set on a piece of telemetry so it will be discarded.");
            Logger.HandleMessage(logMsg);
        }

        internal void TelemetryServiceAddressNotSet()
        {
            var logMsg = new LogMessage(MessageSeverity.Warning, 4,
                                        "The Context.ServiceAddress wasn't set on a piece of telemetry so it will be discarded.");
            Logger.HandleMessage(logMsg);
        }

        /// <summary>
        /// Id 5, Error. The status is formatted with the current culture, and a null operation,
        /// error, index or type becomes an empty part of the text.
        /// </summary>
        internal void ServerErrorResponseReceived(string operation, string error, string index, string type, int status)
        {
            var logMsg = new LogMessage(MessageSeverity.Error, 5,
                                        "Operation '" + operation + "' failed with error '" + error + "'. Index: " + index + ", Type: " + type + " Status: " + string.Format("{0}", status));
            Logger.HandleMessage(logMsg);
        }
    }
}

using System;
using System.Collections.Generic;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Interop.Perforce.Logging
{

    /// <summary>
    /// Perforce Service default callback-function class.
    /// </summary>
    /// <remarks>
    /// This callback function outputs echoed commands to the log; all
    /// other callbacks are ignored.
    /// </remarks>
    public class PerforceServiceDefaultCallbackFunc : IPerforceServiceCallbackFunc
    {
        #region Constants
        /// <summary>
        /// This context and the error context below are declared but never read in this class.
        /// </summary>
        private const string P4ApiLogCtx = "p4api.net";
        private const string P4ApiCommandEchoLogCtx = "p4api.net Command";
        private const string P4ApiErrorLogCtx = "p4api.net Error";
        #endregion // Constants

        #region Member Data
        private readonly ILog _log;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Constructor; specifying log object.
        /// </summary>
        public PerforceServiceDefaultCallbackFunc(ILog log)
        {
            // The log is required because echoed commands are written to it on every call.
            if (null == log)
                throw new ArgumentNullException("log");

            _log = log;
        }
        #endregion // Constructor(s)

        #region IPerforceServiceCallbackFunc Implementation
        /// <summary>
        /// Self explanatory; always called
        /// </summary>
        /// <param name="message"></param>
        public void CommandEchoCallback(String message)
        {
            // Echoes go out at debug level under their own context, so they can be filtered apart
            // from other library output.
            _log.DebugCtx(P4ApiCommandEchoLogCtx, message);
        }

        /// <summary>
        /// Error/warning message received callback.
        /// </summary>
        /// <param name="cmdId"></param>
        /// <param name="severity"></param>
        /// <param name="errorNumber"></param>
        /// <param name="message"></param>
        public void ErrorReceivedCallback(uint cmdId, PerforceErrorSeverity severity,
            int errorNumber, String message)
        {
        }

        /// <summary>
        /// Info (tagged) result callback.
        /// </summary>
        /// <param name="cmdId"></param>
        /// <param name="msgId"></param>
        /// <param name="severity"></param>
        /// <param name="data"></param>
        public void InfoResultsReceivedCallback(uint cmdId, int msgId,
            PerforceErrorSeverity severity, String data)
        {
        }

        /// <summary>
        /// Tagged output result callback; dictionary textual field data.
        /// </summary>
        /// <param name="cmdId"></param>
        /// <param name="objId"></param>
        /// <param name="taggedObject"></param>
        public void TaggedOutputCallback(uint cmdId, int objId,
            IDictionary<String, String> taggedObject)
        {
        }

        /// <summary>
        /// Text output result callback.
        /// </summary>
        /// <param name="cmdId"></param>
        /// <param name="data"></param>
        public void TextResultsReceivedCallback(uint cmdId, String data)
        {
        }
        #endregion // IPerforceServiceCallbackFunc Implementation
    }

} // LORVIVIO.Interop.Perforce.Logging namespace

using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Interop.Perforce.Logging
{

    /// <summary>
    /// Perforce Service callback ReDistribution class.
    /// </summary>
    public class PerforceServiceForwarderCallbackFunc :
        IPerforceServiceCallbackFunc
    {
        #region Member Data
        /// <summary>
        /// The list is copied from the constructor arguments and never changes afterwards, so later
        /// changes to the caller's array have no effect.
        /// </summary>
        private readonly List<IPerforceServiceCallbackFunc> _callbackFuncs;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Constructor; specifying (unlimited) callback actions.
        /// </summary>
        /// <param name="funcs"></param>
        public PerforceServiceForwarderCallbackFunc(params IPerforceServiceCallbackFunc[] funcs)
        {
            // An empty set is refused, so each callback always reaches at least one target.
            if (null == funcs)
                throw new ArgumentNullException("funcs");
            if (!funcs.Any())
                throw new ArgumentException("No callback sets defined.", "funcs");
            // Targets are called in argument order; an exception from one target stops delivery to
            // the ones after it.
            _callbackFuncs = new List<IPerforceServiceCallbackFunc>(funcs);
        }
        #endregion // Constructor(s)

        #region IPerforceServiceCallbackFunc Implementation
        /// <summary>
        /// Self explanatory; always called.
        /// </summary>
        /// <param name="message"></param>
        public void CommandEchoCallback(string message)
        {
            foreach (IPerforceServiceCallbackFunc func in _callbackFuncs)
                func.CommandEchoCallback(message);
        }

        /// <summary>
        /// Error/warning message received callbackFunc.
        /// </summary>
        /// <param name="cmdId"></param>
        /// <param name="severity"></param>
        /// <param name="errorNumber"></param>
        /// <param name="message"></param>
        public void ErrorReceivedCallback(uint cmdId, PerforceErrorSeverity severity,
            int errorNumber, string message)
        {
            foreach (IPerforceServiceCallbackFunc func in _callbackFuncs)
                func.ErrorReceivedCallback(cmdId, severity, errorNumber, message);
        }

        /// <summary>
        /// Info (tagged) result callback.
        /// </summary>
        /// <param name="cmdId"></param>
        /// <param name="msgId"></param>
        /// <param name="severity"></param>
        /// <param name="data"></param>
        public void InfoResultsReceivedCallback(uint cmdId, int msgId,
            PerforceErrorSeverity severity, string data)
        {
            foreach (IPerforceServiceCallbackFunc func in _callbackFuncs)
                func.InfoResultsReceivedCallback(cmdId, msgId, severity, data);
        }

        /// <summary>
        /// Tagged output result callback; dictionary textual field data.
        /// </summary>
        /// <param name="cmdId"></param>
        /// <param name="objId"></param>
        /// <param name="taggedObject"></param>
        public void TaggedOutputCallback(uint cmdId, int objId,
            IDictionary<string, string> taggedObject)
        {
            foreach (IPerforceServiceCallbackFunc func in _callbackFuncs)
                func.TaggedOutputCallback(cmdId, objId, taggedObject);
        }

        /// <summary>
        /// Text output result callback.
        /// </summary>
        /// <param name="cmdId"></param>
        /// <param name="data"></param>
        public void TextResultsReceivedCallback(uint cmdId, string data)
        {
            foreach (IPerforceServiceCallbackFunc func in _callbackFuncs)
                func.TextResultsReceivedCallback(cmdId, data);
        }
        #endregion // IPerforceServiceCallbackFunc Implementation
    }

} // LORVIVIO.Interop.Perforce.Logging namespace

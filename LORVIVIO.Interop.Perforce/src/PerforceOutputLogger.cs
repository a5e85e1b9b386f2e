/*
 * Copies the output events of a Perforce connection into an ILog under the "Perforce" context for
 * as long as the logger lives. The constructor connects the P4 object if it is not yet connected,
 * throwing when that fails, and then subscribes three handlers to its Connection. Dispose removes
 * the same delegate instances kept in fields, so logging continues until Dispose is called. Tagged
 * file output is logged as "path -- action", errors at error or warning level by severity, and
 * info lines as plain messages.
 */
using System;
using Perforce.P4;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// 
    /// </summary>
    public class PerforceOutputLogger : 
        IDisposable
    {
        #region Constants

        private const string LogCtx = "Perforce";

        #endregion // Constants

        #region Private Members

        private readonly P4 _p4;
        private readonly ILog _log;
        /// <summary>
        /// Keeping these delegate instances lets Dispose unsubscribe exactly the handlers added in
        /// the constructor.
        /// </summary>
        private readonly P4Server.TaggedOutputDelegate _tagDelegate;
        private readonly P4Server.InfoResultsDelegate _infoDelegate;
        private readonly P4Server.ErrorDelegate _errorDelatate;

        #endregion // Private Members

        #region Constructor(s)

        /// <summary>
        /// 
        /// </summary>
        public PerforceOutputLogger(P4 perforceObj, ILog log)
        {
            if (perforceObj == null)
            {
                throw new ArgumentNullException("perforceObj");
            }
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            // The handlers attach to _p4.Connection, so the connection is made before subscribing.
            if (!perforceObj.Connected)
            {
                if (!perforceObj.Connect())
                {
                    throw new Exception("Perforce could not connect, logger cannot initialize.");
                }
            }

            _p4 = perforceObj;
            _log = log;

            _tagDelegate = new P4Server.TaggedOutputDelegate(OnTaggedObjReceived);
            _errorDelatate = new P4Server.ErrorDelegate(OnErrorReceived);
            _infoDelegate = new P4Server.InfoResultsDelegate(OnInfoReceived);

            _p4.Connection.TaggedOutputReceived += _tagDelegate;
            _p4.Connection.ErrorReceived += _errorDelatate;
            _p4.Connection.InfoResultsReceived += _infoDelegate;
        }

        #endregion // Constructor(s)

        #region IDisposable Interface Implementation

        /// <summary>
        /// 
        /// </summary>
        public void Dispose()
        {
            // Returns without work if there is no connection to unsubscribe from.
            if (_p4 == null || _p4.Connection == null)
            {
                return;
            }

            _p4.Connection.TaggedOutputReceived -= _tagDelegate;
            _p4.Connection.ErrorReceived -= _errorDelatate;
            _p4.Connection.InfoResultsReceived -= _infoDelegate;
        }

        #endregion // IDisposable Interface Implementation

        #region Private Functions

        private void OnTaggedObjReceived(uint cmdId, int objId, TaggedObject obj)
        {
            if (obj == null)
            {
                return;
            }

            String action;
            obj.TryGetValue("action", out action);

            String depotFile;
            obj.TryGetValue("depotFile", out depotFile);

            String clientFile;
            obj.TryGetValue("clientFile", out clientFile);

            // Objects without an action are not logged. The depot path is preferred over the
            // client path. For example, depotFile "//a/b.txt" with action "edit" logs "//a/b.txt
            // -- edit".
            if (String.IsNullOrEmpty(action))
            {
                return;
            }

            String path;
            if (!String.IsNullOrEmpty(depotFile))
            {
                path = depotFile;
            }
            else if (!String.IsNullOrEmpty(clientFile))
            {
                path = clientFile;
            }
            else { return; }

            _log.MessageCtx(LogCtx, "{0} -- {1}", path, action);
        }

        private void OnErrorReceived(uint cmdId, int severity, int errorNumber, String data)
        {
            String message = String.Format("{0} [{1}]", data.Trim(), errorNumber);
            // A severity at or above P4Exception.MinThrowLevel is logged as an error, and anything
            // lower as a warning. For example, data " bad path " with errorNumber 7 becomes "bad
            // path [7]".
            if (severity >= (int)P4Exception.MinThrowLevel)
            {
                _log.ErrorCtx(LogCtx, message);
            }
            else
            {
                _log.WarningCtx(LogCtx, message);
            }
        }
        
        private void OnInfoReceived(uint cmdId, int msgId, int level, String data)
        {
            // The info text is trimmed and logged at message level. The level argument is not
            // used.
            _log.MessageCtx(LogCtx, data.Trim());
        }

        #endregion // Private Functions
    }
} // LORVIVIO.Interop.Perforce namespace

/*
 * Hooks a Windows event log target to the static Log events, so messages, errors and warnings
 * raised through Log become event log entries.
 */
using System;

namespace LORVIVIO.Base.Logging.EventLog
{
    public class ApplicationEventLog : EventLog, 
        ILogTarget
    {
        #region Constructor(s)
        public ApplicationEventLog(String source, String logname)
            : base(source, logname)
        {
            // Register a number of events.
            Log.LogMessage += base.LogMessage;
            Log.LogError += base.LogError;
            Log.LogWarning += base.LogWarning;
            // The base LogDebug is empty, so debug events write nothing.
            Log.LogDebug += base.LogDebug;
        }
        #endregion // Constructor(s)
    }
}

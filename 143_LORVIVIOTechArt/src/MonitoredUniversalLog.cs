using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.TechArt
{
    /// <summary>
    /// Passes every call on to an inner UniversalLog, and also keeps its own copy of Message and
    /// Error entries so callers can read them back.
    /// </summary>
    public class MonitoredUniversalLog : IUniversalLog
    {
        /// <summary>
        /// Only Message, Error, MessageCtx and ErrorCtx add to this list; warnings, exceptions,
        /// tool errors, debug and profile calls go only to the inner log.
        /// </summary>
        private List<MonitoredUniversalLogEntry> entryList = new List<MonitoredUniversalLogEntry>();
        private UniversalLog _UniversalLog = new UniversalLog();

        public enum MonitoredUniversalLogEntryType
        {
            Error,
            Message,
            Warning,
        }

        public class MonitoredUniversalLogEntry
        {
            public DateTime Time { get; private set; }
            public String Context { get; private set; }
            public String Content { get; private set; }
            public MonitoredUniversalLogEntryType Type { get; private set; }

            public MonitoredUniversalLogEntry(DateTime Time, String Context, String Content, MonitoredUniversalLogEntryType Type)
            {
                this.Time = Time;
                this.Context = Context;
                this.Content = Content;
                this.Type = Type;
            }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the recorded entries.
        /// </summary>
        public MonitoredUniversalLogEntry[] GetEntries()
        {
            return entryList.ToArray();
        }

        /// <summary>
        /// The message is formatted here as well as inside the inner log, so a bad format string
        /// throws before anything is recorded.
        /// </summary>
        public void Message(String message, object[] args)
        {
            entryList.Add(new MonitoredUniversalLogEntry(DateTime.Now, String.Empty, String.Format(message, args), MonitoredUniversalLogEntryType.Message));
            _UniversalLog.Message(message, args);
        }

        public void Error(String message, object[] args)
        {
            entryList.Add(new MonitoredUniversalLogEntry(DateTime.Now, String.Empty, String.Format(message, args), MonitoredUniversalLogEntryType.Error));
            _UniversalLog.Error(message, args);
        }

        public String Name
        {
            get { return _UniversalLog.Name; }
        }

        public Boolean Enabled
        {
            get
            {
                return _UniversalLog.Enabled;
            }
            set
            {
                _UniversalLog.Enabled = value;
            }
        }

        /// <summary>
        /// Counts only errors recorded in this class's own list; tool errors and exceptions do not
        /// make this true.
        /// </summary>
        public Boolean HasErrors
        {
            get { return entryList.Where(entry => entry.Type == MonitoredUniversalLogEntryType.Error).Count() > 0; }
        }

        public Boolean HasWarnings
        {
            // Unlike HasErrors, this reads the inner log, because warnings are never recorded in
            // this class's list.
            get { return _UniversalLog.HasWarnings; }
        }

        public Boolean HasProfiling
        {
            get { return _UniversalLog.HasProfiling; }
        }

        public void MessageCtx(String context, String message, params object[] args)
        {
            entryList.Add(new MonitoredUniversalLogEntry(DateTime.Now, context, String.Format(message, args), MonitoredUniversalLogEntryType.Message));
            _UniversalLog.MessageCtx(context, message, args);
        }

        public void ErrorCtx(String context, String message, params Object[] args)
        {
            entryList.Add(new MonitoredUniversalLogEntry(DateTime.Now, context, String.Format(message, args), MonitoredUniversalLogEntryType.Error));
            _UniversalLog.ErrorCtx(context, message, args);
        }

        public void Exception(Exception ex, String message, params object[] args)
        {
            _UniversalLog.Exception(ex, message, args);
        }

        public void ExceptionCtx(String context, Exception ex, String message, params Object[] args)
        {
            _UniversalLog.ExceptionCtx(context, ex, message, args);
        }

        public void ToolException(Exception ex, String message, params Object[] args)
        {
            _UniversalLog.ToolException(ex, message, args);
        }

        public void ToolExceptionCtx(String context, Exception ex, String message, params Object[] args)
        {
            _UniversalLog.ToolExceptionCtx(context, ex, message, args);
        }

        public void ToolError(String message, params object[] args)
        {
            _UniversalLog.ToolError(message, args);
        }

        public void ToolErrorCtx(String context, String message, params object[] args)
        {
            _UniversalLog.ToolErrorCtx(context, message, args);
        }

        public void Warning(String message, params Object[] args)
        {
            _UniversalLog.Warning(message, args);
        }

        public void WarningCtx(String context, String message, params Object[] args)
        {
            _UniversalLog.WarningCtx(context, message, args);
        }

        public void Debug(String message, params Object[] args)
        {
            _UniversalLog.Debug(message, args);
        }

        public void DebugCtx(String context, String message, params Object[] args)
        {
            _UniversalLog.DebugCtx(context, message, args);
        }

        public void Profile(String message, params object[] args)
        {
            _UniversalLog.Profile(message, args);
        }

        public void ProfileCtx(String context, String message, params object[] args)
        {
            _UniversalLog.ProfileCtx(context, message, args);
        }

        public void ProfileEnd()
        {
            _UniversalLog.ProfileEnd();
        }

        /// <summary>
        /// These events are declared to meet the interface but are never raised in this class;
        /// handlers should subscribe to the inner log's connections instead.
        /// </summary>
        public event EventHandler<LogMessageEventArgs> LogMessage;

        public event EventHandler<LogMessageEventArgs> LogError;

        public event EventHandler<LogMessageEventArgs> LogToolError;

        public event EventHandler<LogMessageEventArgs> LogToolException;

        public event EventHandler<LogMessageEventArgs> LogWarning;

        public event EventHandler<LogMessageEventArgs> LogProfile;

        public event EventHandler<LogMessageEventArgs> LogProfileEnd;

        public event EventHandler<LogMessageEventArgs> LogDebug;
        /// <summary>
        /// The explicit interface member can set the inner log's name, while the public Name is
        /// read-only.
        /// </summary>
        string ILog.Name
        {
            get
            {
                return ((ILog)_UniversalLog).Name;
            }
            set
            {
                ((ILog)_UniversalLog).Name = value;
            }
        }

        public void Connect(ILog log)
        {
            _UniversalLog.Connect(log);
        }

        public bool IsConnected(ILog log)
        {
            return _UniversalLog.IsConnected(log);
        }

        public void Disconnect(ILog log)
        {
            _UniversalLog.Disconnect(log);
        }

        public void DisconnectAll()
        {
            _UniversalLog.DisconnectAll();
        }
    }
}

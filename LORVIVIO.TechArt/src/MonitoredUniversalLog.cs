/*
 * Wraps an inner UniversalLog, forwarding the IUniversalLog interface to it while keeping a
 * private record of Message and Error calls, with and without context, which GetEntries copies out
 * and HasErrors scans. Calls of other kinds reach only the inner log, so HasWarnings, HasProfiling
 * and Targets read their state from there. Connect links another ILog by attaching a relay target
 * to it that merges that log's messages into the inner log. The _connectedLogs dictionary keeps
 * each relay so Disconnect and DisconnectAll can detach the same instance that was attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Model;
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
        /// <summary>
        /// Created here and never replaced, so every forwarded call and every relay made by Connect
        /// points at this one inner log.
        /// </summary>
        private UniversalLog _UniversalLog = new UniversalLog();

        /// <summary>
        /// Tag stored on each recorded entry; HasErrors filters on Error.
        /// </summary>
        public enum MonitoredUniversalLogEntryType
        {
            Error,
            Message,
            Warning,
        }

        /// <summary>
        /// Setters are private and set only by the constructor, so entries handed out by GetEntries
        /// cannot be changed through their properties.
        /// </summary>
        public class MonitoredUniversalLogEntry
        {
            public DateTime Time { get; private set; }
            public String Context { get; private set; }
            public String Content { get; private set; }
            public MonitoredUniversalLogEntryType Type { get; private set; }

            /// <summary>
            /// Content holds the already formatted text, not the format string and args; the
            /// non-context Message and Error calls pass String.Empty as Context.
            /// </summary>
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
            // Time is local time from DateTime.Now, taken before the inner log sees the call. For
            // example, Message("Loaded {0} parts", new object[] { 3 }) records Content "Loaded 3
            // parts" with an empty Context.
            entryList.Add(new MonitoredUniversalLogEntry(DateTime.Now, String.Empty, String.Format(message, args), MonitoredUniversalLogEntryType.Message));
            // Passes the original format string and args on, so the inner log does its own
            // formatting.
            _UniversalLog.Message(message, args);
        }

        /// <summary>
        /// Unlike the Ctx variants, args is a plain array rather than params, so callers must build
        /// the array themselves.
        /// </summary>
        public void Error(String message, object[] args)
        {
            // Same order as Message, recording first and forwarding second; an entry added here is
            // what makes HasErrors true.
            entryList.Add(new MonitoredUniversalLogEntry(DateTime.Now, String.Empty, String.Format(message, args), MonitoredUniversalLogEntryType.Error));
            _UniversalLog.Error(message, args);
        }

        /// <summary>
        /// Read from the inner log; the explicit ILog.Name below also reads the inner log, through
        /// the ILog interface.
        /// </summary>
        public String Name
        {
            get { return _UniversalLog.Name; }
        }

        /// <summary>
        /// Toggles only the inner log; entries are still added to entryList whatever this value is.
        /// </summary>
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
            // For example, after one Message, one Error and one Warning call, the list holds two
            // entries, one of type Error, so this returns true. Each read walks the whole list.
            get { return entryList.Where(entry => entry.Type == MonitoredUniversalLogEntryType.Error).Count() > 0; }
        }

        public Boolean HasWarnings
        {
            // Unlike HasErrors, this reads the inner log, because warnings are never recorded in
            // this class's list.
            get { return _UniversalLog.HasWarnings; }
        }

        /// <summary>
        /// Read from the inner log because Profile calls add nothing to entryList.
        /// </summary>
        public Boolean HasProfiling
        {
            get { return _UniversalLog.HasProfiling; }
        }

        public void MessageCtx(String context, String message, params object[] args)
        {
            // Context is stored exactly as given, beside the formatted text.
            entryList.Add(new MonitoredUniversalLogEntry(DateTime.Now, context, String.Format(message, args), MonitoredUniversalLogEntryType.Message));
            _UniversalLog.MessageCtx(context, message, args);
        }

        public void ErrorCtx(String context, String message, params Object[] args)
        {
            // Recorded as an Error with its context, so it also counts toward HasErrors.
            entryList.Add(new MonitoredUniversalLogEntry(DateTime.Now, context, String.Format(message, args), MonitoredUniversalLogEntryType.Error));
            _UniversalLog.ErrorCtx(context, message, args);
        }

        public void Exception(Exception ex, String message, params object[] args)
        {
            // Exceptions go only to the inner log, so GetEntries and HasErrors do not reflect
            // them.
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
            // Tool errors are not recorded as Error entries here, so they leave HasErrors false.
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
        /// Casts the inner log to ILog so that the ILog version of Name is the one returned.
        /// </summary>
        string ILog.Name
        {
            get
            {
                return ((ILog)_UniversalLog).Name;
            }
        }

        public void Connect(ILog log)
        {
            // A log already in _connectedLogs is skipped, so a repeated Connect attaches no second
            // relay.
            if (!IsConnected(log))
            {
                // Each connected log gets its own relay, all aimed at the inner log. Messages
                // arriving this way never enter entryList, so GetEntries and HasErrors do not see
                // them.
                LogRelayTarget relay = new LogRelayTarget(_UniversalLog);
                // The relay is stored so Disconnect can hand this same instance to DetachTarget.
                _connectedLogs[log] = relay;
                log.AttachTarget(relay);
            }
        }

        public bool IsConnected(ILog log)
        {
            return _connectedLogs.ContainsKey(log);
        }

        public void Disconnect(ILog log)
        {
            LogRelayTarget relay;
            // A log that was never connected is ignored. For a known log, the stored relay is
            // detached from it before its entry is removed.
            if (_connectedLogs.TryGetValue(log, out relay))
            {
                log.DetachTarget(relay);
                _connectedLogs.Remove(log);
            }
        }

        public void DisconnectAll()
        {
            // Keys are copied with ToList because Disconnect removes from the dictionary, and
            // changing it while enumerating its live key collection would throw.
            foreach (ILog log in _connectedLogs.Keys.ToList())
            {
                Disconnect(log);
            }
        }

        /// <summary>
        /// Logs connected through Connect, each with the target that passes its messages on to the
        /// inner log.
        /// </summary>
        private readonly Dictionary<ILog, LogRelayTarget> _connectedLogs = new Dictionary<ILog, LogRelayTarget>();

        /// <summary>
        /// Attached to a connected log: hands each of its messages to the inner log.
        /// </summary>
        private sealed class LogRelayTarget : LogTargetBase
        {
            private readonly ILog _destination;

            public LogRelayTarget(ILog destination)
                : base(true, false, true)
            {
                _destination = destination;
            }

            /// <summary>
            /// Called by the base target for each message from the connected log; the message is
            /// wrapped as a single LogMessage and merged into the destination on its own.
            /// </summary>
            protected override void ProcessMessageCore(LogMessageEventArgs args)
            {
                _destination.MergeMessages(new[] { new LogMessage(args, null) });
            }
        }

        #region Members passed on to the inner log
        /// <summary>
        /// These are the inner log's targets. Relays made by Connect are attached to the connected
        /// logs, not here, so they do not appear in this list.
        /// </summary>
        public IEnumerable<ILogTarget> Targets
        {
            get { return _UniversalLog.Targets; }
        }

        public void ToolExceptionAsWarning(Exception ex, String message, params Object[] args)
        {
            _UniversalLog.ToolExceptionAsWarning(ex, message, args);
        }

        public void ToolExceptionAsWarningCtx(String context, Exception ex, String message, params Object[] args)
        {
            _UniversalLog.ToolExceptionAsWarningCtx(context, ex, message, args);
        }

        public void ProfileWithIdCtx(String context, Guid profileId, String message, params Object[] args)
        {
            _UniversalLog.ProfileWithIdCtx(context, profileId, message, args);
        }

        public void ProfileEnd(Guid profileId)
        {
            _UniversalLog.ProfileEnd(profileId);
        }

        public void MessageCode(LoggableMessageCode code, params Object[] args)
        {
            _UniversalLog.MessageCode(code, args);
        }

        public void MessageCodeCtx(String context, LoggableMessageCode code, params Object[] args)
        {
            _UniversalLog.MessageCodeCtx(context, code, args);
        }

        public void MessageCodeCtx(String context, LoggableMessageCode code, Exception ex, params Object[] args)
        {
            _UniversalLog.MessageCodeCtx(context, code, ex, args);
        }

        public void Trace(String message, String memberName = "", String sourceFilePath = "", Int32 sourceLineNumber = -1)
        {
            _UniversalLog.Trace(message, memberName, sourceFilePath, sourceLineNumber);
        }

        public void TraceCtx(String context, String message, String memberName = "", String sourceFilePath = "", Int32 sourceLineNumber = -1)
        {
            _UniversalLog.TraceCtx(context, message, memberName, sourceFilePath, sourceLineNumber);
        }

        /// <summary>
        /// Merged messages go straight to the inner log and are not added to entryList.
        /// </summary>
        public void MergeMessages(IEnumerable<LogMessage> messages)
        {
            _UniversalLog.MergeMessages(messages);
        }

        /// <summary>
        /// Targets attach to the inner log, which does the actual writing.
        /// </summary>
        public void AttachTarget(ILogTarget logTarget)
        {
            _UniversalLog.AttachTarget(logTarget);
        }

        public bool IsAttached(ILogTarget logTarget)
        {
            return _UniversalLog.IsAttached(logTarget);
        }

        public void DetachTarget(ILogTarget logTarget)
        {
            _UniversalLog.DetachTarget(logTarget);
        }

        /// <summary>
        /// Shuts down only the inner log; connected logs keep their relays until Disconnect or
        /// DisconnectAll is called.
        /// </summary>
        public void Shutdown()
        {
            _UniversalLog.Shutdown();
        }
        #endregion // Members passed on to the inner log
    }
}

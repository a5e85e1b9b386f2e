using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using LORVIVIO.Base.Logging.Model;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Log object: formats each message, records whether errors, warnings or profile data were
    /// logged, and passes the message to its attached targets. The static part is the process
    /// wide log (<see cref="StaticLog"/> and the Log__ methods) and the events every log raises.
    /// </summary>
    public class Log : ILog
    {
        #region Static Events
        /// <summary>
        /// Raised for info and profile messages of every enabled log.
        /// </summary>
        public static event EventHandler<LogMessageEventArgs> LogMessage;

        /// <summary>
        /// Raised for error, tool error and tool exception messages of every enabled log.
        /// </summary>
        public static event EventHandler<LogMessageEventArgs> LogError;

        /// <summary>
        /// Raised for warning messages of every enabled log.
        /// </summary>
        public static event EventHandler<LogMessageEventArgs> LogWarning;

        /// <summary>
        /// Raised for debug messages of every enabled log.
        /// </summary>
        public static event EventHandler<LogMessageEventArgs> LogDebug;
        #endregion // Static Events

        #region Static Properties
        /// <summary>
        /// The process wide log the Log__ methods write to.
        /// </summary>
        public static IUniversalLog StaticLog
        {
            get { return (ms_staticLog); }
        }
        private static readonly IUniversalLog ms_staticLog = new UniversalLog("StaticLog");
        #endregion // Static Properties

        #region Member Data
        private String m_sName;
        private bool m_bEnabled;
        private bool m_bHasErrors;
        private bool m_bHasWarnings;
        private bool m_bHasProfiling;
        private readonly List<ILogTarget> m_targets = new List<ILogTarget>();
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Gets the name of this log object.
        /// </summary>
        public String Name
        {
            get { return (m_sName); }
        }

        /// <summary>
        /// Gets/sets whether logging to the registered targets is enabled.
        /// </summary>
        public bool Enabled
        {
            get { return (m_bEnabled); }
            set { m_bEnabled = value; }
        }

        /// <summary>
        /// Gets whether errors (including tool errors and exceptions) have been logged.
        /// </summary>
        public bool HasErrors
        {
            get { return (m_bHasErrors); }
        }

        /// <summary>
        /// Gets whether warnings have been logged.
        /// </summary>
        public bool HasWarnings
        {
            get { return (m_bHasWarnings); }
        }

        /// <summary>
        /// Gets whether profile messages have been logged.
        /// </summary>
        public bool HasProfiling
        {
            get { return (m_bHasProfiling); }
        }

        /// <summary>
        /// Gets a snapshot of the attached targets.
        /// </summary>
        public IEnumerable<ILogTarget> Targets
        {
            get
            {
                lock (m_targets)
                {
                    return (m_targets.ToArray());
                }
            }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Enabled log named "Log".
        /// </summary>
        public Log()
            : this("Log")
        {
        }

        /// <summary>
        /// Enabled log with the given name.
        /// </summary>
        public Log(String name)
            : this(name, true)
        {
        }

        /// <summary>
        /// Log with the given name, enabled or not.
        /// </summary>
        public Log(String name, bool enabled)
        {
            m_sName = name;
            m_bEnabled = enabled;
        }
        #endregion // Constructor(s)

        #region Static Log Methods
        /// <summary>
        /// Doubles the braces of plain text, so it passes through message formatting unchanged.
        /// </summary>
        public static String EscapeMessage(String message)
        {
            if (message == null)
                return (null);
            return (message.Replace("{", "{{").Replace("}", "}}"));
        }

        public static void Log__Message(String message, params object[] args)
        {
            StaticLog.Message(message, args);
        }

        public static void Log__MessageCtx(String context, String message, params object[] args)
        {
            StaticLog.MessageCtx(context, message, args);
        }

        public static void Log__Error(String message, params object[] args)
        {
            StaticLog.Error(message, args);
        }

        public static void Log__ErrorCtx(String context, String message, params object[] args)
        {
            StaticLog.ErrorCtx(context, message, args);
        }

        public static void Log__Warning(String message, params object[] args)
        {
            StaticLog.Warning(message, args);
        }

        public static void Log__WarningCtx(String context, String message, params object[] args)
        {
            StaticLog.WarningCtx(context, message, args);
        }

        public static void Log__Debug(String message, params object[] args)
        {
            StaticLog.Debug(message, args);
        }

        public static void Log__DebugCtx(String context, String message, params object[] args)
        {
            StaticLog.DebugCtx(context, message, args);
        }

        /// <summary>
        /// Logs an exception as a tool exception.
        /// </summary>
        public static void Log__Exception(Exception ex, String message, params object[] args)
        {
            StaticLog.ToolException(ex, message, args);
        }

        public static void Log__ExceptionCtx(Exception ex, String context, String message, params object[] args)
        {
            StaticLog.ToolExceptionCtx(context, ex, message, args);
        }

        public static void Log__Profile(String message, params object[] args)
        {
            StaticLog.Profile(message, args);
        }

        public static void Log__ProfileEnd()
        {
            StaticLog.ProfileEnd();
        }
        #endregion // Static Log Methods

        #region Message Handling
        public void Message(String message, params object[] args)
        {
            this.Write(LogLevel.Info, null, null, message, args);
        }

        public void MessageCtx(String context, String message, params object[] args)
        {
            this.Write(LogLevel.Info, context, null, message, args);
        }

        public void Error(String message, params object[] args)
        {
            this.Write(LogLevel.Error, null, null, message, args);
        }

        public void ErrorCtx(String context, String message, params object[] args)
        {
            this.Write(LogLevel.Error, context, null, message, args);
        }

        /// <summary>
        /// Logged as a tool exception, like <see cref="ToolException"/>.
        /// </summary>
        [Obsolete("Use ToolError or ToolException instead.")]
        public void Exception(Exception ex, String message, params object[] args)
        {
            this.Write(LogLevel.ToolException, null, ex, message, args);
        }

        [Obsolete("Use ToolErrorCtx or ToolExceptionCtx instead.")]
        public void ExceptionCtx(String context, Exception ex, String message, params object[] args)
        {
            this.Write(LogLevel.ToolException, context, ex, message, args);
        }

        public void ToolException(Exception ex, String message, params object[] args)
        {
            this.Write(LogLevel.ToolException, null, ex, message, args);
        }

        public void ToolExceptionCtx(String context, Exception ex, String message, params object[] args)
        {
            this.Write(LogLevel.ToolException, context, ex, message, args);
        }

        public void ToolExceptionAsWarning(Exception ex, String message, params object[] args)
        {
            this.Write(LogLevel.Warning, null, ex, message, args);
        }

        public void ToolExceptionAsWarningCtx(String context, Exception ex, String message, params object[] args)
        {
            this.Write(LogLevel.Warning, context, ex, message, args);
        }

        public void ToolError(String message, params object[] args)
        {
            this.Write(LogLevel.ToolError, null, null, message, args);
        }

        public void ToolErrorCtx(String context, String message, params object[] args)
        {
            this.Write(LogLevel.ToolError, context, null, message, args);
        }

        public void Warning(String message, params object[] args)
        {
            this.Write(LogLevel.Warning, null, null, message, args);
        }

        public void WarningCtx(String context, String message, params object[] args)
        {
            this.Write(LogLevel.Warning, context, null, message, args);
        }

        public void Debug(String message, params object[] args)
        {
            this.Write(LogLevel.Debug, null, null, message, args);
        }

        public void DebugCtx(String context, String message, params object[] args)
        {
            this.Write(LogLevel.Debug, context, null, message, args);
        }

        public void Profile(String message, params object[] args)
        {
            this.Write(LogLevel.Profile, null, null, message, args);
        }

        public void ProfileCtx(String context, String message, params object[] args)
        {
            this.Write(LogLevel.Profile, context, null, message, args);
        }

        public void ProfileEnd()
        {
            this.Dispatch(new LogMessageEventArgs(LogLevel.ProfileEnd, null, String.Empty));
        }

        public void ProfileWithIdCtx(String context, Guid profileId, String message, params object[] args)
        {
            LogMessageEventArgs e = new LogMessageEventArgs(LogLevel.Profile, context, Format(message, args));
            e.ProfileId = profileId;
            this.Dispatch(e);
        }

        public void ProfileEnd(Guid profileId)
        {
            LogMessageEventArgs e = new LogMessageEventArgs(LogLevel.ProfileEnd, null, String.Empty);
            e.ProfileId = profileId;
            this.Dispatch(e);
        }

        public void MessageCode(LoggableMessageCode code, params object[] args)
        {
            this.MessageCodeCtx(null, code, null, args);
        }

        public void MessageCodeCtx(String context, LoggableMessageCode code, params object[] args)
        {
            this.MessageCodeCtx(context, code, null, args);
        }

        public void MessageCodeCtx(String context, LoggableMessageCode code, Exception ex, params object[] args)
        {
            if (code == null)
                throw new ArgumentNullException("code");
            LogMessageEventArgs e = new LogMessageEventArgs(code.Level, context, Compose(code.MessageFormat, args, ex));
            e.MessageCode = code;
            this.Dispatch(e);
        }

        public void Trace(String message, [CallerMemberName] String memberName = "", [CallerFilePath] String sourceFilePath = "", [CallerLineNumber] Int32 sourceLineNumber = -1)
        {
            this.TraceCtx(null, message, memberName, sourceFilePath, sourceLineNumber);
        }

        /// <summary>
        /// Logged at debug level, followed by the member and source position in brackets.
        /// </summary>
        public void TraceCtx(String context, String message, [CallerMemberName] String memberName = "", [CallerFilePath] String sourceFilePath = "", [CallerLineNumber] Int32 sourceLineNumber = -1)
        {
            String text = String.Format(CultureInfo.InvariantCulture, "{0} [{1} {2}:{3}]",
                message, memberName, Path.GetFileName(sourceFilePath ?? String.Empty), sourceLineNumber);
            this.Dispatch(new LogMessageEventArgs(LogLevel.Debug, context, text));
        }

        public void MergeMessages(IEnumerable<Model.LogMessage> messages)
        {
            if (!this.Enabled || messages == null)
                return;
            Model.LogMessage[] batch = messages.Where(item => item != null).ToArray();
            foreach (Model.LogMessage message in batch)
                this.Record(message.Level);
            foreach (ILogTarget target in this.Targets)
            {
                Model.LogMessage[] accepted = batch.Where(item => Accepts(target, item.Level)).ToArray();
                if (accepted.Length > 0)
                    target.ProcessMessages(accepted);
            }
        }
        #endregion // Message Handling

        #region Target Management
        public void AttachTarget(ILogTarget logTarget)
        {
            if (logTarget == null)
                throw new ArgumentNullException("logTarget");
            lock (m_targets)
            {
                if (!m_targets.Contains(logTarget))
                    m_targets.Add(logTarget);
            }
        }

        public bool IsAttached(ILogTarget logTarget)
        {
            lock (m_targets)
            {
                return (m_targets.Contains(logTarget));
            }
        }

        public void DetachTarget(ILogTarget logTarget)
        {
            lock (m_targets)
            {
                m_targets.Remove(logTarget);
            }
        }
        #endregion // Target Management

        #region Control
        /// <summary>
        /// Shuts down and detaches every attached target.
        /// </summary>
        public void Shutdown()
        {
            ILogTarget[] targets;
            lock (m_targets)
            {
                targets = m_targets.ToArray();
                m_targets.Clear();
            }
            foreach (ILogTarget target in targets)
                target.Shutdown();
        }
        #endregion // Control

        #region Private Methods
        /// <summary>
        /// Formats a message (and any exception) and passes it on.
        /// </summary>
        private void Write(LogLevel level, String context, Exception ex, String message, object[] args)
        {
            this.Dispatch(new LogMessageEventArgs(level, context, Compose(message, args, ex)));
        }

        /// <summary>
        /// Records the message, raises the static event for its level and hands it to every
        /// target whose level lets it through.
        /// </summary>
        private void Dispatch(LogMessageEventArgs e)
        {
            if (!this.Enabled)
                return;

            this.Record(e.Level);

            EventHandler<LogMessageEventArgs> handler = null;
            switch (e.Level)
            {
                case LogLevel.ToolException:
                case LogLevel.ToolError:
                case LogLevel.Error:
                    handler = LogError;
                    break;
                case LogLevel.Warning:
                    handler = LogWarning;
                    break;
                case LogLevel.Info:
                case LogLevel.Profile:
                    handler = LogMessage;
                    break;
                case LogLevel.Debug:
                    handler = LogDebug;
                    break;
            }
            if (handler != null)
                handler(this, e);

            foreach (ILogTarget target in this.Targets)
            {
                if (!Accepts(target, e.Level))
                    continue;
                LogTargetBase targetBase = target as LogTargetBase;
                if (targetBase != null)
                    targetBase.ProcessMessage(e);
                else
                    target.ProcessMessages(new Model.LogMessage(e, null));
            }
        }

        /// <summary>
        /// Sets the error, warning and profiling flags for a logged level.
        /// </summary>
        private void Record(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.ToolException:
                case LogLevel.ToolError:
                case LogLevel.Error:
                    m_bHasErrors = true;
                    break;
                case LogLevel.Warning:
                    m_bHasWarnings = true;
                    break;
                case LogLevel.Profile:
                    m_bHasProfiling = true;
                    break;
            }
        }

        /// <summary>
        /// A target takes a message whose level is as severe as its level, or the factory's
        /// current level when it has no override, or more severe. A profile end goes wherever its
        /// profile message went.
        /// </summary>
        private static bool Accepts(ILogTarget target, LogLevel level)
        {
            LogLevel threshold = target.LogLevelOverride ?? LogFactory.CurrentLogLevel;
            if (level == LogLevel.ProfileEnd)
                level = LogLevel.Profile;
            return (level <= threshold);
        }

        /// <summary>
        /// Applies the format arguments; a message logged without arguments is formatted too, so
        /// plain text with braces goes through <see cref="EscapeMessage"/>.
        /// </summary>
        private static String Format(String message, object[] args)
        {
            return (String.Format(message ?? String.Empty, args ?? new object[0]));
        }

        /// <summary>
        /// The formatted message, followed by the exception's formatted lines when there is one.
        /// </summary>
        private static String Compose(String message, object[] args, Exception ex)
        {
            String text = Format(message, args);
            if (ex == null)
                return (text);
            return (text + Environment.NewLine + String.Join(Environment.NewLine, new ExceptionFormatter(ex).Format()));
        }
        #endregion // Private Methods
    } // Log
} // LORVIVIO.Base.Logging namespace

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Describes a Log interface.
    /// </summary>
    public interface ILog
    {
        #region Properties
        /// <summary>
        /// Gets the name of this log object.
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Gets/sets whether logging to the registered targets is enabled.
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// Gets whether errors have been reported in this log.
        /// </summary>
        bool HasErrors { get; }

        /// <summary>
        /// Gets whether warnings have been reported in this log.
        /// </summary>
        bool HasWarnings { get; }

        /// <summary>
        /// Gets whether profile data has been reported in this log.
        /// </summary>
        bool HasProfiling { get; }

        /// <summary>
        /// Gets the collection of registered log targets.
        /// </summary>
        IEnumerable<ILogTarget> Targets { get; }
        #endregion // Properties

        #region Message Handling
        /// <summary>
        /// Every message method takes a composite format string with args; the Ctx variants add a
        /// context label shown by targets with ShowContext set.
        /// </summary>
        void Message(String message, params object[] args);
        void MessageCtx(String context, String message, params object[] args);

        void Error(String message, params object[] args);
        void ErrorCtx(String context, String message, params object[] args);

        [Obsolete("Use ToolError or ToolException instead.")]
        void Exception(Exception ex, String message, params object[] args);
        [Obsolete("Use ToolErrorCtx or ToolExceptionCtx instead.")]
        void ExceptionCtx(String context, Exception ex, String message, params object[] args);

        /// <summary>
        /// ToolException and ToolError are the replacements for the obsolete Exception methods.
        /// </summary>
        void ToolException(Exception ex, string message, params object[] args);
        void ToolExceptionCtx(String context, Exception ex, string message, params object[] args);

        /// <summary>
        /// Reports an exception at warning level, so it should affect HasWarnings rather than
        /// HasErrors.
        /// </summary>
        void ToolExceptionAsWarning(Exception ex, string message, params object[] args);
        void ToolExceptionAsWarningCtx(String context, Exception ex, string message, params object[] args);

        void ToolError(String message, params object[] args);
        void ToolErrorCtx(String context, String message, params object[] args);

        void Warning(String message, params object[] args);
        void WarningCtx(String context, String message, params object[] args);

        void Debug(String message, params object[] args);
        void DebugCtx(String context, String message, params object[] args);
        
        /// <summary>
        /// Profile calls are closed by ProfileEnd, which takes no arguments.
        /// </summary>
        void Profile(String message, params object[] args );
        void ProfileCtx(String Context, String message, params object[] args );
        void ProfileEnd( );

        /// <summary>
        /// Profile Begin End API: a profile started with an id is ended by ProfileEnd with the
        /// same id.
        /// </summary>
        void ProfileWithIdCtx(String context, Guid profileId, String message, params object[] args);
        void ProfileEnd(Guid profileId);

        /// <summary>
        /// Logs the message a <see cref="LoggableMessageCode"/> defines, at its level.
        /// </summary>
        void MessageCode(LoggableMessageCode code, params object[] args);
        void MessageCodeCtx(String context, LoggableMessageCode code, params object[] args);
        void MessageCodeCtx(String context, LoggableMessageCode code, Exception ex, params object[] args);

        /// <summary>
        /// Logs a debug message marked with the calling member and source position.
        /// </summary>
        void Trace(String message, [CallerMemberName] String memberName = "", [CallerFilePath] String sourceFilePath = "", [CallerLineNumber] Int32 sourceLineNumber = -1);
        void TraceCtx(String context, String message, [CallerMemberName] String memberName = "", [CallerFilePath] String sourceFilePath = "", [CallerLineNumber] Int32 sourceLineNumber = -1);

        /// <summary>
        /// Passes already stored messages on to the targets, keeping their timestamps.
        /// </summary>
        void MergeMessages(IEnumerable<LogMessage> messages);
        #endregion // Message Handling

        #region Target Management
        /// <summary>
        /// Targets attached here receive messages while Enabled is true.
        /// </summary>
        void AttachTarget(ILogTarget logTarget);
        bool IsAttached(ILogTarget logTarget);
        void DetachTarget(ILogTarget logTarget);
        #endregion // Target Management

        #region Control
        /// <summary>
        /// Ends logging for this log and its targets.
        /// </summary>
        void Shutdown();
        #endregion // Control
    } // ILog
}

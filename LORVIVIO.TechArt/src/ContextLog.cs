/*
 * Decorates another ILog so that calls made through it carry this instance's context. The logging
 * methods, one per level, turn a plain call into the wrapped log's Ctx variant with Context as the
 * context, and turn a Ctx call into the same variant with the two contexts joined. Targets,
 * Enabled, Name, Shutdown and the obsolete flags pass straight through, so they read and change
 * the wrapped log itself. The class holds no state beyond the context and the wrapped log, both
 * fixed at construction, and wrapping one ContextLog in another stacks the prefixes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.TechArt
{
    /// <summary>
    /// Wraps another log and prefixes every message with this instance's context; a nested context
    /// becomes "outer - inner".
    /// </summary>
    public class ContextLog : ILog
    {
        #region Private Members

        /// <summary>
        /// Getter-only and set only in the constructor, so every call made through this instance
        /// uses the same prefix.
        /// </summary>
        private string Context { get; }
        /// <summary>
        /// All targets, flags and messages live on this wrapped log; this class only rewrites
        /// contexts before forwarding.
        /// </summary>
        private ILog Log { get; }

        /// <summary>
        /// Separator between this log's context and any context passed to a Ctx call.
        /// </summary>
        private readonly string CONTEXT_SPLIT_STRING = " - ";

        #endregion

        /// <summary>
        /// Neither argument is checked, so a null log only fails when a member is first used.
        /// </summary>
        public ContextLog(string context, ILog log)
        {
            Context = context;
            Log = log;
        }

        #region ILog Interface

        /// <summary>
        /// Reads the wrapped log's flag directly, so it also counts messages logged on that log
        /// without this wrapper.
        /// </summary>
        [Obsolete("Use a StatisticsTarget and the HasErrors method in there instead.")]
        public bool HasErrors => Log.HasErrors;

        [Obsolete("Use a StatisticsTarget and the HasProfiling method in there instead.")]
        public bool HasProfiling => Log.HasProfiling;

        [Obsolete("Use a StatisticsTarget and the HasWarnings method in there instead.")]
        public bool HasWarnings => Log.HasWarnings;


        /// <summary>
        /// The name is the wrapped log's; this wrapper has no name of its own.
        /// </summary>
        public string Name => Log.Name;

        public IEnumerable<ILogTarget> Targets => Log.Targets;

        /// <summary>
        /// The setter writes through, so disabling here disables the wrapped log for every caller
        /// that shares it.
        /// </summary>
        public bool Enabled { get => Log.Enabled; set => Log.Enabled = value; }

        /// <summary>
        /// The target is attached to the wrapped log, so it also receives messages logged there
        /// directly or through other wrappers.
        /// </summary>
        public void AttachTarget(ILogTarget logTarget) => Log.AttachTarget(logTarget);

        /// <summary>
        /// A plain call becomes a Ctx call, so with Context "Export" the wrapped log sees context
        /// "Export" and the message unchanged.
        /// </summary>
        public void Debug(string message) => Log.DebugCtx(Context, message);

        public void Debug(string format, params object[] args) => Log.DebugCtx(Context, format, args);

        /// <summary>
        /// Example: Context "Export" and context "Mesh" reach the wrapped log as "Export - Mesh";
        /// string.Join treats a null context as empty, giving "Export - ".
        /// </summary>
        public void DebugCtx(string context, string message) => Log.DebugCtx(string.Join(CONTEXT_SPLIT_STRING, Context, context), message);

        public void DebugCtx(string context, string format, params object[] args) => Log.DebugCtx(string.Join(CONTEXT_SPLIT_STRING, Context, context), format, args);

        public void DetachTarget(ILogTarget logTarget) => Log.DetachTarget(logTarget);

        public void Error(string message) => Log.ErrorCtx(Context, message);

        public void Error(string format, params object[] args) => Log.ErrorCtx(Context, format, args);

        public void ErrorCtx(string context, string message) => Log.ErrorCtx(string.Join(CONTEXT_SPLIT_STRING, Context, context), message);

        public void ErrorCtx(string context, string format, params object[] args) => Log.ErrorCtx(string.Join(CONTEXT_SPLIT_STRING, Context, context), format, args);

        /// <summary>
        /// Routes through ToolException, so the message is logged as a tool exception under this
        /// context.
        /// </summary>
        public void Exception(Exception ex, string message, params object[] args) => ToolException(ex, message, args);

        /// <summary>
        /// Forwards to ToolExceptionCtx, which adds the prefix, so the context is joined only once
        /// on this path.
        /// </summary>
        public void ExceptionCtx(string context, Exception ex, string message, params object[] args) => ToolExceptionCtx(context, ex, message, args);

        public bool IsAttached(ILogTarget logTarget) => Log.IsAttached(logTarget);

        /// <summary>
        /// Example: under Context "Export", a message with context "Load" becomes "Export - Load",
        /// and one with a null or empty context becomes just "Export".
        /// </summary>
        public void MergeMessages(IEnumerable<LogMessage> messages)
        {
            // Messages without their own context take just this context; the rest get it prefixed.
            // Each message is rebuilt with every other field copied as it was.
            IEnumerable<LogMessage> finalMessages = messages
                .Select(message => new { message, processedContext = String.IsNullOrEmpty(message.Context) ? Context : String.Join(CONTEXT_SPLIT_STRING, Context, message.Context) })
                .Select(entry =>
                    new LogMessage(entry.message.Level, entry.processedContext, entry.message.Message, entry.message.MessageCode,
                        entry.message.Timestamp, entry.message.SystemContext, entry.message.Thread, entry.message.TaskId,
                        entry.message.ProfileId));
            // The Select chain is lazy, so the rebuilt messages are created only when the wrapped
            // log enumerates them, and again on each further enumeration.
            Log.MergeMessages(finalMessages);
        }

        /// <summary>
        /// The array overload forwards to the enumerable overload, which applies the same
        /// prefixing.
        /// </summary>
        public void MergeMessages(params LogMessage[] messages) => MergeMessages(messages.ToList());

        /// <summary>
        /// Messages without a format keep the Ctx overload without args, so the text is passed on
        /// as it is.
        /// </summary>
        public void Message(string message) => Log.MessageCtx(Context, message);

        public void Message(string format, params object[] args) => Log.MessageCtx(Context, format, args);

        /// <summary>
        /// Message codes follow the same scheme: the plain overloads pass Context and the Ctx
        /// overloads pass the joined context.
        /// </summary>
        public void MessageCode(LoggableMessageCode code) => Log.MessageCodeCtx(Context, code);

        public void MessageCode(LoggableMessageCode code, params object[] args) => Log.MessageCodeCtx(Context, code, args);

        public void MessageCode(LoggableMessageCode code, Exception ex, params object[] args) => Log.MessageCodeCtx(Context, code, ex, args);

        /// <summary>
        /// Example: Context "Export" and context "Mesh" give a message code logged under "Export -
        /// Mesh".
        /// </summary>
        public void MessageCodeCtx(string context, LoggableMessageCode code) => Log.MessageCodeCtx(string.Join(CONTEXT_SPLIT_STRING, Context, context), code);

        public void MessageCodeCtx(string context, LoggableMessageCode code, Exception ex, params object[] args) => Log.MessageCodeCtx(string.Join(CONTEXT_SPLIT_STRING, Context, context), code, ex, args);

        public void MessageCodeCtx(string context, LoggableMessageCode code, params object[] args) => Log.MessageCodeCtx(string.Join(CONTEXT_SPLIT_STRING, Context, context), code, args);

        public void MessageCtx(string context, string message) => Log.MessageCtx(string.Join(CONTEXT_SPLIT_STRING, Context, context), message);

        public void MessageCtx(string context, string format, params object[] args) => Log.MessageCtx(string.Join(CONTEXT_SPLIT_STRING, Context, context), format, args);

        /// <summary>
        /// Profile start messages carry the context like the other levels.
        /// </summary>
        public void Profile(string message) => Log.ProfileCtx(Context, message);

        public void Profile(string format, params object[] args) => Log.ProfileCtx(Context, format, args);

        public void ProfileCtx(string context, string message) => Log.ProfileCtx(string.Join(CONTEXT_SPLIT_STRING, Context, context), message);

        public void ProfileCtx(string context, string format, params object[] args) => Log.ProfileCtx(string.Join(CONTEXT_SPLIT_STRING, Context, context), format, args);

        /// <summary>
        /// Profile ends are forwarded without context because they take none.
        /// </summary>
        public void ProfileEnd() => Log.ProfileEnd();

        public void ProfileEnd(Guid profileId) => Log.ProfileEnd(profileId);

        /// <summary>
        /// The profile id is passed through unchanged, so the ProfileEnd(Guid) forwarded below
        /// reaches the wrapped log with the same id.
        /// </summary>
        public void ProfileWithId(Guid profileId, string message) => Log.ProfileWithIdCtx(Context, profileId, message);

        public void ProfileWithId(Guid profileId, string format, params object[] args) => Log.ProfileWithIdCtx(Context, profileId, format, args);

        public void ProfileWithIdCtx(string context, Guid profileId, string message) => Log.ProfileWithIdCtx(string.Join(CONTEXT_SPLIT_STRING, Context, context), profileId, message);

        public void ProfileWithIdCtx(string context, Guid profileId, string format, params object[] args) => Log.ProfileWithIdCtx( string.Join(CONTEXT_SPLIT_STRING, Context, context), profileId, format, args);

        /// <summary>
        /// Shuts down the wrapped log itself, which affects every other user of that log.
        /// </summary>
        public void Shutdown() => Log.Shutdown();

        /// <summary>
        /// Tool errors go to ToolErrorCtx with Context, just as the other levels do.
        /// </summary>
        public void ToolError(string message) => Log.ToolErrorCtx(Context, message);

        public void ToolError(string format, params object[] args) => Log.ToolErrorCtx(Context, format, args);

        public void ToolErrorCtx(string context, string message) => Log.ToolErrorCtx(string.Join(CONTEXT_SPLIT_STRING, Context, context), message);

        public void ToolErrorCtx(string context, string format, params object[] args) => Log.ToolErrorCtx(string.Join(CONTEXT_SPLIT_STRING, Context, context), format, args);

        public void ToolException(Exception ex, string message) => Log.ToolExceptionCtx(Context, ex, message);

        public void ToolException(Exception ex, string format, params object[] args) => Log.ToolExceptionCtx(Context, ex, format, args);

        /// <summary>
        /// Exceptions logged as warnings keep the exception object and add the context like the
        /// other levels.
        /// </summary>
        public void ToolExceptionAsWarning(Exception ex, string message) => Log.ToolExceptionAsWarningCtx(Context, ex, message);

        public void ToolExceptionAsWarning(Exception ex, string format, params object[] args) => Log.ToolExceptionAsWarningCtx(Context, ex, format, args);

        public void ToolExceptionAsWarningCtx(string context, Exception ex, string message) => Log.ToolExceptionAsWarningCtx(string.Join(CONTEXT_SPLIT_STRING, Context, context), ex, message);

        public void ToolExceptionAsWarningCtx(string context, Exception ex, string format, params object[] args) => Log.ToolExceptionAsWarningCtx(string.Join(CONTEXT_SPLIT_STRING, Context, context), ex, format, args);

        /// <summary>
        /// This overload and the next are where the joined context is built for ExceptionCtx as
        /// well.
        /// </summary>
        public void ToolExceptionCtx(string context, Exception ex, string message) => Log.ToolExceptionCtx(string.Join(CONTEXT_SPLIT_STRING, Context, context), ex, message);

        public void ToolExceptionCtx(string context, Exception ex, string format, params object[] args) => Log.ToolExceptionCtx(string.Join(CONTEXT_SPLIT_STRING, Context, context), ex, format, args);

        /// <summary>
        /// Trace calls pass through without adding this log's context.
        /// </summary>
        public void Trace(string message, string memberName = "", string sourceFilePath = "", int sourceLineNumber = -1) => Log.Trace(message, memberName, sourceFilePath, sourceLineNumber);

        /// <summary>
        /// The given context is passed on unprefixed, unlike the other Ctx methods.
        /// </summary>
        public void TraceCtx(string context, string message, string memberName = "", string sourceFilePath = "", int sourceLineNumber = -1) => Log.TraceCtx(context, message, memberName, sourceFilePath, sourceLineNumber);

        /// <summary>
        /// Warnings end the list with the same two-way scheme: Context alone for plain calls,
        /// joined context for Ctx calls.
        /// </summary>
        public void Warning(string message) => Log.WarningCtx(Context, message);

        public void Warning(string format, params object[] args) => Log.WarningCtx(Context, format, args);

        public void WarningCtx(string context, string message) => Log.WarningCtx(string.Join(CONTEXT_SPLIT_STRING, Context, context), message);

        /// <summary>
        /// Example: Context "Export" and context "Bake" give a formatted warning under "Export -
        /// Bake".
        /// </summary>
        public void WarningCtx(string context, string format, params object[] args) => Log.WarningCtx(string.Join(CONTEXT_SPLIT_STRING, Context, context), format, args);

        #endregion
    }
}

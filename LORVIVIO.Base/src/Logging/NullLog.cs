#region Imports
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using LORVIVIO.Base.Logging.Model;
#endregion // Imports

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Implementation of the <see cref="ILog"/> interface that drops all message.
    /// </summary>
    public class NullLog : ILog
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="NullLog"/> class.
        /// </summary>
        private NullLog()
        {
        }
        #endregion // Constructor

        #region Properties
        /// <summary>
        /// Gets a new instance of the <see cref="NullLog"/> class that is the default instance of the <see cref="ILog"/>
        /// </summary>
        public static readonly ILog Default = new NullLog();

        /// <summary>
        /// Gets the name of the log.
        /// </summary>
        public String Name
        {
            get
            {
                return "Null Log";
            }
        }

        /// <summary>
        /// Gets or sets whether logging is currently enabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                // Always reports enabled and ignores assignments, so callers that check Enabled
                // before formatting messages still do that formatting work, even though the
                // messages are discarded.
                return true;
            }

            set
            {
            }
        }

        /// <summary>
        /// Gets a value indicating whether the log has any messages that have been logged with warning or error LogManager.Levels 
        /// </summary>
        public bool HasErrors
        {
            // Always false, because nothing is recorded, so code that changes its behaviour after
            // errors will never see one through this log.
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether the log has any messages that have been logged with the warning level.
        /// </summary>
        public bool HasWarnings
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether the log has any messages that have been logged with the profile level.
        /// </summary>
        public bool HasProfiling
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a collection of <see cref="ILogTarget"/> currently attached to the log. This property may be null if the underlying implementation does not support
        /// log targets.
        /// </summary>
        public IEnumerable<ILogTarget> Targets
        {
            // Returns a new empty array on every call rather than null, even though the interface
            // remarks allow null; callers can enumerate it without checking.
            get { return new ILogTarget[] { }; }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Logs the specified message at the default Info level.
        /// </summary>
        public void Message(string message)
        {
        }

        /// <summary>
        /// Logs the specified formatted message at the default Info level.
        /// </summary>
        public void Message(string format, params object[] args)
        {
        }

        /// <summary>
        /// Logs the specified message at the default Info level with an associated logging context name.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="message"></param>
        public void MessageCtx(string context, string message)
        {
        }

        /// <summary>
        /// Logs the specified formatted message at the default Info level with an associated logging context name.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void MessageCtx(string context, string format, params object[] args)
        {
        }

        /// <summary>
        /// Logs the message defined by the <see cref="LoggableMessageCode"/> object at the default Info level.
        /// </summary>
        /// <param name="code">
        /// The <see cref="LoggableMessageCode"/> defining the message.
        /// </param>
        public void MessageCode(LoggableMessageCode code)
        {
        }

        /// <summary>
        /// Logs the formatted message defined by the <see cref="LoggableMessageCode"/> object at the default Info level.
        /// </summary>
        /// <param name="code">
        /// The <see cref="LoggableMessageCode"/> defining the message.
        /// </param>
        /// <param name="args">
        /// A variable number of objects to format into the message retrieved from the <see cref="LoggableMessageCode"/>.
        /// </param>
        public void MessageCode(LoggableMessageCode code, params object[] args)
        {
        }

        /// <summary>
        /// Logs the formatted message defined by the <see cref="LoggableMessageCode"/> object at the default Info level with an associated exception.
        /// </summary>
        /// <param name="code">
        /// The <see cref="LoggableMessageCode"/> defining the message.
        /// </param>
        /// <param name="ex">
        /// Exception to be logged.
        /// </param>
        /// <param name="args">
        /// A variable number of objects to format into the message retrieved from the <see cref="LoggableMessageCode"/>.
        /// </param>
        public void MessageCode(LoggableMessageCode code, Exception ex, params object[] args)
        {
        }

        /// <summary>
        /// Logs the message defined by the <see cref="LoggableMessageCode"/> object at the default Info level with an associated logging context name.
        /// </summary>
        /// <param name="context">
        /// The logging context name for this message.
        /// </param>
        /// <param name="code">
        /// The <see cref="LoggableMessageCode"/> defining the message.
        /// </param>
        public void MessageCodeCtx(String context, LoggableMessageCode code)
        {
        }

        /// <summary>
        /// Logs the formatted message defined by the <see cref="LoggableMessageCode"/> object at the default Info level with an associated logging context name and exception.
        /// </summary>
        /// <param name="context">
        /// The logging context name for this message.
        /// </param>
        /// <param name="code">
        /// The <see cref="LoggableMessageCode"/> defining the message.
        /// </param>
        /// <param name="ex">
        /// Exception to be logged.
        /// </param>
        /// <param name="args">
        /// A variable number of objects to format into the message retrieved from the <see cref="LoggableMessageCode"/>.
        /// </param>
        public void MessageCodeCtx(String context, LoggableMessageCode code, Exception ex, params object[] args)
        {
        }

        /// <summary>
        /// Logs the formatted message defined by the <see cref="LoggableMessageCode"/> object at the default Info level with an associated logging context name.
        /// </summary>
        /// <param name="context">
        /// The logging context name for this message.
        /// </param>
        /// <param name="code">
        /// The <see cref="LoggableMessageCode"/> defining the message.
        /// </param>
        /// <param name="args">
        /// A variable number of objects to format into the message retrieved from the <see cref="LoggableMessageCode"/>.
        /// </param>
        public void MessageCodeCtx(String context, LoggableMessageCode code, params object[] args)
        {
        }

        /// <summary>
        /// Logs the specified message at the Error level.
        /// </summary>
        public void Error(String message)
        {
        }

        /// <summary>
        /// Logs the specified formatted message at the Error level.
        /// </summary>
        public void Error(string format, params object[] args)
        {
        }

        /// <summary>
        /// Logs the specified message at the Error level with an associated logging context name and custom formatting.
        /// </summary>
        /// <param name="context">
        /// The logging context name for this message.
        /// </param>
        /// <param name="message">
        /// The message to log at the error level.
        /// </param>
        public void ErrorCtx(String context, string message)
        {
        }

        /// <summary>
        /// Logs the specified formatted message at the Error level with an associated logging context name.
        /// </summary>
        /// <param name="context">
        /// The logging context name for this message.
        /// </param>
        /// <param name="format">
        /// The format used to compose the message to log at the error level.
        /// </param>
        /// <param name="args">
        /// The objects to format the message with.
        /// </param>
        public void ErrorCtx(String context, string format, params object[] args)
        {
        }

        /// <summary>
        /// Logs an exception message at the Error level.
        /// </summary>
        /// <param name="ex">
        /// Exception to be logged.
        /// </param>
        /// <param name="message">
        /// The message to log at the error level.
        /// </param>
        /// <param name="args">
        /// Additional format args to use with the message.
        /// </param>
        public void Exception(Exception ex, String message, params Object[] args)
        {
        }

        /// <summary>
        /// Logs an exception message at the Error level with an associated logging context name.
        /// </summary>
        /// <param name="context">
        /// The logging context name for this message.
        /// </param>
        /// <param name="ex">
        /// Exception to be logged.
        /// </param>
        /// <param name="message">
        /// The message to log at the error level.
        /// </param>
        /// <param name="args">
        /// Additional format args to use with the message.
        /// </param>
        public void ExceptionCtx(String context, Exception ex, String message, params object[] args)
        {
        }

        /// <summary>
        /// Logs an exception message at the ToolError level.
        /// </summary>
        /// <param name="ex">
        /// Exception to be logged.
        /// </param>
        /// <param name="message">
        /// The message to log at the error level.
        /// </param>
        public void ToolException(Exception ex, String message)
        {
        }

        /// <summary>
        /// Logs an exception message at the ToolError level.
        /// </summary>
        /// <param name="ex">
        /// Exception to be logged.
        /// </param>
        /// <param name="format">
        /// The format used to compose the message to log at the error level.
        /// </param>
        /// <param name="args">
        /// The objects to format the message with.
        /// </param>
        public void ToolException(Exception ex, string format, params object[] args)
        {
        }

        /// <summary>
        /// Logs an exception message at the ToolError level with an associated logging context name.
        /// </summary>
        /// <param name="context">
        /// The logging context name for this message.
        /// </param>
        /// <param name="ex">
        /// Exception to be logged.
        /// </param>
        /// <param name="message">
        /// The message to log at the error level.
        /// </param>
        public void ToolExceptionCtx(String context, Exception ex, String message)
        {
        }

        /// <summary>
        /// Logs an exception message at the ToolError level with an associated logging context name.
        /// </summary>
        /// <param name="context">
        /// The logging context name for this message.
        /// </param>
        /// <param name="ex">
        /// Exception to be logged.
        /// </param>
        /// <param name="format">
        /// The format used to compose the message to log at the error level.
        /// </param>
        /// <param name="args">
        /// The objects to format the message with.
        /// </param>
        public void ToolExceptionCtx(String context, Exception ex, string format, params object[] args)
        {
        }

        /// <summary>
        /// Logs an exception message at the Warning level.
        /// </summary>
        /// <param name="ex">
        /// Exception to be logged.
        /// </param>
        /// <param name="message">
        /// The message to log at the error level.
        /// </param>
        public void ToolExceptionAsWarning(Exception ex, String message)
        {
        }

        /// <summary>
        /// Logs an exception message at the Warning level.
        /// </summary>
        /// <param name="ex">
        /// Exception to be logged.
        /// </param>
        /// <param name="format">
        /// The format used to compose the message to log at the error level.
        /// </param>
        /// <param name="args">
        /// The objects to format the message with.
        /// </param>
        public void ToolExceptionAsWarning(Exception ex, string format, params object[] args)
        {
        }

        /// <summary>
        /// Logs an exception message at the Warning level with an associated logging context name.
        /// </summary>
        /// <param name="context">
        /// The logging context name for this message.
        /// </param>
        /// <param name="ex">
        /// Exception to be logged.
        /// </param>
        /// <param name="message">
        /// The message to log at the error level.
        /// </param>
        public void ToolExceptionAsWarningCtx(String context, Exception ex, String message)
        {
        }

        /// <summary>
        /// Logs an exception message at the Warning level with an associated logging context name.
        /// </summary>
        /// <param name="context">
        /// The logging context name for this message.
        /// </param>
        /// <param name="ex">
        /// Exception to be logged.
        /// </param>
        /// <param name="format">
        /// The format used to compose the message to log at the error level.
        /// </param>
        /// <param name="args">
        /// The objects to format the message with.
        /// </param>
        public void ToolExceptionAsWarningCtx(String context, Exception ex, string format, params object[] args)
        {
        }

        /// <summary>
        /// Logs the specified message at the ToolError level.
        /// </summary>
        public void ToolError(String message)
        {
        }

        /// <summary>
        /// Logs the specified formatted message at the ToolError level.
        /// </summary>
        public void ToolError(string format, params object[] args)
        {
        }

        /// <summary>
        /// Logs the specified message at the ToolError level with an associated logging context name and custom formatting.
        /// </summary>
        /// <param name="context">
        /// The logging context name for this message.
        /// </param>
        /// <param name="message">
        /// The message to log at the tool error level.
        /// </param>
        public void ToolErrorCtx(String context, string message)
        {
        }

        /// <summary>
        /// Logs the specified message at the ToolError level with an associated logging context name.
        /// </summary>
        /// <param name="context">
        /// The logging context name for this message.
        /// </param>
        /// <param name="format">
        /// The format used to compose the message to log at the tool error level.
        /// </param>
        /// <param name="args">
        /// The objects to format the message with.
        /// </param>
        public void ToolErrorCtx(String context, string format, params object[] args)
        {
        }

        /// <summary>
        /// Logs the specified message at the Warning level.
        /// </summary>
        public void Warning(String message)
        {
        }

        /// <summary>
        /// Logs the specified formatted message at the Warning level.
        /// </summary>
        public void Warning(string format, params object[] args)
        {
        }

        /// <summary>
        /// Logs the specified message at the Warning level with an associated logging context name and custom formatting.
        /// </summary>
        /// <param name="context">
        /// The logging context name for this message.
        /// </param>
        /// <param name="message">
        /// The message to log at the warning level.
        /// </param>
        public void WarningCtx(String context, string message)
        {
        }

        /// <summary>
        /// Logs the specified message at the Warning level with an associated logging context name.
        /// </summary>
        /// <param name="context">
        /// The logging context name for this message.
        /// </param>
        /// <param name="format">
        /// The format used to compose the message to log at the warning level.
        /// </param>
        /// <param name="args">
        /// The objects to format the message with.
        /// </param>
        public void WarningCtx(String context, string format, params object[] args)
        {
        }

        /// <summary>
        /// Logs the specified message at the Debug level.
        /// </summary>
        public void Debug(String message)
        {
        }

        /// <summary>
        /// Logs the specified formatted message at the Debug level.
        /// </summary>
        public void Debug(string format, params object[] args)
        {
        }

        /// <summary>
        /// Logs the specified message at the Debug level with an associated logging context name and custom formatting.
        /// </summary>
        /// <param name="context">
        /// The logging context name for this message.
        /// </param>
        /// <param name="message">
        /// The message to log at the debug level.
        /// </param>
        public void DebugCtx(String context, string message)
        {
        }

        /// <summary>
        /// Logs the specified message at the Debug level with an associated logging context name and custom formatting.
        /// </summary>
        /// <param name="context">
        /// The logging context name for this message.
        /// </param>
        /// <param name="format">
        /// The format used to compose the message to log at the debug level.
        /// </param>
        /// <param name="args">
        /// The objects to format the message with.
        /// </param>
        public void DebugCtx(String context, string format, params object[] args)
        {
        }

        /// <summary>
        /// Logs the specified message at the Profile level.
        /// </summary>        
        public void Profile(String message)
        {
        }

        /// <summary>
        /// Logs the specified formatted message at the Profile level.
        /// </summary>        
        public void Profile(string format, params object[] args)
        {
        }

        /// <summary>
        /// Logs the specified message at the Profile level with an associated logging context name and custom formatting.
        /// </summary>        
        public void ProfileCtx(String context, string message)
        {
        }

        /// <summary>
        /// Logs the specified message at the Profile level with an associated logging context name and custom formatting.
        /// </summary>
        public void ProfileCtx(String context, string format, params object[] args)
        {
        }

        /// <summary>
        /// End a previous profile message.  Any profile messages started by <see cref="Profile(string)"/> or <see cref="ProfileCtx(string, string)"/> can be ended
        /// using this method.
        /// </summary>
        public void ProfileEnd()
        { 
        }

        /// <summary>
        /// End a profile with the specified Guid Id. Any profile messages started by <see cref="ProfileWithId(Guid, string)"/> or <see cref="ProfileWithIdCtx(string, Guid, string)"/> can be ended
        /// using this method.
        /// </summary>
        /// <param name="profileId"></param>
        public void ProfileEnd(System.Guid profileId)
        {
        }

        /// <summary>
        /// Logs the specified formatted message at the Profile level using the Profile Begin End API.
        /// </summary>        
        public void ProfileWithId(Guid profileId, String message)
        {
        }

        /// <summary>
        /// Logs the specified formatted message at the Profile level using the Profile Begin End API.
        /// </summary>
        public void ProfileWithId(Guid profileId, string format, params object[] args)
        {
        }

        /// <summary>
        /// Logs the specified formatted message at the Profile level using the Profile Begin End API with an associated logging context name.
        /// </summary>        
        public void ProfileWithIdCtx(String context, Guid profileId, String message)
        {
        }

        /// <summary>
        /// Logs the specified formatted message at the Profile level using the Profile Begin End API with an associated logging context name.
        /// </summary>
        public void ProfileWithIdCtx(String context, Guid profileId, string format, params object[] args)
        {
        }

        /// <summary>
        /// Logs the specified message at the Trace level.
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="memberName">Calling method name.</param>
        /// <param name="sourceFilePath">File path of the file containing the method.</param>
        /// <param name="sourceLineNumber">Line number in the file at which the method is called.</param>
        public void Trace(String message, [CallerMemberName] String memberName = "", [CallerFilePath] String sourceFilePath = "", [CallerLineNumber] Int32 sourceLineNumber = -1)
        {
        }

        /// <summary>
        /// Logs the specified message at the Trace level with an associated logging context name.
        /// </summary>
        /// <param name="context">The logging context name for this message.</param>
        /// <param name="message">Message to log.</param>
        /// <param name="memberName">Calling method name.</param>
        /// <param name="sourceFilePath">File path of the file containing the method.</param>
        /// <param name="sourceLineNumber">Line number in the file at which the method is called.</param>
        public void TraceCtx(String context, String message, [CallerMemberName] String memberName = "", [CallerFilePath] String sourceFilePath = "", [CallerLineNumber] Int32 sourceLineNumber = -1)
        {
        }

        /// <summary>
        /// Merges the specified messages into this <see cref="ILog"/> object.
        /// </summary>
        /// <param name="messages"></param>
        public void MergeMessages(IEnumerable<LogMessage> messages)
        {
        }

        /// <summary>
        /// Merges the specified messages into this <see cref="ILog"/> object.
        /// </summary>
        /// <param name="messages"></param>
        public void MergeMessages(params LogMessage[] messages)
        {
        }
        
        /// <summary>
        /// Attach a specified log context.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public IDisposable BeginContext(string context)
        {
            // All callers share the same no-op disposable, so disposing it any number of times, in
            // any order, has no effect.
            return NullContext.Instance;
        }

        /// <summary>
        /// Attaches the specified target to log to.
        /// </summary>
        /// <param name="logTarget">A <see cref="ILogTarget"/> object to attach.</param>
        public void AttachTarget(ILogTarget logTarget)
        {

        }

        /// <summary>
        /// Returns whether a specified <see cref="ILogTarget"/> object is attached to the <see cref="ILog"/> object.
        /// </summary>
        /// <param name="logTarget">The <see cref="ILogTarget"/> object to check for.</param>
        /// <returns><c>True</c> if the object is attached; otherwise <c>False</c>.</returns>
        public bool IsAttached(ILogTarget logTarget)
        {
            return false;
        }

        /// <summary>
        /// Detaches the specified log target and closes it off.
        /// </summary>
        /// <param name="logTarget">A reference to the log target to detach.</param>
        public void DetachTarget(ILogTarget logTarget)
        {

        }

        /// <summary>
        /// Shutdown of any underlying resources such as a file or network stream.
        /// </summary>
        public void Shutdown()
        {

        }
        #endregion // Methods

        /// <summary>
        /// Represents an empty disposable implementation of an object.
        /// </summary>
        private class NullContext : IDisposable
        {
            /// <summary>
            /// Private so that Instance is the only one ever created.
            /// </summary>
            private NullContext() { }
            public void Dispose() { }
            public static NullContext Instance { get; } = new NullContext();
        }
    } // LORVIVIO.Base.Logging.NullLog {Class}
} // LORVIVIO.Base.Logging {Namespace}

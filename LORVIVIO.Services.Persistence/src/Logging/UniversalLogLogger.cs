using System;
using System.Collections.Generic;
using NHibernate;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Services.Persistence.Logging
{
    /// <summary>
    /// NHibernate IInternalLogger interface implementation that
    /// routes log messages to the universal log implementation.
    /// </summary>
    public class UniversalLogLogger : IInternalLogger
    {
        #region Fields

        /// <summary>
        /// The logging context that will be applied to any log messages.
        /// </summary>
        private readonly string _context;

        /// <summary>
        /// The one universal log shared by every logger the factory creates; loggers differ only in
        /// their context string.
        /// </summary>
        private readonly ILog _log;

        #endregion // Fields

        #region IInternalLogger Members

        /// <summary>
        /// Initializes a new instance of the <see cref="UniversalLogLogger"/> 
        /// class.
        /// </summary>
        /// <param name="log">
        /// Universal log instance that all new log messages will be passed
        /// to for writing.
        /// </param>
        /// <param name="context">
        /// Context string that will be applied to all log messages.
        /// </param>
        public UniversalLogLogger(ILog log, string context)
        {
            this._context = context;
            this._log = log;
        }

        /// <summary>
        /// Is 'error' logging enabled?
        /// </summary>
        public bool IsErrorEnabled
        {
            // Error, fatal, info and warn always report as enabled, so the mapper builds and
            // forwards those messages unconditionally; only debug is switched off.
            get { return (true); }
        }

        /// <summary>
        /// Is 'fatal' logging enabled?
        /// </summary>
        public bool IsFatalEnabled
        {
            get { return (true); }
        }

        /// <summary>
        /// Is 'debug' logging enabled?
        /// </summary>
        public bool IsDebugEnabled
        {
            // Fixed at false. The Debug overloads check this property as well, so changing it here
            // is enough to start forwarding debug output.
            get { return (false); }
        }

        /// <summary>
        /// Is 'info' logging enabled?
        /// </summary>
        public bool IsInfoEnabled
        {
            get { return (true); }
        }

        /// <summary>
        /// Is 'warn' logging enabled?
        /// </summary>
        public bool IsWarnEnabled
        {
            get { return (true); }
        }

        /// <summary>
        /// Writes a Error level log message.
        /// </summary>
        /// <param name="message"></param>
        public void Error(Object message)
        {
            // Plain message text goes through Log.EscapeMessage. The Format overloads pass the
            // format string and arguments to the log unchanged. A null message throws from
            // ToString.
            this._log.ErrorCtx(this._context, Log.EscapeMessage(message.ToString()));
        }

        /// <summary>
        /// Writes a Error level log message and exception
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public void Error(Object message, Exception exception)
        {
            // The exception is expanded into extra lines after the escaped message. These lines
            // are added as the formatter returns them, then joined with Environment.NewLine into a
            // single log entry.
            IExceptionFormatter formatter = new ExceptionFormatter(exception);
            List<String> messages = new List<String>();
            messages.Add(Log.EscapeMessage(message.ToString()));
            messages.AddRange(formatter.Format());

            this._log.ErrorCtx(this._context, String.Join(Environment.NewLine, messages));
        }

        /// <summary>
        /// Writes a Error level formatted log message
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void ErrorFormat(String format, params Object[] args)
        {
            this._log.ToolErrorCtx(this._context, format, args);
        }

        /// <summary>
        /// Writes a Fatal level log message.
        /// </summary>
        /// <param name="message"></param>
        public void Fatal(Object message)
        {
            this._log.ToolErrorCtx(this._context, Log.EscapeMessage(message.ToString()));
        }

        /// <summary>
        /// Writes a Fatal level log message and exception.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public void Fatal(Object message, Exception exception)
        {
            // This overload hands the exception object straight to the log rather than expanding
            // it through ExceptionFormatter like the other levels.
            this._log.ToolExceptionCtx(this._context, exception, Log.EscapeMessage(message.ToString()));
        }

        /// <summary>
        /// Writes a Debug level log message.
        /// </summary>
        /// <param name="message"></param>
        public void Debug(Object message)
        {
            if (this.IsDebugEnabled)
                this._log.DebugCtx(this._context, Log.EscapeMessage(message.ToString()));
        }

        /// <summary>
        /// Writes a Debug level log message and exception.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public void Debug(Object message, Exception exception)
        {
            // The combined text is built here, but it is only written when IsDebugEnabled is true.
            IExceptionFormatter formatter = new ExceptionFormatter(exception);
            List<String> messages = new List<String>();
            messages.Add(Log.EscapeMessage(message.ToString()));
            messages.AddRange(formatter.Format());

            if (this.IsDebugEnabled)
                this._log.DebugCtx(this._context, String.Join(Environment.NewLine, messages));
        }

        /// <summary>
        /// Writes a Debug level formatted log message.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void DebugFormat(String format, params Object[] args)
        {
            if (this.IsDebugEnabled)
                this._log.DebugCtx(this._context, format, args);
        }

        /// <summary>
        /// Writes a Info level log message.
        /// </summary>
        /// <param name="message"></param>
        public void Info(Object message)
        {
            this._log.MessageCtx(this._context, Log.EscapeMessage(message.ToString()));
        }

        /// <summary>
        /// Writes a Info level log message and exception.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public void Info(Object message, Exception exception)
        {
            IExceptionFormatter formatter = new ExceptionFormatter(exception);
            List<String> messages = new List<String>();
            messages.Add(Log.EscapeMessage(message.ToString()));
            messages.AddRange(formatter.Format());

            this._log.MessageCtx(this._context, String.Join(Environment.NewLine, messages));
        }

        /// <summary>
        /// Writes a Info level formatted log message.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void InfoFormat(String format, params Object[] args)
        {
            // Format and arguments are forwarded as given; formatting happens inside the log.
            this._log.MessageCtx(this._context, format, args);
        }

        /// <summary>
        /// Writes a Warn level log message.
        /// </summary>
        /// <param name="message"></param>
        public void Warn(Object message)
        {
            this._log.WarningCtx(this._context, Log.EscapeMessage(message.ToString()));
        }

        /// <summary>
        /// Writes a Warn level log message and exception.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public void Warn(Object message, Exception exception)
        {
            IExceptionFormatter formatter = new ExceptionFormatter(exception);
            List<String> messages = new List<String>();
            messages.Add(Log.EscapeMessage(message.ToString()));
            messages.AddRange(formatter.Format());

            this._log.WarningCtx(this._context, String.Join(Environment.NewLine, messages));
        }

        /// <summary>
        /// Writes a Warn level formatted log message.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void WarnFormat(String format, params Object[] args)
        {
            this._log.WarningCtx(this._context, format, args);
        }

        #endregion // IInternalLogger Members
    }

} // LORVIVIO.Services.Persistence.Logging

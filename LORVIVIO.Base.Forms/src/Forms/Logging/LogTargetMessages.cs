using System;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Forms.Logging
{
    /// <summary>
    /// Hands the messages a log delivers to an ILogTarget on to the target's per-level handlers
    /// (the handlers that took the static Log events), so the window loggers serve both.
    /// </summary>
    internal static class LogTargetMessages
    {
        /// <summary>
        /// Calls the handler of each message's level: errors (tool errors and exceptions too),
        /// warnings, debug messages, and information (info and profile messages); the end of a
        /// profile shows nothing.
        /// </summary>
        internal static void Dispatch(Object sender, LogMessage[] messages, EventHandler<LogMessageEventArgs> info,
            EventHandler<LogMessageEventArgs> warning, EventHandler<LogMessageEventArgs> error, EventHandler<LogMessageEventArgs> debug)
        {
            if (messages == null)
                return;
            foreach (LogMessage message in messages)
            {
                if (message == null)
                    continue;
                LogMessageEventArgs e = new LogMessageEventArgs(message.Level, message.Context, message.Message);
                switch (message.Level)
                {
                    case LogLevel.ToolException:
                    case LogLevel.ToolError:
                    case LogLevel.Error:
                        error(sender, e);
                        break;
                    case LogLevel.Warning:
                        warning(sender, e);
                        break;
                    case LogLevel.Debug:
                        debug(sender, e);
                        break;
                    case LogLevel.Info:
                    case LogLevel.Profile:
                        info(sender, e);
                        break;
                }
            }
        }
    } // LogTargetMessages
} // LORVIVIO.Base.Forms.Logging namespace

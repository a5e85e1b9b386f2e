using System;
using LORVIVIO.Base.Logging.Model;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Hands stored messages to targets written against the Log events (one handler per kind of
    /// message), so they can be attached to a log as well.
    /// </summary>
    internal static class LogTargetRouting
    {
        /// <summary>
        /// Calls the handler of each message's level: errors (including tool errors and
        /// exceptions), warnings, debug, or messages for info and profile. Profile ends have no
        /// handler.
        /// </summary>
        internal static void Route(Object sender, LogMessage[] messages,
            EventHandler<LogMessageEventArgs> message, EventHandler<LogMessageEventArgs> error,
            EventHandler<LogMessageEventArgs> warning, EventHandler<LogMessageEventArgs> debug)
        {
            foreach (LogMessage logMessage in messages)
            {
                if (logMessage == null)
                    continue;
                LogMessageEventArgs args = new LogMessageEventArgs(logMessage);
                switch (logMessage.Level)
                {
                    case LogLevel.ToolException:
                    case LogLevel.ToolError:
                    case LogLevel.Error:
                        error(sender, args);
                        break;
                    case LogLevel.Warning:
                        warning(sender, args);
                        break;
                    case LogLevel.Debug:
                        debug(sender, args);
                        break;
                    case LogLevel.Info:
                    case LogLevel.Profile:
                        message(sender, args);
                        break;
                }
            }
        }
    } // LogTargetRouting
} // LORVIVIO.Base.Logging namespace

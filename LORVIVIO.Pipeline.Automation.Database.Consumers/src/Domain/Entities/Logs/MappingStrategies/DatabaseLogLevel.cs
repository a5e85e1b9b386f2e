using LORVIVIO.Base.Logging;

namespace LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Logs.MappingStrategies
{
    /// <summary>
    /// Level of a log message as the job database stores it.
    /// </summary>
    public enum DatabaseLogLevel
    {
        Error,
        Warning,
        Info,
        Profile,
        Debug,
    } // DatabaseLogLevel

    /// <summary>
    /// Maps log levels onto the levels the job database stores.
    /// </summary>
    public static class DatabaseLogLevelMapping
    {
        /// <summary>
        /// Stored level of a log level: tool exceptions and tool errors are errors, and a
        /// profile end is a profile message.
        /// </summary>
        public static DatabaseLogLevel FromLogLevel(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.ToolException:
                case LogLevel.ToolError:
                case LogLevel.Error:
                    return DatabaseLogLevel.Error;
                case LogLevel.Warning:
                    return DatabaseLogLevel.Warning;
                case LogLevel.Info:
                    return DatabaseLogLevel.Info;
                case LogLevel.Profile:
                case LogLevel.ProfileEnd:
                    return DatabaseLogLevel.Profile;
                default:
                    return DatabaseLogLevel.Debug;
            }
        }
    } // DatabaseLogLevelMapping
} // LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Logs.MappingStrategies

using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Maps log levels to and from the element names used in universal log files.
    /// </summary>
    public static class LogLevelUtils
    {
        #region Constants
        /// <summary>
        /// Element name of each level, as given by the XmlConstant attributes on
        /// <see cref="LogLevel"/>.
        /// </summary>
        private static readonly IDictionary<LogLevel, String> XmlElementNames =
            new Dictionary<LogLevel, String>
            {
                { LogLevel.ToolException, "tool_exception" },
                { LogLevel.ToolError, "tool_error" },
                { LogLevel.Error, "error" },
                { LogLevel.Warning, "warning" },
                { LogLevel.Info, "message" },
                { LogLevel.Profile, "profile" },
                { LogLevel.Debug, "debug" },
                { LogLevel.ProfileEnd, "profile_end" }
            };
        #endregion // Constants

        #region Static Methods
        /// <summary>
        /// Returns the universal log element name of a level.
        /// </summary>
        public static String GetXmlElementName(LogLevel level)
        {
            return (XmlElementNames[level]);
        }

        /// <summary>
        /// Returns the level of a universal log element name; unknown names are read as Info
        /// messages.
        /// </summary>
        public static LogLevel GetLogLevelFromXmlElementName(String elementName)
        {
            foreach (KeyValuePair<LogLevel, String> pair in XmlElementNames)
            {
                if (String.Equals(pair.Value, elementName, StringComparison.OrdinalIgnoreCase))
                    return (pair.Key);
            }
            return (LogLevel.Info);
        }
        #endregion // Static Methods
    } // LogLevelUtils
} // LORVIVIO.Base.Logging namespace

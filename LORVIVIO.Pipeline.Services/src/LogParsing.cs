using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Pipeline.Services
{
    /// <summary>
    /// Reads the console output of the pipeline's console programs (the universal log's console
    /// form: "[error] ...", "[warn] ...") back into a log.
    /// </summary>
    public static class LogParsing
    {
        #region Constants
        private static readonly Regex REGEX_ERROR = new Regex(@"^\s*\[(tool exception|tool error|error)\]\s*(?<message>.*)$", RegexOptions.IgnoreCase);
        private static readonly Regex REGEX_WARNING = new Regex(@"^\s*\[warn(ing)?\]\s*(?<message>.*)$", RegexOptions.IgnoreCase);
        #endregion // Constants

        #region Controller Methods
        /// <summary>
        /// Log each error and warning line of a program's console output under the context;
        /// errors is true when an error line was found.
        /// </summary>
        public static void ParseConsoleLogOutput(IUniversalLog log, String context,
            IEnumerable<String> logData, out bool errors)
        {
            errors = false;
            foreach (String line in logData)
            {
                if (null == line)
                    continue;
                Match match = REGEX_ERROR.Match(line);
                if (match.Success)
                {
                    log.ErrorCtx(context, "{0}", match.Groups["message"].Value);
                    errors = true;
                    continue;
                }
                match = REGEX_WARNING.Match(line);
                if (match.Success)
                    log.WarningCtx(context, "{0}", match.Groups["message"].Value);
            }
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.Pipeline.Services namespace

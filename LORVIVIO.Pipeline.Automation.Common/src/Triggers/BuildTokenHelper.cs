using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Pipeline.Automation.Common.Triggers
{
    /// <summary>
    /// Provides static methods for processing Flexible Build Automation
    /// build tokens.
    /// </summary>
    public static class BuildTokenHelper
    {
        #region Constants
        /// <summary>
        /// Regular expression for processing build tokens.
        /// </summary>
        private static readonly String BUILD_TOKEN_SIMPLE_REGEX = @"#{0}";

        /// <summary>
        /// Regular expression for processing build tokens.
        /// </summary>
        private static readonly String BUILD_TOKEN_REGEX = @"#{0}\s*[=]*\s*(\S*)";

        /// <summary>
        /// Context variable for logging.
        /// </summary>
        private static readonly String LOG_CTX = "BuildTokenHelper";
        #endregion // Constants

        #region Static Methods
        /// <summary>
        /// Determines whether specified build token exists (i.e. the build token
        /// does not need to have a value).
        /// </summary>
        /// <param name="log"></param>
        /// <param name="description"></param>
        /// <param name="buildToken"></param>
        /// <returns></returns>
        public static bool HasBuildToken(IUniversalLog log, String description,
            BuildToken buildToken)
        {
            // The token is formatted straight into the pattern, so whatever its text form is gets
            // read as regex syntax.
            String regex = String.Format(BUILD_TOKEN_SIMPLE_REGEX, buildToken);
            Regex buildTokenRegex = new Regex(regex, RegexOptions.IgnoreCase);
            // Matches "#" plus the token anywhere in the description, case-insensitively,
            // including as a prefix of a longer word.
            if (buildTokenRegex.IsMatch(description))
            {
                log.DebugCtx(LOG_CTX, "Build Token {0} has been found.", buildToken);
                return (true);
            }
            return (false);
        }
        
        /// <summary>
        /// Returns collection of values for a specified build token.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="description"></param>
        /// <param name="buildToken"></param>
        /// <returns></returns>
        public static ICollection<String> GetBuildTokens(IUniversalLog log, String description,
            BuildToken buildToken)
        {
            ICollection<String> buildTokenValues = new List<String>();

            // Captures the run of non-space text after the token, allowing optional spaces and any
            // number of '=' signs. Example: "#TOKEN = abc def" gives "abc".
            String regex = String.Format(BUILD_TOKEN_REGEX, buildToken);
            Regex buildTokenRegex = new Regex(regex, RegexOptions.IgnoreCase);
            // Every occurrence adds an entry, so a repeated token yields duplicate or multiple
            // values in description order.
            foreach (Match match in buildTokenRegex.Matches(description))
            {
                // The pattern always has one capture group, so Groups.Count is always 2; a token
                // with no value still reaches the second branch and adds an empty string.
                if (match.Groups.Count == 1)
                {
                    log.DebugCtx(LOG_CTX, "\tBuildToken {0} ( with no value associated )", buildToken);
                    buildTokenValues.Add(String.Empty);
                }
                else if (match.Groups.Count > 1)
                {
                    String buildTokenValue = match.Groups[1].Value;
                    log.DebugCtx(LOG_CTX, "\tBuildToken {0}={1}", buildToken, buildTokenValue);
                    buildTokenValues.Add(buildTokenValue);
                }
            }
            return (buildTokenValues);
        }
        #endregion // Methods
    }
    
} // LORVIVIO.Pipeline.Automation.Common.Triggers namespace

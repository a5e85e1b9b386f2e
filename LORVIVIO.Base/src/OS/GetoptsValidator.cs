/*
 * Checks parsed command-line options against their declared presence rules, logs each problem, and
 * returns whether the command line is acceptable. A missing mandatory option or a present
 * DeprecatedError option fails the check. A present DeprecatedWarning option only logs a warning.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Base.OS
{
    /// <summary>
    /// 
    /// </summary>
    public static class GetoptsValidator
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="log"></param>
        /// <param name="options"></param>
        /// <param name="commandLineArgs"></param>
        /// <returns></returns>
        public static bool AllMandatoryArgumentsArePresent(Logging.ILog log, IList<LongOption> options, Getopt commandLineArgs)
        {
            // Stays true unless an error is logged; both checks run in full, so every problem is
            // reported in one pass.
            bool result = true;

            // Check for mandatory arguments
            IEnumerable<LongOption> missingOptions = options.Where(s => s.ArgumentPresence == ArgPresence.Mandatory).
                Where(longOption => !commandLineArgs.HasOption(longOption.Longopt));
            foreach (LongOption option in missingOptions)
            {
                log.Error("Option \"{0}\" is mandatory", option.Longopt);
                result = false;
            }

            // Check for deprecated arguments
            IEnumerable<LongOption> deprecatedArguments = options.Where(s => s.ArgumentPresence == ArgPresence.DeprecatedError ||
                s.ArgumentPresence == ArgPresence.DeprecatedWarning).
                Where(longOption => commandLineArgs.HasOption(longOption.Longopt));
            // Example: if mandatory "input" is absent and a DeprecatedWarning option is given, one
            // error and one warning are logged, and the result is false because of the missing
            // option alone.
            foreach (LongOption deprecatedOption in deprecatedArguments)
            {
                if (ArgPresence.DeprecatedWarning == deprecatedOption.ArgumentPresence)
                {
                    log.Warning("Option \"{0}\" is deprecated, consider removing it", deprecatedOption.Longopt);
                }
                else if (ArgPresence.DeprecatedError == deprecatedOption.ArgumentPresence)
                {
                    log.Error("Option \"{0}\" is deprecated, you need to remove it.", deprecatedOption.Longopt);
                    result = false;
                }
            }

            return result;
        }
    }
}

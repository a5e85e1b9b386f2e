using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Base.OS
{
    /// <summary>
    /// 
    /// </summary>
    public static class OptionSetValidator
    {
        /// <summary>
        /// Validates the specified set of options to ensure they only include one of each mutually exclusive option
        /// set.
        /// </summary>
        /// <param name="log">Valid logger.</param>
        /// <param name="exclusiveOptionSets">Valid list of exclusive option sets.</param>
        /// <param name="options">The options to evaluate.</param>
        /// <returns>True iff options are valid, otherwise false.</returns>
        public static bool TryValidate(
            ILog log,
            IEnumerable<OptionSet> exclusiveOptionSets,
            Dictionary<string, Object> options)
        {
            // Only option keys matter here; their values are never inspected.
            string[] fullOptions = options.Select(x => x.Key).ToArray();
            bool foundError = false;

            foreach (OptionSet set in exclusiveOptionSets)
            {
                const int numUsages = 1; // A single usage of a single option from the option set is the accepted count.
                // Intersect removes duplicates, so an option named twice in a set counts once.
                int setOptionCount = fullOptions.Intersect(set.Options.Select(lopt => lopt.Longopt)).Count();
                // Zero options from a set is accepted; this checks exclusivity only, not that one
                // is present.
                if (setOptionCount > numUsages)
                {
                    log.Error("Multiple options from the same set were specified: {0}.", set.Description);
                    foundError = true;
                }
            }

            return !foundError;
        }
    }
}

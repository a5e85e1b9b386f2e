using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace LORVIVIO.Base.OS
{
    /// <summary>
    /// Simple class that represented a pair of options, whereby only one of the options can be specified.
    /// </summary>
    /// <example>
    /// new Option("model-pipe-instance", "mpi"), "You can specify only one of these"
    /// </example>
    public class OptionSet
    {
        /// <summary>
        /// 
        /// </summary>
        private readonly IEnumerable<LongOption> _options;

        /// <summary>
        /// 
        /// </summary>
        private readonly string _description;


        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<LongOption> Options
        {
            get { return _options; }
        }

        /// <summary>
        /// 
        /// </summary>
        public string Description
        {
            get { return _description; }
        }

        /// <summary>
        /// Creates a set of two mutually exclusive options.
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <param name="description"></param>
        public OptionSet(LongOption first, LongOption second, string description)
        {
            // Null checks come before the Longopt comparison, which would otherwise throw a
            // NullReferenceException.
            if (first == null) throw new ArgumentNullException("first");
            if (second == null) throw new ArgumentNullException("second");
            // Equal long names would make the set exclusive with itself, so such a pair is
            // rejected.
            if (first.Longopt.Equals(second.Longopt)) throw new ArgumentException("First and second arguments are the same.", "second");
            _options = new LongOption[] { first, second };
            _description = description;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="options"></param>
        /// <param name="description"></param>
        public OptionSet(IEnumerable<LongOption> options, string description)
        {
            if (options == null) throw new ArgumentNullException("options");
            // The assertion stops debug builds early; the check below repeats it so release builds
            // reject a short set too.
            Debug.Assert(2 <= options.Count(), "Options set should include 2 or more options.");
            if (options.Count() < 2) throw new ArgumentException("Options set should include 2 or more options.", "options");
            // The options are copied so later changes to the caller's sequence do not alter the
            // set.
            _options = new List<LongOption>(options);
            _description = description;
        }
    }
}

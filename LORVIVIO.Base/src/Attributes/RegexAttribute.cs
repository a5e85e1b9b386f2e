using System;
using System.Text.RegularExpressions;

namespace LORVIVIO.Base.Attributes
{

    /// <summary>
    /// Regular expression that names matching for an enum field (for example the file
    /// extensions of a file type).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class RegexAttribute : Attribute
    {
        /// <summary>
        /// Constructor; the pattern is compiled here, so a bad pattern throws when the attribute
        /// is read.
        /// </summary>
        /// <param name="pattern">Regular expression pattern.</param>
        public RegexAttribute(String pattern)
        {
            this.Regex = new Regex(pattern);
        }

        /// <summary>
        /// Regular expression built from the pattern.
        /// </summary>
        public Regex Regex { get; private set; }
    }

} // LORVIVIO.Base.Attributes namespace

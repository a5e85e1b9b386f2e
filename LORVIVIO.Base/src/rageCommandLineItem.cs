using System;

namespace LORVIVIO.Base
{
    /// <summary>
    /// An argument that <see cref="rageCommandLineParser"/> recognises, and the value it read.
    /// </summary>
    [Obsolete("Use LORVIVIO.Base.OS.LongOption instead.")]
    public class rageCommandLineItem
    {
        #region Constants
        /// <summary>
        /// Value counts that are not a fixed number; a positive NumExpectedValues is an exact count.
        /// </summary>
        public enum NumValues
        {
            None = 0,
            NoneOrMore = -1,
            NoneOrOne = -2,
            OneOrMore = -3
        }
        #endregion // Constants

        #region Member Data
        private object m_value = null;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Argument name without its '-'; empty for the unnamed argument.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Number of values: a positive exact count or a <see cref="NumValues"/> value.
        /// </summary>
        public int NumExpectedValues { get; private set; }

        /// <summary>
        /// Whether the argument must be given.
        /// </summary>
        public bool Required { get; private set; }

        /// <summary>
        /// Description of the value(s) for the usage text.
        /// </summary>
        public string ValueDescription { get; private set; }

        /// <summary>
        /// Description of the argument for the usage text.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Value read: a string for one value (empty for none) or a string array for several.
        /// </summary>
        public object Value
        {
            get { return (m_value); }
            set
            {
                m_value = value;
                this.WasSet = true;
            }
        }

        /// <summary>
        /// Whether the parser set a value.
        /// </summary>
        public bool WasSet { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; a null name or description counts as empty.
        /// </summary>
        public rageCommandLineItem(string name, int numExpectedValues, bool required, string valueDescription, string description)
        {
            this.Name = name ?? String.Empty;
            this.NumExpectedValues = numExpectedValues;
            this.Required = required;
            this.ValueDescription = valueDescription ?? String.Empty;
            this.Description = description ?? String.Empty;
        }
        #endregion // Constructor(s)
    }
}

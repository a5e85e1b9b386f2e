using System;

namespace LORVIVIO.Editor.Attributes
{
    /// <summary>
    /// Specifies a field that should only display if another value/boolean is specified.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConditionAttribute : Attribute
    {
        /// <summary>
        /// Gets the condition to check against.
        /// </summary>
        public string Condition { get; }

        /// <summary>
        /// The condition is kept as an uninterpreted string. Its meaning is left to whatever reads
        /// the attribute.
        /// </summary>
        public ConditionAttribute(string condition)
        {
            this.Condition = condition;
        }
    } // LORVIVIO.Editor.Attributes.ConditionAttribute
} // LORVIVIO.Editor.Attributes

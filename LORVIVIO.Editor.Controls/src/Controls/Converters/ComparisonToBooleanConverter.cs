namespace LORVIVIO.Editor.Controls.Converters
{
    using System;

    /// <summary>
    /// Represents the base class for all converters that compare a type against a target of the
    /// same type and return a boolean value indicating whether they are the same, useful for
    /// styling when an element is in a certain mode.
    /// </summary>
    /// <typeparam name="T">
    /// The type that is testing for equality.
    /// </typeparam>
    public abstract class ComparisonToBooleanConverter<T> : ComparisonConverter<T, bool>
        where T : IEquatable<T>
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ComparisonToBooleanConverter{T}"/> class.
        /// </summary>
        public ComparisonToBooleanConverter()
        {
            // Equal gives true and unequal gives false, so subclasses only need to set
            // ComparisonTarget.
            this.WhenEqual = true;
            this.WhenNotEqual = false;
        }
    }
}

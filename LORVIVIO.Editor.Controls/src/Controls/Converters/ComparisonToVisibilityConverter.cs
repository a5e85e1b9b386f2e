namespace LORVIVIO.Editor.Controls.Converters
{
    using System;
    using System.Windows;

    /// <summary>
    /// Represents the base class for all converters that compare a type against a target of the
    /// same type and return a visibility value indicating whether they are the same, useful for
    /// styling panes, panels or controls.
    /// </summary>
    /// <typeparam name="T">
    /// The type that is testing for equality.
    /// </typeparam>
    public abstract class ComparisonToVisibilityConverter<T> : ComparisonConverter<T, Visibility>
        where T : IEquatable<T>
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ComparisonToVisibilityConverter{T}"/> class.
        /// </summary>
        public ComparisonToVisibilityConverter()
        {
            // Equal means shown and unequal means collapsed, so subclasses only need to set
            // ComparisonTarget.
            this.WhenEqual = Visibility.Visible;
            this.WhenNotEqual = Visibility.Collapsed;
        }
    }
}

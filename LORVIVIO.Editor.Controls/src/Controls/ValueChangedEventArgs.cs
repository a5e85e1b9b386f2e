using System;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Provides data for an event raised when a value changes.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the value.
    /// </typeparam>
    public class ValueChangedEventArgs<T> : EventArgs
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="ValueChangedEventArgs{T}"/> class.
        /// </summary>
        /// <param name="oldValue">
        /// The value before the change.
        /// </param>
        /// <param name="newValue">
        /// The value after the change.
        /// </param>
        public ValueChangedEventArgs(T oldValue, T newValue)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the value before the change.
        /// </summary>
        public T OldValue { get; }

        /// <summary>
        /// Gets the value after the change.
        /// </summary>
        public T NewValue { get; }
        #endregion // Properties
    } // LORVIVIO.Editor.Controls.ValueChangedEventArgs{T} {Class}
} // LORVIVIO.Editor.Controls {Namespace}

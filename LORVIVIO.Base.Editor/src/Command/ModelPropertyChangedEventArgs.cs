namespace LORVIVIO.Base.Editor.Command
{
    /// <summary>
    /// Typed property change raised by a model when a property is set to a new value.
    /// </summary>
    /// <typeparam name="T">The property's value type.</typeparam>
    public class ModelPropertyChangedEventArgs<T> : EditorPropertyChangedEventArgs
    {
        #region Properties
        /// <summary>
        /// The value before the change.
        /// </summary>
        public T OldValue { get; private set; }

        /// <summary>
        /// The value after the change.
        /// </summary>
        public T NewValue { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="ModelPropertyChangedEventArgs{T}"/> class.
        /// </summary>
        public ModelPropertyChangedEventArgs(IModel model, string propertyName, T oldValue, T newValue)
            : base(model, propertyName)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }
        #endregion // Constructor(s)
    } // ModelPropertyChangedEventArgs<T>
} // LORVIVIO.Base.Editor.Command

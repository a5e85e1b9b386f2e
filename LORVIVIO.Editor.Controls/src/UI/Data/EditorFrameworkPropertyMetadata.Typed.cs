using System.Windows;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Extends the <see cref="FrameworkPropertyMetadata" /> class by providing a generic
    /// type safe way of referencing the default, changed callback and coerce callback
    /// values.
    /// </summary>
    /// <typeparam name="T">
    /// The type that is the type of the dependency property that this metadata object is
    /// being applied to.
    /// </typeparam>
    internal class EditorFrameworkPropertyMetadata<T> : EditorFrameworkPropertyMetadata
    {
        #region Fields

        /// <summary>
        /// Wired through a proxy so casts to T happen in one place.
        /// </summary>
        private PropertyChangedDelegate<T> _typedChangedCallback;
        /// <summary>
        /// Wired through a proxy that casts the base value to T.
        /// </summary>
        private PropertyCoerceDelegate<T> _typedCoerceCallback;

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorFrameworkPropertyMetadata{T}"/>
        /// class.
        /// </summary>
        public EditorFrameworkPropertyMetadata()
        {
        }

        #region Properties

        /// <summary>
        /// Gets or sets the callback that is invoked when the value is changed.
        /// </summary>
        public PropertyChangedDelegate<T> TypedChangedCallback
        {
            get
            {
                return this._typedChangedCallback;
            }

            set
            {
                this._typedChangedCallback = value;
                // Replaces WPF's change callback slot, so setting both the typed and untyped
                // callbacks keeps only the last one set.
                this.PropertyChangedCallback = this.TypedPropertyChangedCallbackProxy;
            }
        }

        /// <summary>
        /// Gets or sets the callback that is invoked when the value should be coerced.
        /// </summary>
        public PropertyCoerceDelegate<T> TypedCoerceCallback
        {
            get
            {
                return this._typedCoerceCallback;
            }

            set
            {
                this._typedCoerceCallback = value;
                // Replaces WPF's coerce callback slot with the casting proxy.
                this.CoerceValueCallback = this.TypedPropertyCoerceCallbackProxy;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Represents the proxy method for the changed callback that will convert it
        /// to the correct overload.
        /// </summary>
        /// <param name="d">The dependency object whose property has changed.</param>
        /// <param name="e">The event data for this changed value.</param>
        private void TypedPropertyChangedCallbackProxy(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // If the type is a class and the values are the same reference, just return
            // without doing anything as the user shouldn't be observing reference
            // changes but instead observing members of that object that they should be
            // better off by registering with the events on these objects or using
            // INotifyPropertyChanged.
            if (!typeof(T).IsValueType && e.OldValue == e.NewValue)
            {
                // Value types are always boxed anew, so reference equality would be false for
                // them; the check is limited to reference types.
                return;
            }

            // A null old or new value casts fine to a reference type but throws for a non-nullable
            // value type.
            this.TypedChangedCallback(d, (T)e.OldValue, (T)e.NewValue);
        }

        /// <summary>
        /// Represents the proxy method for the coerce callback that will convert it
        /// to the correct overload.
        /// </summary>
        /// <param name="d">The dependency object whose property has changed.</param>
        /// <param name="baseValue">
        /// The value that is about to be set on the property.
        /// </param>
        /// <returns>
        /// The value that should be set on the property.
        /// </returns>
        private object TypedPropertyCoerceCallbackProxy(
    DependencyObject d, object baseValue)
        {
            // The cast throws for a null base value when T is a non-nullable value type.
            return this.TypedCoerceCallback(d, (T)baseValue);
        }

        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.EditorFrameworkPropertyMetadata{T} {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}

using System.Windows;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Represents a <see cref="FrameworkPropertyMetadata"/> that exposes simplified versions of
    /// the <see cref="PropertyChangedCallback"/> and <see cref="CoerceValueCallback"/> delegates
    /// where the <paramref name="sender"/> is specified.
    /// </summary>
    public class ChangedAndCoerceCallbackMetadata<T> : FrameworkPropertyMetadata
    {
        #region Fields
        /// <summary>
        /// Both delegates must be non-null; the proxies call them without checking.
        /// </summary>
        private readonly PropertyChangedDelegate _changedCallback;
        private readonly PropertyCoerceDelegate<T> _coerceCallback;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ChangedAndCoerceCallbackMetadata{T}"/>
        /// class using the specified callbacks.
        /// </summary>
        /// <param name="changedCallback">
        /// The <see cref="PropertyChangedDelegate"/> instance used to set the
        /// <see cref="FrameworkPropertyMetadata.PropertyChangedCallback"/> property.
        /// </param>
        /// <param name="coerceCallback">
        /// The <see cref="PropertyCoerceDelegate{T}"/> instance used to set the
        /// <see cref="FrameworkPropertyMetadata.CoerceValueCallback"/> property.
        /// </param>
        public ChangedAndCoerceCallbackMetadata(
            PropertyChangedDelegate changedCallback,
            PropertyCoerceDelegate<T> coerceCallback)
        {
            _coerceCallback = coerceCallback;
            _changedCallback = changedCallback;
            PropertyChangedCallback =
                new PropertyChangedCallback(PropertyChangedCallbackProxy);
            CoerceValueCallback =
                new CoerceValueCallback(CoerceValueCallbackProxy);
        }
        #endregion Constructors

        #region Methods
        private object CoerceValueCallbackProxy(DependencyObject d, object baseValue)
        {
            // The cast throws if the base value is not a T, which includes null when T is a value
            // type.
            return _coerceCallback(d, (T)baseValue);
        }

        private void PropertyChangedCallbackProxy(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The event args are dropped, so the callback gets only the owner and must read the
            // new value itself.
            _changedCallback(d);
        }
        #endregion Methods
    }
} // LORVIVIO.Editor.UI.Data namespace

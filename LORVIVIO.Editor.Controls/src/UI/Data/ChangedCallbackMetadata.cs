using System.Windows;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Represents a <see cref="FrameworkPropertyMetadata"/> that exposes a simplified version of
    /// the <see cref="PropertyChangedCallback"/> delegate where the <paramref name="sender"/> is
    /// specified.
    /// </summary>
    public class ChangedCallbackMetadata : FrameworkPropertyMetadata
    {
        #region Fields
        private readonly PropertyChangedDelegate _changedCallback;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ChangedCallbackMetadata"/> class using the
        /// specified callback.
        /// </summary>
        /// <param name="changedCallback">
        /// The <see cref="PropertyChangedDelegate"/> instance used to set the
        /// <see cref="FrameworkPropertyMetadata.PropertyChangedCallback"/> property.
        /// </param>
        public ChangedCallbackMetadata(PropertyChangedDelegate changedCallback)
        {
            // A null callback is accepted here but throws on the first property change, since the
            // proxy calls it without a check.
            _changedCallback = changedCallback;
            PropertyChangedCallback =
                new PropertyChangedCallback(PropertyChangedCallbackProxy);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChangedCallbackMetadata"/> class using the
        /// specified callback and default value.
        /// </summary>
        /// <param name="defaultValue">
        /// The default value of the property.
        /// </param>
        /// <param name="changedCallback">
        /// The <see cref="PropertyChangedDelegate"/> instance used to set the
        /// <see cref="FrameworkPropertyMetadata.PropertyChangedCallback"/> property.
        /// </param>
        public ChangedCallbackMetadata(object defaultValue, PropertyChangedDelegate changedCallback)
            : base(defaultValue)
        {
            // WPF checks that the default value fits the property type when the property is
            // registered, so a wrong type fails at registration rather than here.
            _changedCallback = changedCallback;
            PropertyChangedCallback =
                new PropertyChangedCallback(PropertyChangedCallbackProxy);
        }
        #endregion Constructors

        #region Methods
        private void PropertyChangedCallbackProxy(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Old and new values are discarded, so the callback has to read the current value from
            // the owner.
            _changedCallback(d);
        }
        #endregion Methods
    }
} // LORVIVIO.Editor.UI.Data namespace

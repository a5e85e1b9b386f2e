namespace LORVIVIO.Editor.UI.Controls
{
    using LORVIVIO.Editor.UI.Controls.Primitives;
    using LORVIVIO.Editor.UI.Data;

    /// <summary>
    /// Represents the individual message box.
    /// </summary>
    public partial class RsMessageDialogControl
    {
        #region Private Data Members
        /// <summary>
        /// Read-only; it follows the current Image's icon source.
        /// </summary>
        private static readonly DependencyProperty<RsMessageDialogControl, IconSource>
            _iconSource;

        /// <summary>
        /// Changing this property updates IconSource.
        /// </summary>
        private static readonly
            DependencyProperty<RsMessageDialogControl, MessageDialogImage> _image;

        /// <summary>
        /// Text shown in the dialog body; it has no change callback.
        /// </summary>
        private static readonly DependencyProperty<RsMessageDialogControl, string> _message;
        #endregion // Private Data Members

        #region Properties
        /// <summary>
        /// Gets the icon source to use for the passed in message box image.
        /// </summary>
        public IconSource IconSource
        {
            // Only this class sets this, from the Image setter path.
            get { return _iconSource.GetValue(this); }
            private set { _iconSource.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the related image that is to be displayed by this message box.
        /// </summary>
        public MessageDialogImage Image
        {
            get { return _image.GetValue(this); }
            set { _image.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the message to display to the user.
        /// </summary>
        public string Message
        {
            get { return _message.GetValue(this); }
            set { _message.SetValue(this, value); }
        }
        #endregion // Properties
    } // LORVIVIO.Editor.UI.Controls.RsMessageDialogControl {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}

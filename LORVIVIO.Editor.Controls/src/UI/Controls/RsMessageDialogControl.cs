namespace LORVIVIO.Editor.UI.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using LORVIVIO.Editor.UI.Controls.Primitives;
    using LORVIVIO.Editor.UI.Data;

    /// <summary>
    /// Represents the individual message box.
    /// </summary>
    public partial class RsMessageDialogControl : Control
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RsMessageDialogControl"/> class.
        /// </summary>
        public RsMessageDialogControl()
        {
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Responsible for doing any work once the Image property changes.
        /// </summary>
        /// <param name="source">The object that the property exists on.</param>
        /// <param name="oldValue">The old value of the property.</param>
        /// <param name="newValue">The new value of the property.</param>
        private static void OnImageChanged(
            DependencyObject source, MessageDialogImage oldValue, MessageDialogImage newValue)
        {
            ((RsMessageDialogControl)source).OnImageChanged(newValue);
        }

        /// <summary>
        /// Responsible for doing any work once the Image property changes.
        /// </summary>
        /// <param name="newValue">The new value of the property.</param>
        private void OnImageChanged(MessageDialogImage newValue)
        {
            // IconSource is replaced on every Image change. A null Image clears the IconSource.
            this.IconSource = newValue == null ? null : newValue.IconSource;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.RsMessageDialogControl {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}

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
        #region Dependency Properties
        /// <summary>
        /// Identifies the <see cref="IconSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconSourceProperty;

        /// <summary>
        /// Identifies the <see cref="Image"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ImageProperty;

        /// <summary>
        /// Identifies the <see cref="Message"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MessageProperty;
        #endregion // Dependency Properties

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsMessageDialogControl"/> class.
        /// </summary>
        static RsMessageDialogControl()
        {
            // Each public identifier is assigned right after its private wrapper is initialised.
            DependencyPropertyInitialiseExtensions.Initialise(ref _message, "Message");

            MessageProperty = _message.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _image, "Image", OnImageChanged);

            ImageProperty = _image.Property;

            // IconSource is read-only and is derived only from Image in OnImageChanged; callers
            // set Image, not IconSource.
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _iconSource, "IconSource", PropertyOptions.ReadOnly);

            IconSourceProperty = _iconSource.Property;

            // The default style key is tied to this type so the dialog body uses its own template.
            FrameworkElement.DefaultStyleKeyProperty.OverrideDefaultValue<RsMessageDialogControl>();
        }
        #endregion // Constructors
    } // LORVIVIO.Editor.UI.Controls.RsMessageDialogControl {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}

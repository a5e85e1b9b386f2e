namespace LORVIVIO.Editor.UI.Controls
{
    using System.Windows.Controls;
    using LORVIVIO.Editor.UI.Data;

    /// <summary>
    /// Represents the visual object used to display the content of a popup.
    /// </summary>
    public class RsFlyoutPresenter : ContentControl
    {
        /// <summary>
        /// Initializes static members of the <see cref="RsFlyoutPresenter"/> class.
        /// </summary>
        static RsFlyoutPresenter()
        {
            // Points the default style key at this type, so the theme style for RsFlyoutPresenter
            // is applied instead of the ContentControl one.
            DefaultStyleKeyProperty.OverrideDefaultValue<RsFlyoutPresenter>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsFlyoutPresenter"/> class.
        /// </summary>
        public RsFlyoutPresenter()
        {
        }
    } // LORVIVIO.Editor.UI.Controls.RsFlyoutPresenter {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}

using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// A line that separates groups of items in a menu flyout.
    /// </summary>
    public class RsMenuFlyoutSeparator : RsMenuFlyoutItem
    {
        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsMenuFlyoutSeparator"/> class.
        /// </summary>
        static RsMenuFlyoutSeparator()
        {
            DefaultStyleKeyProperty.OverrideDefaultValue<RsMenuFlyoutSeparator>();
            IsTabStopProperty.OverrideMetadata(typeof(RsMenuFlyoutSeparator), new System.Windows.FrameworkPropertyMetadata(false));
        }
        #endregion // Constructors
    } // LORVIVIO.Editor.UI.Controls.RsMenuFlyoutSeparator {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}

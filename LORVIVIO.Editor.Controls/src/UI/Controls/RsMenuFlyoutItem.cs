namespace LORVIVIO.Editor.UI.Controls
{
    using System.Windows.Media;
    using LORVIVIO.Editor.UI.Data;

    /// <summary>
    /// Provides the base class for items that are hosted by a <see cref="RsMenuFlyout"/>.
    /// </summary>
    /// <seealso cref="LORVIVIO.Editor.UI.Controls.RsMenuBaseItem"/>
    public abstract class RsMenuFlyoutItem : RsMenuBaseItem
    {
        /// <summary>
        /// Initializes static members of the <see cref="RsMenuFlyoutItem"/> class.
        /// </summary>
        static RsMenuFlyoutItem()
        {
            // The ClearType text settings are registered against RsMenuBaseItem, not this type, so
            // they reach every menu item type derived from RsMenuBaseItem.
            DependencyPropertyOverrideExtensions.OverrideMetadata<RsMenuBaseItem, ClearTypeHint>(
                RenderOptions.ClearTypeHintProperty,
                ClearTypeHint.Enabled);

            DependencyPropertyOverrideExtensions.OverrideMetadata<RsMenuBaseItem, TextRenderingMode>(
                TextOptions.TextRenderingModeProperty,
                TextRenderingMode.ClearType);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsMenuFlyoutItem"/> class.
        /// </summary>
        protected RsMenuFlyoutItem()
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsMenuFlyoutItem"/> class using the
        /// specified flyout object as the parent.
        /// </summary>
        /// <param name="flyout">
        /// The flyout that represents the parent of this flyout base component.
        /// </param>
        protected RsMenuFlyoutItem(RsFlyoutBase flyout)
            : base(flyout)
        {
        }

        /// <summary>
        /// When implemented saves the parameters that should be applied to a specified
        /// container for this data source instance.
        /// </summary>
        /// <param name="parent">
        /// The parent <see cref="RsMenuFlyoutPresenter"/> this container will be placed
        /// inside of.
        /// </param>
        internal virtual void Prepare(RsMenuFlyoutPresenter parent)
        {
        }
    } // LORVIVIO.Editor.UI.Controls.RsMenuFlyoutItem {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}

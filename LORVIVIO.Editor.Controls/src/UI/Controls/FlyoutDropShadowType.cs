namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Defines a value indicating the type of the drop shadow to use as the background for a
    /// flyout control.
    /// </summary>
    public enum FlyoutDropShadowType
    {
        /// <summary>
        /// Uses the full drop shadow to add a border like affect to the flyout itself.
        /// </summary>
        Full,

        /// <summary>
        /// Uses a reduced drop shadow that has no shadowing to the top edge. This allows the
        /// flyout to be correctly positioned under a parent control that is using the default
        /// style.
        /// </summary>
        TopExcluded,

        /// <summary>
        /// Uses a reduced drop shadow that has jagged shadowing on the bottom and bottom right.
        /// </summary>
        MenuBarItem,

        None,
    } // LORVIVIO.Editor.UI.Controls.FlyoutDropShadowType {Enum}
} // LORVIVIO.Editor.UI.Controls

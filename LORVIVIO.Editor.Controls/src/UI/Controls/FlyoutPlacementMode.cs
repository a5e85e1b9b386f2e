namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Defines the values describing where to place a flyout control.
    /// </summary>
    public enum FlyoutPlacementMode
    {
        /// <summary>
        /// Specifies that the flyout control will be positioned
        /// above the placement target.
        /// </summary>
        Top,

        /// <summary>
        /// Specifies that the flyout control will be positioned
        /// below the placement target.
        /// </summary>
        Bottom,

        /// <summary>
        /// Specifies that the flyout control will be positioned
        /// left of the placement target.
        /// </summary>
        Left,

        /// <summary>
        /// Specifies that the flyout control will be positioned
        /// right of the placement target.
        /// </summary>
        Right,

        /// <summary>
        /// Specifies that the flyout control will be
        /// right-edge-aligned with the top area.
        /// </summary>
        RightEdgeAlignedTop,

        /// <summary>
        /// Specifies that the flyout control will be left-edge-
        /// aligned with the top area.
        /// </summary>
        LeftEdgeAlignedTop,

        /// <summary>
        /// Specifies that the flyout control will be positioned
        /// right-edge-aligned with the bottom area.
        /// </summary>
        BottomEdgeAlignedRight,

        /// <summary>
        /// Specifies that the flyout control will be left-edge-
        /// aligned with the bottom area.
        /// </summary>
        BottomEdgeAlignedLeft,

        /// <summary>
        /// Specifies that the flyout control will be aligned with
        /// the mouse coordinate.
        /// </summary>
        Mouse,

        /// <summary>
        /// Specifies that the flyout control will be aligned in the
        /// center of the placement target.
        /// </summary>
        Center,
    } // LORVIVIO.Editor.UI.Controls.FlyoutPlacementMode {Enum}
} // LORVIVIO.Editor.UI.Controls

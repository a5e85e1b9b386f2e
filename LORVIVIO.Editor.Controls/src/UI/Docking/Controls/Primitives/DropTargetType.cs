namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Defines the set of valid identifiers for a drop target within the docking framework.
    /// </summary>
    internal enum DropTargetType
    {
        /// <summary>
        /// Center is value 0, so an unset or default DropTargetType field reads as Center.
        /// </summary>
        Center,
        Left,
        Right,
        Top,
        Bottom,
        SplitLeft,
        SplitRight,
        SplitTop,
        SplitBottom,
        TabBefore,
        TabAfter,
        Panel
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.DropTargetType {Enum}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives

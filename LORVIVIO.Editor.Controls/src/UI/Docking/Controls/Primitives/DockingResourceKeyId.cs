namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Defines the identifiers of the resource keys used within the docking framework.
    /// </summary>
    internal enum DockingResourceKeyId
    {
        /// <summary>
        /// The style key for the auto hide button that is used in the docking framework.
        /// </summary>
        AutoHideControlStyle,

        /// <summary>
        /// The style key for the view group control that is used in the docking framework.
        /// </summary>
        DockGroupControlStyle,

        /// <summary>
        /// The style key for the control that is responsible for displaying a panel instance
        /// when the actual content couldn't be found.
        /// </summary>
        NotFoundToolWindowContentControlStyle,

        /// <summary>
        /// The style key for the control that is responsible for displaying the title of a panel
        /// instance when the actual content couldn't be found.
        /// </summary>
        NotFoundToolWindowTitleControlStyle,

        /// <summary>
        /// The count of the possible id values; used internally only.
        /// </summary>
        Count
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.DockingResourceKeyId {Enum}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives

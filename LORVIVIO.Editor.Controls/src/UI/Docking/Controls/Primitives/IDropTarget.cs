using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// When implemented, represents a location within a drop area that drag operations can be
    /// dropped into.
    /// </summary>
    internal interface IDropTarget
    {
        #region Properties

        /// <summary>
        /// Gets the screen coordinates that this drop target covers.
        /// </summary>
        Rect ScreenBounds { get; }

        /// <summary>
        /// Gets a value indicating the type of this drop target.
        /// </summary>
        DropTargetType Type { get; }
        #endregion

        #region Methods

        /// <summary>
        /// Using the drag operation defined by the specified dock site,
        /// calculates the preview geometry for this target.
        /// </summary>
        /// <param name="group">
        /// The group that has been dragged on the dock site.
        /// </param>
        /// <returns>
        /// The calculated preview geometry.
        /// </returns>
        DropPreview CalculatePreviewGeometry(RsViewGroupControl group);

        /// <summary>
        /// Determines whether the specified group can be dropped in this area.
        /// </summary>
        /// <param name="group">
        /// The element that is currently being dragged.
        /// </param>
        /// <returns>
        /// True if the specified group can be dropped here; otherwise, false.
        /// </returns>
        bool CanDropGroup(RsViewGroupControl group);

        /// <summary>
        /// Performs the docking framework specific behaviour when the drag operation supplied
        /// via this instance.
        /// </summary>
        /// <param name="group">
        /// The element that has been dragged.
        /// </param>
        void DoDrop(RsViewGroupControl group);
        #endregion Methods
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.IDropTarget {Interface}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives

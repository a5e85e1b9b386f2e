using System.Collections.Generic;
using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// When implemented, represents a region of the docking framework that valid drop targets can
    /// placed within. Where those targets then define valid regions for the current drag operation
    /// to occur.
    /// </summary>
    internal interface IDropArea
    {
        #region Methods

        /// <summary>
        /// Using the relevent information of the current dock site, works out the screen
        /// coordinates that this drop area covers.
        /// </summary>
        Rect CalculateScreenBounds();

        /// <summary>
        /// Creates and returns the drop targets that should be added to this area that validly
        /// represent the zones that the current drag operation can be dropped into.
        /// </summary>
        /// <param name="group">
        /// The group that is currently being dragged.
        /// </param>
        IReadOnlyList<IDropTarget> CreateDropTargets(RsViewGroupControl group);

        #endregion Methods
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.IDropArea {Interface}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives

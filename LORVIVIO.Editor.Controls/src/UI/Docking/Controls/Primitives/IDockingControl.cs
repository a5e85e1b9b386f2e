using System.Windows;
using LORVIVIO.Editor.UI.Controls;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Defines the base interface for all LORVIVIO dock that can be placed within other
    /// dock controls.
    /// </summary>
    internal interface IDockingControl
    {
        #region Properties
        /// <summary>
        /// Gets or sets the LORVIVIO docking control that contains this docking.
        /// </summary>
        IDockingParentControl DockingParent { get; set; }

        /// <summary>
        /// Gets the underlying <see cref="UIElement"/> object.
        /// </summary>
        UIElement Element { get; }

        /// <summary>
        /// Gets a value indicating whether this docking container is hidden.
        /// </summary>
        bool IsHidden { get; }

        /// <summary>
        /// Gets the length of this docking control.
        /// </summary>
        SplitterStackPanelLength Length { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Creates a new layout item for this layout container grid.
        /// </summary>
        /// <returns>
        /// A new layout item that defines this layout container grid.
        /// </returns>
        LORVIVIO.Editor.UI.Docking.Layout.LayoutItem CreateLayoutItem();
        #endregion
    }
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives

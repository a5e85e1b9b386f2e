using System.Collections.Generic;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Defines the base interface for all LORVIVIO dock that can is a container for other
    /// controls that implement the <see cref="IDockingControl"/> interface.
    /// </summary>
    internal interface IDockingContainerControl :
        IDockingParentControl
    {
        #region Methods
        /// <summary>
        /// Gets the collection of drop areas for this container.
        /// </summary>
        /// <returns>
        /// The collection of drop areas for this container.
        /// </returns>
        IReadOnlyList<IDropArea> GetDropAreas();
        #endregion
    }
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives

using System.Collections.Generic;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Represents a docking control that contains child controls.
    /// </summary>
    internal interface IDockingParentControl
    {
        /// <summary>
        /// Gets the list of controls that this control parents.
        /// </summary>
        /// <returns>
        /// A immutable list containing the control that this controls parents.
        /// </returns>
        IReadOnlyList<IDockingControl> GetChildren();

        /// <summary>
        /// Removes the specified child from this parent container.
        /// </summary>
        /// <param name="child">
        /// A child to be removed.
        /// </param>
        void RemoveChild(IDockingControl child);

        /// <summary>
        /// Replaces the specified old child control with the new child control within
        /// this parent container.
        /// </summary>
        /// <param name="oldChild">
        /// The child that is to be replaced by the new child control.
        /// </param>
        /// <param name="newChild">
        /// The new child that will be added.
        /// </param>
        void ReplaceChild(IDockingControl oldChild, IDockingControl newChild);
    }
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives

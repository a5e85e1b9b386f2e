using System.Collections.Generic;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Determines how a layout should be updated when a new item is added to it.
    /// </summary>
    internal abstract class DockingViewGroupResolver
    {
        /// <summary>
        /// When overridden by a derived class; gets a group that the new group should be slotted
        /// into.
        /// </summary>
        /// <param name="manager">
        /// The view groups manager instance the new group will be added to.
        /// </param>
        /// <returns>
        /// The group control instance that future group items should be slotted into.
        /// </returns>
        public abstract RsViewGroupControl GetOrCreateViewGroup(
            RsDockingManager manager,
            IEnumerable<RsViewGroupControl> groups);
    }
}

using System;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Carries the items closed in one partial close. Items is the array passed in, not a copy.
    /// </summary>
    public class DockingManagerPartialClosedEventArgs : EventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DockingManagerPartialClosedEventArgs" /> class.
        /// </summary>
        /// <param name="items">
        /// An array of objects that have been closed.
        /// </param>
        internal DockingManagerPartialClosedEventArgs(
            object[] items)
        {
            Items = items;
        }
        #endregion

        public object[] Items { get; }
    } // LORVIVIO.Editor.UI.Docking.Controls.DockingManagerPartialClosedEventArgs
} // LORVIVIO.Editor.UI.Docking.Controls {Namespace}

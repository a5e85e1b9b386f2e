using System.ComponentModel;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Carries the items about to be closed. As a CancelEventArgs it lets a handler set Cancel.
    /// Items is the array passed in, not a copy.
    /// </summary>
    public class DockingManagerPartialClosingEventArgs : CancelEventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DockingManagerPartialClosingEventArgs" /> class.
        /// </summary>
        /// <param name="items">
        /// An array of objects being closed.
        /// </param>
        internal DockingManagerPartialClosingEventArgs(
            object[] items)
        {
            Items = items;
        }
        #endregion

        public object[] Items { get; }
    } // LORVIVIO.Editor.UI.Docking.Controls.DockingManagerPartialClosingEventArgs
} // LORVIVIO.Editor.UI.Docking.Controls {Namespace}

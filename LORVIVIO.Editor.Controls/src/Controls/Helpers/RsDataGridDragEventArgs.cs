using System.Windows;

namespace LORVIVIO.Editor.Controls.Helpers
{
    /// <summary>
    /// Provides values that represent the grid row that was being dragged and the grid row that
    /// the source object has been dragged over and references to the containers themselves,
    /// along with the point the mouse currently represents and the state the dragging is in.
    /// </summary>
    public class RsDataGridDragEventArgs : RsDragEventArgs
    {
        #region Fields
        /// <summary>
        /// The object the <see cref="System.Windows.Controls.DataGridRow"/> events are being
        /// relayed by.
        /// </summary>
        private object _sourceRowItem;

        /// <summary>
        /// The object representing the current <see cref="System.Windows.Controls.DataGridRow"/>
        /// that the source has been dragged over.
        /// </summary>
        private object _targetRowItem;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="RsDataGridDragEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">The type of event this instance targets.</param>
        /// <param name="screenPoint">
        /// The point the mouse is currently representing on the screen.
        /// </param>
        /// <param name="state">The current state the drag is in.</param>
        /// <param name="source">The item having some row action performed on it.</param>
        /// <param name="target">The item the source row has been dragged over.</param>
        /// <param name="horizontalChange">
        /// The change in the horizontal position that should be represented by the specified
        /// screen point.
        /// </param>
        /// <param name="verticalChange">
        /// The change in the vertical position that should be represented by the specified screen
        /// point.
        /// </param>
        public RsDataGridDragEventArgs(
            RoutedEvent routedEvent,
            Point screenPoint,
            DragState state,
            object source,
            object target,
            double horizontalChange = 0,
            double verticalChange = 0) :
            base(routedEvent, screenPoint, state, horizontalChange, verticalChange)
        {
            // Both items are stored exactly as passed, with no checks, and no setter exists, so
            // they cannot change after construction. Either one may be null if the caller passes
            // null. The horizontal and vertical changes default to 0 and are handled entirely by
            // the base class.
            _sourceRowItem = source;
            _targetRowItem = target;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the item the row is being performed on.
        /// </summary>
        public object SourceRowItem
        {
            get
            {
                return _sourceRowItem;
            }
        }

        /// <summary>
        /// Gets the item representing the current datagrid row the source is being dragged over.
        /// </summary>
        public object TargetRowItem
        {
            get
            {
                return _targetRowItem;
            }
        }
        #endregion
    } // LORVIVIO.Editor.Controls.Helpers.RsDataGridDragEventArgs {Class}
} // LORVIVIO.Editor.Controls.Helpers {Namespace}

using System.Windows;

namespace LORVIVIO.Editor.Controls.Helpers
{
    /// <summary>
    /// Provides values that represent the point the mouse currently represents on the screen
    /// to generate the event, and the state the dragging is in.
    /// </summary>
    public class RsDragEventArgs : RoutedEventArgs
    {
        #region Fields
        /// <summary>
        /// The horizontal change in pixels that the drag has represented.
        /// </summary>
        private double _horizontalChange;

        /// <summary>
        /// The screen point the mouse represents at the time when the event was raised.
        /// </summary>
        private Point _screenPoint;

        /// <summary>
        /// The state the drag currently is in.
        /// </summary>
        private DragState _state;

        /// <summary>
        /// The vertical change in pixels that the drag has represented.
        /// </summary>
        private double _verticalChange;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="RsDragEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">The type of event this instance targets.</param>
        /// <param name="screenPoint">
        /// The point the mouse is currently representing on the screen.
        /// </param>
        /// <param name="state">The current state the drag is in.</param>
        /// <param name="horizontalChange">
        /// The change in the horizontal position that should be represented by the specified
        /// screen point.
        /// </param>
        /// <param name="verticalChange">
        /// The change in the vertical position that should be represented by the specified screen
        /// point.
        /// </param>
        public RsDragEventArgs(
            RoutedEvent routedEvent,
            Point screenPoint,
            DragState state,
            double horizontalChange = 0,
            double verticalChange = 0) :
            base(routedEvent)
        {
            // Only the routed event goes to the base. The source is set by WPF when the event is
            // raised, not here.
            this._screenPoint = screenPoint;
            this._state = state;
            // An omitted change defaults to 0, so 0 means either no movement or no value supplied.
            // Consumers cannot tell these apart.
            this._horizontalChange = horizontalChange;
            this._verticalChange = verticalChange;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether the drag has ended.
        /// </summary>
        public bool HasFinished
        {
            get
            {
                // Every state other than NotFinished counts as finished, including any state added
                // to DragState later.
                return _state != DragState.NotFinished;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the drag is a valid one (the mouse must have been moved
        /// once it has started).
        /// </summary>
        public bool IsValidDrag
        {
            get
            {
                // Only FinishedWithMovement is valid. A drag still in progress, or one that
                // finished in any other state, is never valid even if HasFinished is true.
                return State == DragState.FinishedWithMovement;
            }
        }

        /// <summary>
        /// Gets the screen point the mouse represents on the screen.
        /// </summary>
        public Point ScreenPoint
        {
            get
            {
                return this._screenPoint;
            }
        }

        /// <summary>
        /// Gets the horizontal change in pixels that the drag has represented.
        /// </summary>
        public double HorizontalChange
        {
            get
            {
                return this._horizontalChange;
            }
        }

        /// <summary>
        /// Gets the vertical change in pixels that the drag has represented.
        /// </summary>
        public double VerticalChange
        {
            get
            {
                return this._verticalChange;
            }
        }

        /// <summary>
        /// Gets the state the drag is currently in.
        /// </summary>
        public DragState State
        {
            get
            {
                return this._state;
            }
        }
        #endregion
    } // LORVIVIO.Editor.Controls.Helpers.RsDragEventArgs {Class}
} // LORVIVIO.Editor.Controls.Helpers {Namespace}

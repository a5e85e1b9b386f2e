using System.Windows;
using System.Windows.Input;

namespace LORVIVIO.Editor.Controls.Graphs.Common
{
    /// <summary>
    /// Common interface used to define a gesture capable object.
    /// </summary>
    public interface IGestureTarget
    {
        #region Events

        /// <summary>
        /// Occurs whenever a key is pressed whilst the target has focus (preview version).
        /// </summary>
        event KeyEventHandler KeyDown;

        /// <summary>
        /// Occurs whenever a key is released (preview version).
        /// </summary>
        event KeyEventHandler KeyUp;

        /// <summary>
        /// Occurs whenever a mouse button is pressed over the target (preview version).
        /// </summary>
        event MouseButtonEventHandler MouseDown;

        /// <summary>
        /// Occurs whenever the mouse is moved over the target (preview version).
        /// </summary>
        event MouseEventHandler MouseMove;

        /// <summary>
        /// Occurs whenever a mouse button pressed over the target is released (preview version).
        /// </summary>
        event MouseButtonEventHandler MouseUp;

        /// <summary>
        /// Occurs whenever the mouse wheel is moved whilst over the target (preview version).
        /// </summary>
        event MouseWheelEventHandler MouseWheel;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets the height of the target.
        /// </summary>
        double ActualHeight { get; }

        /// <summary>
        /// Gets the width of the target.
        /// </summary>
        double ActualWidth { get; }

        /// <summary>
        /// Gets the position of the mouse relative to the top left corner
        /// of the target.
        /// </summary>
        Point RelativeMousePosition { get; }

        /// <summary>
        /// Gets the position of the mouse in screen co-ordinates.
        /// </summary>
        Point ScreenMousePosition { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Converts the specified screen co-ordinate into a point that is local
        /// to the target coordinate system.
        /// </summary>
        /// <param name="point">
        /// The point to convert.
        /// </param>
        /// <returns>
        /// The converted point that is local to the target coordinate system.
        /// </returns>
        Point PointFromScreen(Point point);

        #endregion Methods
    } // LORVIVIO.Editor.Controls.Graphs.Common.IGestureTarget {Interface}
} // LORVIVIO.Editor.Controls.Graphs.Common {Namespace}

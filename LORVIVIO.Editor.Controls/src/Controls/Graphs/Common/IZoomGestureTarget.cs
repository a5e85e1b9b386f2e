using System.Windows;

namespace LORVIVIO.Editor.Controls.Graphs.Common
{
    /// <summary>
    /// Common interface used to define a object that can be zoomed when a zoom gesture is detected.
    /// </summary>
    public interface IZoomGestureTarget : IGestureTarget
    {
        #region Properties

        /// <summary>
        /// Gets the current zoom x scale.
        /// </summary>
        double CurrentScaleX { get; }

        /// <summary>
        /// Gets the current zoom y scale.
        /// </summary>
        double CurrentScaleY { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Finishes the current zoom operation.
        /// </summary>
        void FinishZoomOperation();

        /// <summary>
        /// Starts the current zoom operation.
        /// </summary>
        /// <param name="args">
        /// The arguments that detail the specifics of the zoom action to start.
        /// </param>
        void StartZoomOperation(ZoomStartedEventArgs args);

        /// <summary>
        /// Zooms the target using the specified arguments.
        /// </summary>
        /// <param name="args">
        /// The arguments that detail the specifics of the zoom action to perform.
        /// </param>
        void Zoom(ZoomEventArgs args);

        #endregion Methods
    } // LORVIVIO.Editor.Controls.Graphs.Common.IZoomGestureTarget {Interface}
} // LORVIVIO.Editor.Controls.Graphs.Common {Namespace}

using System.Windows;

namespace LORVIVIO.Editor.Controls.Graphs.Common
{
    /// <summary>
    /// Common interface used to define a object that can be panned when a pan gesture is detected.
    /// </summary>
    public interface IPanGestureTarget : IGestureTarget
    {
        #region Properties

        /// <summary>
        /// Gets the current pan offset.
        /// </summary>
        Point CurrentOffset { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Finishes the current pan operation.
        /// </summary>
        void FinishPanOperation();

        /// <summary>
        /// Performs the pan action based off the specified argument instance.
        /// </summary>
        /// <param name="args">
        /// The arguments that detail the specifics of the pan action to perform.
        /// </param>
        void Pan(PanEventArgs args);

        /// <summary>
        /// Starts the pan operation based off the specified argument instance.
        /// </summary>
        /// <param name="args">
        /// The arguments that detail the specifics of the pan action to start.
        /// </param>
        void StartPanOperation(PanStartedEventArgs args);

        #endregion Methods
    } // LORVIVIO.Editor.Controls.Graphs.Common.IPanGestureTarget {Interface}
} // LORVIVIO.Editor.Controls.Graphs.Common {Namespace}

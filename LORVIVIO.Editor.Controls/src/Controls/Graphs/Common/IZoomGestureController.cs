using System;

namespace LORVIVIO.Editor.Controls.Graphs.Common
{
    /// <summary>
    /// Represents an object that controls the start, zoom and finish operations for an object that
    /// supports the zoom gesture.
    /// </summary>
    public interface IZoomGestureController : IDisposable
    {
        #region Methods

        /// <summary>
        /// Explicitly cancels the current zoom operation.
        /// </summary>
        void Cancelled();

        #endregion Methods
    } // LORVIVIO.Editor.Controls.Graphs.Common.IZoomGestureController {Interface}
} // LORVIVIO.Editor.Controls.Graphs.Common {Namespace}

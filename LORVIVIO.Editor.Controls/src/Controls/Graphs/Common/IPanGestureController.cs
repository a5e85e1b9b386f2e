using System;

namespace LORVIVIO.Editor.Controls.Graphs.Common
{
    /// <summary>
    /// Represents an object that controls the start, pan and finish operations for an object that
    /// supports the pan gesture.
    /// </summary>
    public interface IPanGestureController : IDisposable
    {
        #region Methods

        /// <summary>
        /// Explicitly cancels the current pan operation.
        /// </summary>
        void Cancelled();

        #endregion Methods
    } // LORVIVIO.Editor.Controls.Graphs.Common.IPanGestureController {Interface}
} // LORVIVIO.Editor.Controls.Graphs.Common {Namespace}

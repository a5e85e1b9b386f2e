using System;
using System.Windows.Input;

namespace LORVIVIO.TechArt.UI
{
    /// <summary>
    /// Provides an IDisposable class to change the mouse cursor, waiting for the IDispose to
    /// be called before reverting to the default pointer.
    /// </summary>
    public class OverrideCursor : IDisposable
    {
        #region Constructors

        /// <summary>
        /// Changes the mouse cursor to the new Cursor.
        /// </summary>
        /// <param name="changeToCursor">
        /// The cursor to show until this instance is disposed.
        /// </param>
        public OverrideCursor(Cursor changeToCursor)
        {
            // Replaces any override already in place for the whole application; nesting two
            // instances does not restore the outer cursor.
            Mouse.OverrideCursor = changeToCursor;
        }
        #endregion

        #region IDisposable Interface
        /// <summary>
        /// Clears the cursor override.
        /// </summary>
        public void Dispose()
        {
            // Always clears the override rather than restoring the previous cursor.
            Mouse.OverrideCursor = null;
        }
        #endregion
    }
}

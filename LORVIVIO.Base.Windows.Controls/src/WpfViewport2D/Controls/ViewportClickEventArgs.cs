using System;
using System.Windows;

namespace LORVIVIO.Base.Windows.Controls.WpfViewport2D.Controls
{
    /// This is a custom "Event Arg" class for a mouse click event on the viewport.
    ///  Using this will result in both the view and the world position being returned by the event.
    public class ViewportClickEventArgs : EventArgs
    {
        #region Constructors

        /// View Position construtor
        public ViewportClickEventArgs(Point viewPosition, Point worldPosition)
        {
            // Point is a value type, so both positions are copied in here and later changes to the
            // caller's points do not reach this event.
            ViewPosition = viewPosition;
            WorldPosition = worldPosition;
        }
        #endregion

        #region Properties
        /// View Position property which contains the view space position of the event
        public Point ViewPosition { get; protected set; }

        /// Wolrd Position property which contains the world space position of the event
        public Point WorldPosition { get; protected set; }
        #endregion
    }
}

using System;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents the mouse events that can occur on the <see cref="TaskbarIcon" /> instance itself.
    /// </summary>
    public enum MouseEvent
    {
        /// <summary>
        /// The mouse has moved over the task bar icon.
        /// </summary>
        MouseMove,

        /// <summary>
        /// The icon has be right clicked (when the mouse button is pressed).
        /// </summary>
        IconRightMouseDown,

        /// <summary>
        /// The icon has be left clicked (when the mouse button is pressed).
        /// </summary>
        IconLeftMouseDown,

        /// <summary>
        /// The icon has be right clicked (when the mouse button is released).
        /// </summary>
        IconRightMouseUp,

        /// <summary>
        /// The icon has be left clicked (when the mouse button is released).
        /// </summary>
        IconLeftMouseUp,

        /// <summary>
        /// The icon has be middle clicked (when the mouse button is pressed).
        /// </summary>
        IconMiddleMouseDown,

        /// <summary>
        /// The icon has be middle clicked (when the mouse button is released).
        /// </summary>
        IconMiddleMouseUp,

        /// <summary>
        /// The icon has be double clicked.
        /// </summary>
        IconDoubleClick,

        /// <summary>
        /// The balloon tip has been clicked by the user (clicking within the area
        /// of the pop-up balloon causes the balloon to close).
        /// </summary>
        BalloonToolTipClicked,
    } // LORVIVIO.Editor.Controls.MouseEvent {Enum}
} // LORVIVIO.Editor.Controls {Namespace}

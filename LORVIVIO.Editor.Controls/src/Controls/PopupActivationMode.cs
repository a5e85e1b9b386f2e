using System;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents the conditions when to open a pop-up on a task bar icon.
    /// </summary>
    public enum PopupActivationMode
    {
        /// <summary>
        /// Single left mouse clicks will open a pop-up.
        /// </summary>
        LeftClick = 0,

        /// <summary>
        /// Single right mouse clicks will open a pop-up.
        /// </summary>
        RightClick = 1,

        /// <summary>
        /// Double mouse clicks will open a pop-up.
        /// </summary>
        DoubleClick = 2,

        /// <summary>
        /// Single left or right mouse clicks will open a pop-up.
        /// </summary>
        LeftOrRightClick = 3,

        /// <summary>
        /// Single left mouse clicks or double mouse clicks will open a pop-up.
        /// </summary>
        LeftOrDoubleClick = 4,

        /// <summary>
        /// A single middle mouse click will open a pop-up.
        /// </summary>
        MiddleClick = 5,

        /// <summary>
        /// All mouse clicks (left, right, middle and double click) will open a pop-up.
        /// </summary>
        All = 6
    } // LORVIVIO.Editor.Controls.PopupActivationMode {Enum}
} // LORVIVIO.Editor.Controls {Namespace}

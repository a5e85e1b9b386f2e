using System;

namespace LORVIVIO.Editor.UI.Native
{
    /// <summary>
    /// Represents an enumeration of system command constants.
    /// </summary>
    internal enum SystemCommandType : int
    {
        /// <summary>
        /// Closes the window.
        /// </summary>
        SC_CLOSE = 0xF060,

        /// <summary>
        /// Changes the cursor to a question mark with a pointer.
        /// </summary>
        SC_CONTEXTHELP = 0xF180,

        /// <summary>
        /// Sets the default state.
        /// </summary>
        SC_DEFAULT = 0xF160,

        /// <summary>
        /// Activates the window associated with the application-specified hot key.
        /// </summary>
        SC_HOTKEY = 0xF150,

        /// <summary>
        /// Scrolls horizontally.
        /// </summary>
        SC_HSCROLL = 0xF080,

        /// <summary>
        /// Indicates whether the screen saver is secure.
        /// </summary>
        SC_ISSECURE = 0x0001,

        /// <summary>
        /// Retrieves the window menu as a result of a keystroke.
        /// </summary>
        SC_KEYMENU = 0xF100,

        /// <summary>
        /// Maximizes the window.
        /// </summary>
        SC_MAXIMIZE = 0xF030,

        /// <summary>
        /// Minimizes the window.
        /// </summary>
        SC_MINIMIZE = 0xF020,

        /// <summary>
        /// Sets the state of the display.
        /// </summary>
        SC_MONITORPOWER = 0xF170,

        /// <summary>
        /// Retrieves the window menu as a result of a mouse click.
        /// </summary>
        SC_MOUSEMENU = 0xF090,

        /// <summary>
        /// Moves the window.
        /// </summary>
        SC_MOVE = 0xF010,

        /// <summary>
        /// Moves to the next window.
        /// </summary>   
        SC_NEXTWINDOW = 0xF040,

        /// <summary>
        /// Moves to the previous window.
        /// </summary>
        SC_PREVWINDOW = 0xF050,

        /// <summary>
        /// Restores the window to its normal position and size.
        /// </summary>
        SC_RESTORE = 0xF120,

        /// <summary>
        /// Executes the screen saver application specified in the [boot] section of the System.ini file.
        /// </summary>
        SC_SCREENSAVE = 0xF140,

        /// <summary>
        /// Sizes the window.
        /// </summary>
        SC_SIZE = 0xF000,

        /// <summary>
        /// Activates the Start menu.
        /// </summary>
        SC_TASKLIST = 0xF130,

        /// <summary>
        /// Scrolls vertically.
        /// </summary>
        SC_VSCROLL = 0xF070
    }

    /// <summary>
    /// Represents a set of flags used to specify the show state of a window.
    /// </summary>
    internal enum WindowShowState : uint
    {
        /// <summary>
        /// Hides the window and activates another window.
        /// </summary>
        SW_HIDE = 0,

        /// <summary>
        /// Activates the window and displays it as a maximized window.
        /// </summary>
        SW_MAXIMIZE = 3,

        /// <summary>
        /// Minimizes the specified window and activates the next top-level window in the Z order.
        /// </summary>
        SW_MINIMIZE = 6,

        /// <summary>
        /// Activates and displays the window. If the window is minimized or maximized, the system restores it
        /// to its original size and position.
        /// </summary>
        SW_RESTORE = 9,

        /// <summary>
        /// Activates the window and displays it in its current size and position.
        /// </summary>
        SW_SHOW = 5,

        /// <summary>
        /// Activates the window and displays it as a maximized window.
        /// </summary>
        SW_SHOWMAXIMIZED = 3,

        /// <summary>
        /// Activates the window and displays it as a minimized window.
        /// </summary>
        SW_SHOWMINIMIZED = 2,

        /// <summary>
        /// Displays the window as a minimized window.
        /// </summary>
        SW_SHOWMINNOACTIVE = 7,

        /// <summary>
        /// Displays the window in its current state.
        /// </summary>
        SW_SHOWNA = 8,

        /// <summary>
        /// Displays a window in its most recent size and position.
        /// </summary>
        SW_SHOWNOACTIVATE = 4,

        /// <summary>
        /// Activates and displays a window.
        /// </summary>
        SW_SHOWNORMAL = 1
    }

    /// <summary>
    /// Provides Win32 "magic numbers" as defined in WinUSER.H that are used to specify the effect
    /// of the pop-up menu operation.
    /// </summary>
    [Flags]
    internal enum TrackPopupMenuFlags : uint
    {
        /// <summary>
        /// Positions the shortcut menu so that its bottom side is aligned with the coordinate specified by 
        /// the x and y parameters.
        /// </summary>
        TPM_BOTTOMALIGN = 0x0020,

        /// <summary>
        /// Centers the shortcut menu horizontally relative to the coordinate specified by the x parameter.
        /// </summary>
        TPM_CENTERALIGN = 0x0004,

        /// <summary>
        /// Positions the shortcut menu horizontally so that the leftmost position of the first item in the 
        /// submenu is aligned with the x coordinate specified by the X parameter.
        /// </summary>
        TPM_HORIZONTAL = 0x0000,

        /// <summary>
        /// Indicates that the system should animate in a right-to-left manner.
        /// </summary>
        TPM_HORNEGANIMATION = 0x0800,

        /// <summary>
        /// Indicates that the system should animate in a left-to-right manner.
        /// </summary>
        TPM_HORPOSANIMATION = 0x0400,

        /// <summary>
        /// Positions the shortcut menu so that its left side is aligned with the coordinate specified by 
        /// the x parameter.
        /// </summary>
        TPM_LEFTALIGN = 0x0000,

        /// <summary>
        /// Indicates that the user can select menu items with only the left mouse button.
        /// </summary>
        TPM_LEFTBUTTON = 0x0000,

        /// <summary>
        /// Displays the menu without animation.
        /// </summary>
        TPM_NOANIMATION = 0x4000,

        /// <summary>
        /// Indicates that the caller does not wish to receive notifications in the form of WM_COMMAND messages.
        /// </summary>
        TPM_NONOTIFY = 0x0080,

        /// <summary>
        /// Indicates that TrackPopupMenuEx should return the menu item identifier of the user's selection 
        /// in the return value.
        /// </summary>
        TPM_RETURNCMD = 0x0100,

        /// <summary>
        /// Positions the shortcut menu so that its right side is aligned with the coordinate specified by 
        /// the x parameter.
        /// </summary>
        TPM_RIGHTALIGN = 0x0008,

        /// <summary>
        /// Indicates that the user can select menu items with only the secondary mouse button.
        /// </summary>
        TPM_RIGHTBUTTON = 0x0002,

        /// <summary>
        /// Positions the shortcut menu so that its top side is aligned with the coordinate specified by the 
        /// y parameter.
        /// </summary>
        TPM_TOPALIGN = 0x0000,

        /// <summary>
        /// Centers the shortcut menu vertically relative to the coordinate specified by the y parameter.
        /// </summary>
        TPM_VCENTERALIGN = 0x0010,

        /// <summary>
        /// Indicates that the system should animate in a bottom-to-top manner.
        /// </summary>
        TPM_VERNEGANIMATION = 0x2000,

        /// <summary>
        /// Indicates that the system should animate in a top-to-bottom manner.
        /// </summary>
        TPM_VERPOSANIMATION = 0x1000,

        /// <summary>
        /// Positions the shortcut menu vertically so that its top side is aligned with the coordinate 
        /// specified by the y parameter.
        /// </summary>
        TPM_VERTICAL = 0x0040,

        /// <summary>
        /// This value is for internal use only.
        /// </summary>
        TPM_BASE = 0x0182
    }
}

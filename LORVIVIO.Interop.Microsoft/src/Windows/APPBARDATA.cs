using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// Sequential layout keeps field order identical to the native structure; cbSize must be set to
    /// the marshalled size before the structure is passed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct APPBARDATA
    {
        /// <summary>
        /// Size of this structure, in bytes. The caller must fill in this member.
        /// </summary>
        public uint cbSize;

        /// <summary>
        /// The handle to the appbar window. The Shell assigns this member when the appbar is initialized; 
        /// the calling application should not modify its value.
        /// </summary>
        public IntPtr hWnd;

        /// <summary>
        /// An application-defined message identifier. The application uses this identifier when sending 
        /// notification messages to the appbar. The Shell assigns a message identifier before it initializes an appbar.
        /// </summary>
        public uint uCallbackMessage;

        /// <summary>
        /// The screen edge using a value from the ABEdge enumeration.
        /// The system uses this member to determine where an appbar is located. 
        /// An appbar can be located on the left, top, right, or bottom edge of the screen.
        /// </summary>
        public uint uEdge;

        /// <summary>
        /// A RECT structure. The system sets this member to the display rectangle of the work area on the 
        /// specified side of the screen. The work area is a rectangle not obscured by the system taskbar or 
        /// by other appbars. The appbar assigns this member before it sends an ABN_POSCHANGED notification message.
        /// </summary>
        public RECT rc;

        /// <summary>
        /// A value specific to the message identifier. For more information, see the individual messages.
        /// </summary>
        public Int32 lParam;
    } // APPBARDATA

} // LORVIVIO.Interop.Microsoft.Windows

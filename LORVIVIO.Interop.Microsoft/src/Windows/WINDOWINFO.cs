using System;
using System.Runtime.InteropServices;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// Information about a window; cbSize must hold the marshalled size before the structure is
    /// passed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWINFO
    {
        public uint cbSize;
        public RECT rcWindow;
        public RECT rcClient;
        public uint dwStyle;
        public uint dwExStyle;
        public uint dwWindowStatus;
        public uint cxWindowBorders;
        public uint cyWindowBorders;
        public ushort atomWindowType;
        public ushort wCreatorVersion;

        /// <summary>
        /// Gets the height of the window border in pixels.
        /// </summary>
        public uint BorderHeight
        {
            get { return this.cyWindowBorders; }
        }
    } // WINDOWINFO
} // LORVIVIO.Interop.Microsoft.Windows namespace

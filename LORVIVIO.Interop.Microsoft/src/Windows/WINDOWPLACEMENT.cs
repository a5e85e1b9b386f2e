using System;
using System.Runtime.InteropServices;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// Show state and positions of a window; Length must hold the marshalled size before the
    /// structure is passed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        public uint Length;
        public uint Flags;
        public WindowShowState ShowCmd;
        public POINT MinPosition;
        public POINT MaxPosition;
        public RECT NormalPosition;
    } // WINDOWPLACEMENT
} // LORVIVIO.Interop.Microsoft.Windows namespace

using System;
using System.Runtime.InteropServices;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// A display monitor's rectangle and work area in virtual-screen coordinates; Size must hold
    /// the marshalled size before the structure is passed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MONITORINFO
    {
        public uint Size;
        public RECT Monitor;
        public RECT Work;
        public uint Flags;
    } // MONITORINFO
} // LORVIVIO.Interop.Microsoft.Windows namespace

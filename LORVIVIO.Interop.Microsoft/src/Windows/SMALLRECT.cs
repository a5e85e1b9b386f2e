using System;
using System.Runtime.InteropServices;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// Console rectangle in character cells, as 16-bit values matching the native layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SMALLRECT
    {
        public Int16 Left;
        public Int16 Top;
        public Int16 Right;
        public Int16 Bottom;
    } // SMALLRECT
} // LORVIVIO.Interop.Microsoft.Windows namespace

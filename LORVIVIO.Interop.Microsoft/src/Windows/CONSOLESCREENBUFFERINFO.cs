/*
 * Sequential-layout structs that match the console screen buffer information filled in by the
 * native console API, with sizes and positions as 16-bit character-cell coordinates.
 */
using System;
using System.Runtime.InteropServices;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    [StructLayout(LayoutKind.Sequential)]
    public struct COORD
    {
        public Int16 X;
        public Int16 Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CONSOLESCREENBUFFERINFO
    {
        public COORD dwSize;

        public COORD dwCursorPosition;
        public Int16 wAttributes;

        public SMALLRECT srWindow;

        public COORD dwMaximumWindowSize;
    }

}

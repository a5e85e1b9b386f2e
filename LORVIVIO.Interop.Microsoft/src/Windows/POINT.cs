using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// Native point in device pixels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;

        /// <summary>
        /// Initialises a new instance from its coordinates.
        /// </summary>
        public POINT(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// Initialises a new instance from a WPF point; coordinates are truncated to whole pixels.
        /// </summary>
        public POINT(Point point)
            : this((int)point.X, (int)point.Y)
        {
        }
    } // POINT
} // LORVIVIO.Interop.Microsoft.Windows namespace

using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// Native rectangle: edges in device pixels, Right and Bottom exclusive. Sequential layout
    /// keeps the field order of the native structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        /// <summary>
        /// Initialises a new instance from its four edges.
        /// </summary>
        public RECT(int left, int top, int right, int bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        /// <summary>
        /// Initialises a new instance from a WPF rectangle; edges are truncated to whole pixels.
        /// </summary>
        public RECT(Rect rect)
            : this((int)rect.Left, (int)rect.Top, (int)rect.Right, (int)rect.Bottom)
        {
        }

        /// <summary>
        /// Gets the width (Right - Left).
        /// </summary>
        public int Width
        {
            get { return (this.Right - this.Left); }
        }

        /// <summary>
        /// Gets the height (Bottom - Top).
        /// </summary>
        public int Height
        {
            get { return (this.Bottom - this.Top); }
        }

        /// <summary>
        /// Gets the top-left corner.
        /// </summary>
        public Point Position
        {
            get { return new Point(this.Left, this.Top); }
        }

        /// <summary>
        /// Gets the size; an inverted rectangle gives an empty size.
        /// </summary>
        public Size Size
        {
            get { return new Size(Math.Max(0, this.Width), Math.Max(0, this.Height)); }
        }

        /// <summary>
        /// Returns the same rectangle as a WPF rectangle.
        /// </summary>
        public Rect ToRect()
        {
            return new Rect(this.Position, this.Size);
        }
    } // RECT
} // LORVIVIO.Interop.Microsoft.Windows namespace

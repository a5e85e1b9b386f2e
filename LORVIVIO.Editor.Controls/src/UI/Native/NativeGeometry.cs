using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace LORVIVIO.Editor.UI.Native
{
    /// <summary>
    /// Defines the x- and y- coordinates of a point in device pixels (the Win32 POINT structure).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct POINT
    {
        #region Fields
        /// <summary>
        /// The x-coordinate of the point.
        /// </summary>
        public int X;

        /// <summary>
        /// The y-coordinate of the point.
        /// </summary>
        public int Y;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="POINT"/> structure.
        /// </summary>
        /// <param name="x">The x-coordinate of the point.</param>
        /// <param name="y">The y-coordinate of the point.</param>
        public POINT(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="POINT"/> structure from a WPF point,
        /// rounding each coordinate to the nearest pixel.
        /// </summary>
        /// <param name="point">The point to convert.</param>
        public POINT(Point point)
        {
            this.X = (int)Math.Round(point.X);
            this.Y = (int)Math.Round(point.Y);
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Converts this point into a WPF point.
        /// </summary>
        /// <returns>The WPF point with the same coordinates.</returns>
        public Point ToPoint()
        {
            return new Point(this.X, this.Y);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Native.POINT {Struct}

    /// <summary>
    /// Defines the width and height of a rectangle in device pixels (the Win32 SIZE structure);
    /// X holds the width and Y the height.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SIZE
    {
        #region Fields
        /// <summary>
        /// The width.
        /// </summary>
        public int X;

        /// <summary>
        /// The height.
        /// </summary>
        public int Y;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="SIZE"/> structure.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public SIZE(int width, int height)
        {
            this.X = width;
            this.Y = height;
        }
        #endregion // Constructors
    } // LORVIVIO.Editor.UI.Native.SIZE {Struct}

    /// <summary>
    /// Defines a rectangle by the coordinates of its upper-left and lower-right corners in device
    /// pixels (the Win32 RECT structure).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT
    {
        #region Fields
        /// <summary>
        /// The x-coordinate of the upper-left corner.
        /// </summary>
        public int Left;

        /// <summary>
        /// The y-coordinate of the upper-left corner.
        /// </summary>
        public int Top;

        /// <summary>
        /// The x-coordinate of the lower-right corner.
        /// </summary>
        public int Right;

        /// <summary>
        /// The y-coordinate of the lower-right corner.
        /// </summary>
        public int Bottom;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="RECT"/> structure from a position and a
        /// size.
        /// </summary>
        /// <param name="x">The x-coordinate of the upper-left corner.</param>
        /// <param name="y">The y-coordinate of the upper-left corner.</param>
        /// <param name="width">The width of the rectangle.</param>
        /// <param name="height">The height of the rectangle.</param>
        public RECT(int x, int y, int width, int height)
        {
            this.Left = x;
            this.Top = y;
            this.Right = x + width;
            this.Bottom = y + height;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RECT"/> structure covering the position
        /// and size of a window position structure.
        /// </summary>
        /// <param name="position">The window position.</param>
        public RECT(WINDOWPOS position)
            : this(position.Left, position.Top, position.Width, position.Height)
        {
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the width of the rectangle; setting it moves the right edge.
        /// </summary>
        public int Width
        {
            get { return this.Right - this.Left; }
            set { this.Right = this.Left + value; }
        }

        /// <summary>
        /// Gets or sets the height of the rectangle; setting it moves the bottom edge.
        /// </summary>
        public int Height
        {
            get { return this.Bottom - this.Top; }
            set { this.Bottom = this.Top + value; }
        }
        #endregion // Properties

        #region Operators
        /// <summary>
        /// Determines whether two rectangles have the same edges.
        /// </summary>
        public static bool operator ==(RECT left, RECT right)
        {
            return left.Left == right.Left && left.Top == right.Top && left.Right == right.Right && left.Bottom == right.Bottom;
        }

        /// <summary>
        /// Determines whether two rectangles differ in any edge.
        /// </summary>
        public static bool operator !=(RECT left, RECT right)
        {
            return !(left == right);
        }
        #endregion // Operators

        #region Methods
        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is RECT other && this == other;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return this.Left ^ (this.Top << 8) ^ (this.Right << 16) ^ (this.Bottom << 24);
        }

        /// <summary>
        /// Converts this rectangle into an integer WPF rectangle.
        /// </summary>
        /// <returns>The rectangle as position and size.</returns>
        public Int32Rect ToInt32Rect()
        {
            return new Int32Rect(this.Left, this.Top, System.Math.Max(0, this.Width), System.Math.Max(0, this.Height));
        }

        /// <summary>
        /// Moves the rectangle by the specified amounts.
        /// </summary>
        /// <param name="dx">The amount to move horizontally.</param>
        /// <param name="dy">The amount to move vertically.</param>
        public void Offset(int dx, int dy)
        {
            this.Left += dx;
            this.Top += dy;
            this.Right += dx;
            this.Bottom += dy;
        }

        /// <summary>
        /// Converts this rectangle into a WPF rectangle.
        /// </summary>
        /// <returns>The WPF rectangle covering the same area.</returns>
        public Rect ToRect()
        {
            return new Rect(this.Left, this.Top, System.Math.Max(0, this.Width), System.Math.Max(0, this.Height));
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Native.RECT {Struct}

    /// <summary>
    /// Contains information about the dimensions and colour format of a device-independent
    /// bitmap (the Win32 BITMAPINFOHEADER structure).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct BITMAPINFOHEADER
    {
        public uint Size;
        public int Width;
        public int Height;
        public ushort Planes;
        public ushort BitCount;
        public uint Compression;
        public uint SizeImage;
        public int XPixelsPerMeter;
        public int YPixelsPerMeter;
        public uint ColoursUsed;
        public uint ColoursImportant;
    } // LORVIVIO.Editor.UI.Native.BITMAPINFOHEADER {Struct}

    /// <summary>
    /// Defines the dimensions and colour information of a device-independent bitmap (the Win32
    /// BITMAPINFO structure); the header fields stand first, followed by a one entry colour table.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct BITMAPINFO
    {
        public uint Size;
        public int Width;
        public int Height;
        public ushort Planes;
        public ushort BitCount;
        public uint Compression;
        public uint SizeImage;
        public int XPixelsPerMeter;
        public int YPixelsPerMeter;
        public uint ColoursUsed;
        public uint ColoursImportant;
        public uint Colours;
    } // LORVIVIO.Editor.UI.Native.BITMAPINFO {Struct}
} // LORVIVIO.Editor.UI.Native {Namespace}

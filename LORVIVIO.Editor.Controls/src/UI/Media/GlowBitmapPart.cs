using System;

namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Represents the different parts of a glow bitmap when stitched together.
    /// </summary>
    internal enum GlowBitmapPart
    {
        /// <summary>
        /// The top left part of the corner.
        /// </summary>
        CornerTopLeft,

        /// <summary>
        /// The top right part of the corner.
        /// </summary>
        CornerTopRight,

        /// <summary>
        /// The bottom left part of the corner.
        /// </summary>
        CornerBottomLeft,

        /// <summary>
        /// The bottom right part of the corner.
        /// </summary>
        CornerBottomRight,

        /// <summary>
        /// The top left part of the top side.
        /// </summary>
        TopLeft,

        /// <summary>
        /// The top part of the top side.
        /// </summary>
        Top,

        /// <summary>
        /// The top right part of the top side.
        /// </summary>
        TopRight,

        /// <summary>
        /// The left part of the left side.
        /// </summary>
        LeftTop,

        /// <summary>
        /// The middle part of the left side.
        /// </summary>
        Left,

        /// <summary>
        /// The bottom part of the left side.
        /// </summary>
        LeftBottom,

        /// <summary>
        /// The bottom left part of the bottom side.
        /// </summary>
        BottomLeft,

        /// <summary>
        /// The middle part of the bottom side.
        /// </summary>
        Bottom,

        /// <summary>
        /// The bottom right part of the bottom side.
        /// </summary>
        BottomRight,

        /// <summary>
        /// The right part of the right side.
        /// </summary>
        RightTop,

        /// <summary>
        /// The middle part of the right side.
        /// </summary>
        Right,

        /// <summary>
        /// The bottom part of the right side.
        /// </summary>
        RightBottom,

        /// <summary>
        /// The total amount of parts.
        /// </summary>
        Count
    } // LORVIVIO.Editor.UI.Media.GlowBitmapPart {Enum}
} // LORVIVIO.Editor.UI.Media namespace

using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Represents a anchor made up of a ui element, horizontal offset and a vertical offset.
    /// </summary>
    internal class FloatingMouseAnchor
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="FloatingMouseAnchor"/> class.
        /// </summary>
        /// <param name="element">
        /// The element associated with the anchor.
        /// </param>
        /// <param name="offset">
        /// The vertical and horizontal distance the anchor point sits from the elements top left
        /// corner.
        /// </param>
        public FloatingMouseAnchor(UIElement element, Point offset)
        {
            this.Element = element;
            this.OffsetX = offset.X;
            this.OffsetY = offset.Y;
        }

        /// <summary>
        /// Gets the element that the anchor is centered on.
        /// </summary>
        public UIElement Element { get; }

        /// <summary>
        /// Gets the horizontal distance the anchor is from the elements top left corner.
        /// </summary>
        public double OffsetX { get; }

        /// <summary>
        /// Gets the vertical distance the anchor is from the elements top left corner.
        /// </summary>
        public double OffsetY { get; }

        /// <summary>
        /// Gets the location of the anchor relative to the specified element.
        /// </summary>
        /// <param name="relativeTo">
        /// The element the location is calculated from.
        /// </param>
        /// <returns>
        /// The location of the anchor relative to the specified element.
        /// </returns>
        public Point GetLocation(UIElement relativeTo)
        {
            // The anchor is mapped into the coordinates of relativeTo and then shifted by the
            // fixed offset; for example, an element at (10, 5) with an offset of (4, 3) gives (14,
            // 8).
            var point = this.Element.TranslatePoint(new Point(0, 0), relativeTo);
            point.X += this.OffsetX;
            point.Y += this.OffsetY;
            return point;
        }
    }
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives

using System.Windows;

namespace LORVIVIO.Editor.Controls.ZoomCanvas
{
    /// <summary>
    /// The transform of a <see cref="ZoomCanvas"/> between content and view coordinates. A content
    /// point p shows at p * Scale - Offset in the view, so Offset is the scaled content point at the
    /// view's top left corner.
    /// </summary>
    public static class ZoomTransform
    {
        #region Methods
        /// <summary>
        /// Converts a content point to the view point it shows at.
        /// </summary>
        public static Point ToView(Point content, Vector scale, Point offset)
        {
            return new Point((content.X * scale.X) - offset.X, (content.Y * scale.Y) - offset.Y);
        }

        /// <summary>
        /// Converts a view point to the content point shown there.
        /// </summary>
        public static Point ToContent(Point view, Vector scale, Point offset)
        {
            return new Point((view.X + offset.X) / scale.X, (view.Y + offset.Y) / scale.Y);
        }

        /// <summary>
        /// Gets the offset that keeps the content under the given view point in place while the
        /// scale changes from <paramref name="oldScale"/> to <paramref name="newScale"/>.
        /// </summary>
        public static Point ZoomAbout(Point offset, Vector oldScale, Vector newScale, Point viewPoint)
        {
            Point content = ToContent(viewPoint, oldScale, offset);
            return new Point((content.X * newScale.X) - viewPoint.X, (content.Y * newScale.Y) - viewPoint.Y);
        }

        /// <summary>
        /// Works out the scale and offset that fit a content extent into a view of the given size,
        /// with the extent's centre at the view's centre. <paramref name="mode"/> chooses the
        /// dimensions taken into account: the width, the height, both (each axis its own factor),
        /// the smaller factor (all of the extent shows) or the larger one (the extent fills the
        /// view). With <see cref="ScaleMode.Uniform"/> two different factors become the smaller one.
        /// </summary>
        /// <returns>
        /// False, leaving the identity transform, when the extent or the view has no area.
        /// </returns>
        public static bool FitExtents(Rect extent, Size viewSize, ZoomExtentsMode mode, ScaleMode scaleMode,
            out Vector scale, out Point offset)
        {
            scale = new Vector(1.0, 1.0);
            offset = new Point(0.0, 0.0);
            if (extent.IsEmpty || extent.Width <= 0.0 || extent.Height <= 0.0 ||
                viewSize.IsEmpty || viewSize.Width <= 0.0 || viewSize.Height <= 0.0)
            {
                return false;
            }

            double fitX = viewSize.Width / extent.Width;
            double fitY = viewSize.Height / extent.Height;
            double scaleX;
            double scaleY;
            switch (mode)
            {
                case ZoomExtentsMode.Horizontal:
                    scaleX = scaleY = fitX;
                    break;
                case ZoomExtentsMode.Vertical:
                    scaleX = scaleY = fitY;
                    break;
                case ZoomExtentsMode.HorizontalAndVertical:
                    scaleX = fitX;
                    scaleY = fitY;
                    break;
                case ZoomExtentsMode.Outer:
                    scaleX = scaleY = System.Math.Max(fitX, fitY);
                    break;
                default:
                    scaleX = scaleY = System.Math.Min(fitX, fitY);
                    break;
            }

            if (scaleMode == ScaleMode.Uniform && scaleX != scaleY)
            {
                scaleX = scaleY = System.Math.Min(scaleX, scaleY);
            }

            scale = new Vector(scaleX, scaleY);
            offset = new Point(
                ((extent.X + (extent.Width / 2.0)) * scaleX) - (viewSize.Width / 2.0),
                ((extent.Y + (extent.Height / 2.0)) * scaleY) - (viewSize.Height / 2.0));
            return true;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.ZoomCanvas.ZoomTransform {Class}
} // LORVIVIO.Editor.Controls.ZoomCanvas {Namespace}

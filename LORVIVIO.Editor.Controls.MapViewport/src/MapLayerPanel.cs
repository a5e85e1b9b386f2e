using System;
using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Editor.Controls.MapViewport.OverlayComponents;

namespace LORVIVIO.Editor.Controls.MapViewport
{
    /// <summary>
    /// Lays its children out at their Canvas.Left and Canvas.Top map coordinates, and reports the
    /// area they cover as <see cref="Extents"/>.
    /// </summary>
    public class MapLayerPanel : Panel
    {
        #region Properties
        /// <summary>
        /// Gets the union of the children's rectangles in map units; Rect.Empty without children.
        /// </summary>
        public Rect Extents
        {
            get
            {
                Rect extents = Rect.Empty;
                foreach (UIElement child in this.InternalChildren)
                {
                    if (child == null || child.Visibility == Visibility.Collapsed)
                    {
                        continue;
                    }

                    extents.Union(new Rect(GetPosition(child), child.DesiredSize));
                }

                return extents;
            }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Measures every child without a size limit; the panel itself takes no room, like a
        /// Canvas, so the map's zoom canvas decides the layout.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size infinite = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
            foreach (UIElement child in this.InternalChildren)
            {
                child?.Measure(infinite);
            }

            return new Size();
        }

        /// <summary>
        /// Places each child at its map position at its desired size.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in this.InternalChildren)
            {
                child?.Arrange(new Rect(GetPosition(child), child.DesiredSize));
            }

            return finalSize;
        }

        /// <summary>
        /// Canvas.Left and Canvas.Top of the element; an unset (NaN) coordinate counts as 0. An
        /// overlay component whose position is its centre is moved back by half its size.
        /// </summary>
        private static Point GetPosition(UIElement child)
        {
            double left = Canvas.GetLeft(child);
            double top = Canvas.GetTop(child);
            Point position = new Point(Double.IsNaN(left) ? 0.0 : left, Double.IsNaN(top) ? 0.0 : top);
            Component component = (child as FrameworkElement)?.DataContext as Component;
            if (component != null && component.PositionOrigin == PositionOrigin.Center)
            {
                position.Offset(-child.DesiredSize.Width / 2.0, -child.DesiredSize.Height / 2.0);
            }

            return position;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.MapViewport.MapLayerPanel {Class}
} // LORVIVIO.Editor.Controls.MapViewport {Namespace}

/*
 * Draws a rectangle in a solid colour over a tiled white and light-grey checkerboard, so any
 * transparency in the colour shows the pattern through. The static constructor registers Colour so
 * that a new value triggers a re-render, and makes Stretch default to Fill. ArrangeOverride works
 * out the shared _rect field from the arranged size and the Stretch mode. DefiningGeometry,
 * RenderedGeometry and OnRender all read _rect, so before the first arrange they see Rect.Empty.
 * MeasureOverride asks for space only under UniformToFill.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Shape = System.Windows.Shapes.Shape;

namespace LORVIVIO.Editor.Controls
{
    public class RsColouredRectangle : Shape
    {
        #region Dependency Properties
        public static readonly DependencyProperty ColourProperty;
        #endregion // Dependency Properties

        static RsColouredRectangle()
        {
            // Colour is a struct with no sub-properties, so AffectsRender alone decides that
            // setting a new colour redraws the control.
            FrameworkPropertyMetadataOptions rerenderFlags =
                (FrameworkPropertyMetadataOptions.AffectsRender
                | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender);

            ColourProperty = DependencyProperty.Register(
                "Colour",
                typeof(Color),
                typeof(RsColouredRectangle),
                new FrameworkPropertyMetadata(Colors.Transparent, rerenderFlags)
            );

            // With Fill as the default, the rectangle covers the whole arranged area unless a
            // caller picks another Stretch.
            StretchProperty.OverrideMetadata(
                typeof(RsColouredRectangle),
                new FrameworkPropertyMetadata(Stretch.Fill)
            );
        }

        #region Fields
        /// <summary>
        /// Area to draw, in local coordinates, set only in ArrangeOverride.
        /// </summary>
        private Rect _rect = Rect.Empty;
        #endregion // Fields

        #region Properties
        public Color Colour
        {
            get { return (Color)GetValue(ColourProperty); }
            set { SetValue(ColourProperty, value); }
        }

        /// <summary>
        /// Gets a <see cref="Transform"/> which represent the geometry transformation
        /// applied to the Shape's <see cref="Shape.DefiningGeometry"/> in order to
        /// account for the current <see cref="Shape.Stretch"/>.
        /// </summary>
        public override Transform GeometryTransform
        {
            // Identity because ArrangeOverride applies Stretch by resizing _rect, not by
            // transforming geometry.
            get { return Transform.Identity; }
        }

        /// <summary>
        /// Gets a <see cref="Geometry"/> representing the transformed internal geometry of
        /// this object.
        /// </summary>
        public override Geometry RenderedGeometry
        {
            get { return new RectangleGeometry(_rect); }
        }

        /// <summary>
        /// Gets a <see cref="Geometry"/> that represents the shape with Fill and Stroke.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get { return new RectangleGeometry(_rect); }
        }
        #endregion // Properties

        #region Methods
        #region Overrides
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Negative sizes are clamped to zero because the Rect constructor throws on a negative
            // width or height.
            _rect = new Rect(0, 0, Math.Max(0, finalSize.Width), Math.Max(0, finalSize.Height));

            switch (Stretch)
            {
                case Stretch.None:
                    // None draws nothing: both sides become zero.
                    _rect.Width = _rect.Height = 0.0;
                    break;
                // Uniform keeps the shorter side, anchored top-left: 200x80 becomes 80x80.
                case Stretch.Uniform:
                    if (_rect.Width > _rect.Height)
                        _rect.Width = _rect.Height;
                    else
                        _rect.Height = _rect.Width;
                    break;
                // UniformToFill takes the longer side: 200x80 becomes 200x200, which can extend
                // beyond the arranged area.
                case Stretch.UniformToFill:
                    if (_rect.Width < _rect.Height)
                        _rect.Width = _rect.Height;
                    else
                        _rect.Height = _rect.Width;
                    break;
                default:
                    break;
            }

            // The full arranged size is reported back, whatever size _rect ended up with.
            return finalSize;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (Stretch == Stretch.UniformToFill)
            {
                double width = constraint.Width;
                double height = constraint.Height;
                // A square is requested: with both sides unbounded there is no size to copy, so
                // 0x0 is returned.
                if (Double.IsInfinity(width) && Double.IsInfinity(height))
                {
                    return new Size(0, 0);
                }

                // One unbounded side: Min picks the finite one, so infinity by 50 gives 50x50.
                // Both finite: Max picks the larger, so 120x40 gives 120x120.
                if (Double.IsInfinity(width) || Double.IsInfinity(height))
                {
                    width = Math.Min(width, height);
                }
                else
                {
                    width = Math.Max(width, height);
                }

                return new Size(width, width);
            }
            else
            {
                // Other modes ask for nothing and rely on whatever size arrange hands over.
                return new Size(0, 0);
            }
        }

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            // One 100x100 tile is white, with grey top-left and bottom-right quarters; the 10x10
            // absolute viewport shrinks each tile so every square is 5 units across, whatever the
            // size of _rect.
            RectangleGeometry rectangleGeometry = new RectangleGeometry(new Rect(0, 0, 100, 100));

            GeometryGroup clipGeometry = new GeometryGroup();
            clipGeometry.Children.Add(new RectangleGeometry(new Rect(0, 0, 50, 50)));
            clipGeometry.Children.Add(new RectangleGeometry(new Rect(50, 50, 50, 50)));

            GeometryDrawing whiteSquare = new GeometryDrawing(Brushes.White,
                null, rectangleGeometry);
            GeometryDrawing greySquare = new GeometryDrawing(Brushes.LightGray,
                null, clipGeometry);

            DrawingBrush checkerBrush = new DrawingBrush();
            checkerBrush.Drawing = new DrawingGroup { Children = { whiteSquare, greySquare } };
            checkerBrush.TileMode = TileMode.Tile;
            checkerBrush.Viewport = new Rect(0, 0, 10, 10);
            checkerBrush.ViewportUnits = BrushMappingMode.Absolute;

            // The checkerboard is drawn first so the colour's alpha blends over it.
            drawingContext.DrawRectangle(checkerBrush, null, _rect);

            System.Windows.Media.Brush brush = new System.Windows.Media.SolidColorBrush(Colour);
            drawingContext.DrawRectangle(brush, null, _rect);
        }
        #endregion // Overrides
        #endregion // Methods
    } // RsColouredRectangle
} // LORVIVIO.Editor.Controls

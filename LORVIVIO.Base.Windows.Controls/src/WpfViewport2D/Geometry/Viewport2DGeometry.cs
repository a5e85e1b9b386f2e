using System.Windows;
using System.Windows.Media;

namespace LORVIVIO.Base.Windows.Controls.WpfViewport2D.Geometry
{
    /// <summary>
    /// A shape drawn by a <see cref="Viewport2D"/> in world coordinates, which can be picked
    /// and selected.
    /// </summary>
    public abstract class Viewport2DGeometry
    {
        #region Properties
        /// <summary>
        /// Name of the shape.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Whether the shape is selected; selected shapes are drawn highlighted.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// The object the shape stands for, reported when it is selected.
        /// </summary>
        public object PickData { get; set; }
        #endregion // Properties

        #region Public Methods
        /// <summary>
        /// Whether a point in view coordinates of the viewport lies on the shape.
        /// </summary>
        public abstract bool HasBeenPicked(Point viewPoint, Viewport2D viewport);

        /// <summary>
        /// Draws the shape in view coordinates of the viewport.
        /// </summary>
        public abstract void Render(DrawingContext drawingContext, Viewport2D viewport);
        #endregion // Public Methods
    } // Viewport2DGeometry
} // LORVIVIO.Base.Windows.Controls.WpfViewport2D.Geometry namespace

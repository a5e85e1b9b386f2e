using System.Windows;
using System.Windows.Media;

namespace LORVIVIO.Base.Windows.Controls.WpfViewport2D.Geometry
{
    /// <summary>
    /// An image covering a rectangle of the world (a background map); images are never picked
    /// by the selection control.
    /// </summary>
    public class Viewport2DImage : Viewport2DGeometry
    {
        #region Properties
        public ImageSource Source { get; set; }

        /// <summary>
        /// World rectangle the image covers.
        /// </summary>
        public Rect WorldBounds { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public Viewport2DImage(ImageSource source, Rect worldBounds)
        {
            this.Source = source;
            this.WorldBounds = worldBounds;
        }
        #endregion // Constructor(s)

        #region Public Methods
        public override bool HasBeenPicked(Point viewPoint, Viewport2D viewport)
        {
            return (this.ViewBounds(viewport).Contains(viewPoint));
        }

        public override void Render(DrawingContext drawingContext, Viewport2D viewport)
        {
            if (this.Source != null)
                drawingContext.DrawImage(this.Source, this.ViewBounds(viewport));
        }
        #endregion // Public Methods

        #region Private Methods
        private Rect ViewBounds(Viewport2D viewport)
        {
            return (new Rect(viewport.WorldToView(this.WorldBounds.TopLeft), viewport.WorldToView(this.WorldBounds.BottomRight)));
        }
        #endregion // Private Methods
    } // Viewport2DImage
} // LORVIVIO.Base.Windows.Controls.WpfViewport2D.Geometry namespace

using System.Windows.Media;

namespace LORVIVIO.Editor.Controls.MapViewport.OverlayComponents
{
    /// <summary>
    /// A component drawn as a filled shape.
    /// </summary>
    public abstract class ShapeComponent : Component
    {
        #region Private Fields
        private Brush _fillBrush;
        #endregion // Private Fields

        #region Properties
        public Brush FillBrush
        {
            get { return _fillBrush; }
            set { SetProperty(ref _fillBrush, value, "FillBrush"); }
        }
        #endregion // Properties
    } // LORVIVIO.Editor.Controls.MapViewport.OverlayComponents.ShapeComponent {Class}
} // LORVIVIO.Editor.Controls.MapViewport.OverlayComponents {Namespace}

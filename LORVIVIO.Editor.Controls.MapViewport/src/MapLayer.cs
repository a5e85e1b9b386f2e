using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.Editor.Controls.MapViewport
{
    /// <summary>
    /// One layer of the map: an items control whose items are placed by a
    /// <see cref="MapLayerPanel"/> at their map coordinates.
    /// </summary>
    public class MapLayer : ItemsControl
    {
        #region Fields
        /// <summary>
        /// The panel every map layer lays its items out with.
        /// </summary>
        private static readonly ItemsPanelTemplate _panelTemplate =
            new ItemsPanelTemplate(new FrameworkElementFactory(typeof(MapLayerPanel)));
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="MapLayer"/> class.
        /// </summary>
        public MapLayer()
        {
            this.ItemsPanel = _panelTemplate;
        }
        #endregion // Constructors
    } // LORVIVIO.Editor.Controls.MapViewport.MapLayer {Class}
} // LORVIVIO.Editor.Controls.MapViewport {Namespace}

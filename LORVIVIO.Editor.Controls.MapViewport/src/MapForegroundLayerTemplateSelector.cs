/*
 * Picks the data template for a map foreground item. MapLayer items get MapLayerTemplate and every
 * other item gets LayerTemplate. Either template may be left unset and is then returned as null.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORVIVIO.Editor.Controls.MapViewport
{
    public class MapForegroundLayerTemplateSelector : DataTemplateSelector
    {
        #region Fields
        /// <summary>
        /// Private field for the <see cref="LayerTemplate"/> property.
        /// </summary>
        private DataTemplate _layerTemplate;

        /// <summary>
        /// Private field for the <see cref="MapLayerTemplate"/> property.
        /// </summary>
        private DataTemplate _mapLayerTemplate;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Template returned for every item that is not a MapLayer.
        /// </summary>
        public DataTemplate LayerTemplate
        {
            get { return this._layerTemplate; }
            set { this._layerTemplate = value; }
        }

        /// <summary>
        /// Template returned for MapLayer items, including subclasses, because the check uses is.
        /// </summary>
        public DataTemplate MapLayerTemplate
        {
            get { return this._mapLayerTemplate; }
            set { this._mapLayerTemplate = value; }
        }
        #endregion // Properties

        #region Methods
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The is check is false for null, so a null item gets LayerTemplate.
            if (item is MapLayer)
            {
                return this.MapLayerTemplate;
            }
            else
            {
                return this.LayerTemplate;
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.MapViewport.MapForegroundLayerTemplateSelector {Class}
} // LORVIVIO.Editor.Controls.MapViewport {Namespace}

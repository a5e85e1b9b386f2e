using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Xml.Linq;

namespace LORVIVIO.MapViewer.Overlays
{
    /// <summary>
    /// The background images to choose from, such as the default maps of Data\maps.xml
    /// (&lt;maps&gt;&lt;map name image left bottom right top /&gt;&lt;/maps&gt;, the image
    /// relative to the working folder).
    /// </summary>
    public class MapBackgroundImageCollection : ObservableCollection<MapBackgroundImage>
    {
        #region Constructors
        public MapBackgroundImageCollection()
        {
        }

        public MapBackgroundImageCollection(XElement mapsElement)
        {
            foreach (XElement map in mapsElement.Elements("map"))
            {
                double left = (double)map.Attribute("left");
                double bottom = (double)map.Attribute("bottom");
                Rect bounds = new Rect(new Point(left, bottom), new Point((double)map.Attribute("right"), (double)map.Attribute("top")));
                this.Add(new MapBackgroundImage((string)map.Attribute("name"), (string)map.Attribute("image"), bounds));
            }
        }
        #endregion // Constructors
    } // LORVIVIO.MapViewer.Overlays.MapBackgroundImageCollection {Class}
} // LORVIVIO.MapViewer.Overlays {Namespace}

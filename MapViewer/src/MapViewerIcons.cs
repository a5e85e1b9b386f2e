/*
 * Supplies the map viewer's show-details and hide-details icons as bitmaps, each property loading
 * a PNG resource by name through one shared helper.
 */
using System;
using System.Windows.Media.Imaging;

namespace MapViewer
{
    /// <summary>
    /// The icons of the map viewer's commands.
    /// </summary>
    public static class MapViewerIcons
    {
        #region Properties
        public static BitmapSource HideDetails
        {
            get { return Load("HideDetails"); }
        }

        public static BitmapSource ShowDetails
        {
            get { return Load("ShowDetails"); }
        }
        #endregion // Properties

        #region Methods
        private static BitmapSource Load(string name)
        {
            // Builds a pack URI into the MapViewer assembly's resources, so "ShowDetails" resolves
            // to src/Resources/ShowDetails.png; each property read constructs a new BitmapImage.
            return new BitmapImage(new Uri(String.Format("pack://application:,,,/MapViewer;component/src/Resources/{0}.png", name)));
        }
        #endregion // Methods
    } // MapViewer.MapViewerIcons {Class}
} // MapViewer {Namespace}

using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LORVIVIO.MapViewer.Overlays
{
    /// <summary>
    /// A background image for the map and the world area it covers.
    /// </summary>
    public class MapBackgroundImage
    {
        #region Fields
        private readonly string _imagePath;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// A background image read from a file when first shown.
        /// </summary>
        public MapBackgroundImage(string name, string imagePath, Rect bounds)
        {
            this.Name = name;
            this.Bounds = bounds;
            _imagePath = imagePath;
        }

        protected MapBackgroundImage(string name, Rect bounds)
            : this(name, null, bounds)
        {
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the world area the image covers.
        /// </summary>
        public Rect Bounds { get; private set; }

        /// <summary>
        /// Gets the image, read from its file.
        /// </summary>
        public virtual ImageSource Image
        {
            get { return (_imagePath != null) ? new BitmapImage(new Uri(System.IO.Path.GetFullPath(_imagePath))) : null; }
        }

        /// <summary>
        /// Gets the name the image is chosen and saved by.
        /// </summary>
        public string Name { get; private set; }
        #endregion // Properties
    } // LORVIVIO.MapViewer.Overlays.MapBackgroundImage {Class}
} // LORVIVIO.MapViewer.Overlays {Namespace}

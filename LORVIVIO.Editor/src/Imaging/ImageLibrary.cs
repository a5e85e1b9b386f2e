using System;
using System.Windows.Media;

namespace LORVIVIO.Editor.Imaging
{
    /// <summary>
    /// Represents all of the images that can be loaded through the application.
    /// </summary>
    public class ImageLibrary
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageLibrary"/> class.
        /// </summary>
        public ImageLibrary()
        {
            // Static event subscription: the library stays reachable from SystemImageManifests for
            // as long as that event holds the handler.
            SystemImageManifests.NewManifestLoaded += OnNewManifestLoaded;
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when a new manifest has been loaded for images to be displayed from. 
        /// </summary>
        public event EventHandler NewManifestLoaded;
        #endregion

        #region Methods
        /// <summary>
        /// Gets the image for the specified moniker type.
        /// </summary>
        public ImageSource GetImage(ImageMoniker moniker, ImageAttributes attributes)
        {
            return SystemImageManifests.GetImage(moniker, attributes);
        }

        private void OnNewManifestLoaded(object sender, EventArgs e)
        {
            // Relays the static event with this library as the sender, and only when someone has
            // subscribed.
            if (NewManifestLoaded != null)
            {
                NewManifestLoaded(this, e);
            }
        }
        #endregion
    }
}

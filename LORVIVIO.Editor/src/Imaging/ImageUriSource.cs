/*
 * Supplies an image read from a single URI, a pack URI or a file path, for a range of device
 * sizes. It overrides LoadImage and ThemeImage of ImageSourceDefinition.
 */
using System;
using System.Windows.Media.Imaging;

namespace LORVIVIO.Editor.Imaging
{
    /// <summary>
    /// An image source loaded from a URI (a pack URI or a file path).
    /// </summary>
    internal class ImageUriSource : ImageSourceDefinition
    {
        #region Fields
        private readonly String _uri;
        #endregion

        #region Constructors
        /// <summary>
        /// The single size is passed as both minimum and maximum, so this source covers exactly
        /// that size.
        /// </summary>
        public ImageUriSource(String uri, DeviceSize size, ImageSourceBackground background)
            : this(uri, size, size, background)
        {
        }

        public ImageUriSource(String uri, DeviceSize min, DeviceSize max, ImageSourceBackground background)
            : base(min, max, background)
        {
            // Null, empty or whitespace URIs are rejected as a manifest parse error before any
            // loading is tried.
            if (String.IsNullOrWhiteSpace(uri))
            {
                throw new ImageManifestParseException("An image source needs a uri.");
            }

            _uri = uri;
        }
        #endregion

        #region Properties
        public String Uri
        {
            get { return _uri; }
        }
        #endregion

        #region Methods
        protected override BitmapSource LoadImage(DeviceSize size)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(_uri, UriKind.RelativeOrAbsolute);
            // OnLoad decodes the whole image during EndInit and then releases the file or stream,
            // so the file is not held open and load errors surface here.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            return image;
        }

        protected override BitmapSource ThemeImage(BitmapSource image, ImageAttributes attributes, Boolean canTheme)
        {
            // Only the greyscale attribute changes the picture; otherwise the loaded bitmap is
            // returned unchanged.
            if (attributes.Greyscale)
            {
                return GreyscaleConverter.Convert(image, attributes.Bias);
            }

            return image;
        }
        #endregion
    } // LORVIVIO.Editor.Imaging.ImageUriSource {Class}
} // LORVIVIO.Editor.Imaging {Namespace}

using System.Windows.Media;

namespace LORVIVIO.Editor.Imaging
{
    /// <summary>
    /// Represents a loaded image.
    /// </summary>
    internal class LoadedImage
    {
        #region Fields
        /// <summary>
        /// The private attributes of the loaded image.
        /// </summary>
        private readonly ImageAttributes _attributes;

        /// <summary>
        /// The private image that has been loaded.
        /// </summary>
        private ImageSource _image;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LoadedImage"/> class.
        /// </summary>
        public LoadedImage(ImageAttributes attributes, ImageSource image)
        {
            _attributes = attributes;
            _image = image;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the display attributes used to load the image.
        /// </summary>
        public ImageAttributes Attributes
        {
            get { return _attributes; }
        }

        /// <summary>
        /// Gets or sets the image that has been loaded.
        /// </summary>
        public ImageSource Image
        {
            get { return _image; }
            // Settable so the collection can replace a cached image without changing its
            // attributes key.
            set { _image = value; }
        }
        #endregion
    }
} // LORVIVIO.Editor.Imaging.LoadedImage

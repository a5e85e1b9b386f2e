namespace LORVIVIO.Editor.Controls.Media
{
    /// <summary>
    /// Represents a collection of information that describes a cached bitmap.
    /// This class cannot be inherited.
    /// </summary>
    internal sealed class CachedBitmapInfo
    {
        #region Fields

        /// <summary>
        /// The private field used for the <see cref="Height"/> property.
        /// </summary>
        private readonly int _height;

        /// <summary>
        /// The private field used for the <see cref="Width"/> property.
        /// </summary>
        private readonly int _width;
        /// <summary>
        /// Raw pixel bytes of the cached bitmap. The array is stored and returned by reference, so
        /// changes made by any holder are seen by all.
        /// </summary>
        private readonly byte[] _data;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// No checks are made: data may be null and the sizes are not checked against each other or
        /// against the data length.
        /// </summary>
        public CachedBitmapInfo(byte[] data, int width, int height)
        {
            _width = width;
            _height = height;
            _data = data;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the width of the cached bitmap in device independent pixels
        /// (1/96th of an inch).
        /// </summary>
        public int Width
        {
            get { return _width; }
        }

        /// <summary>
        /// Gets the height of the cached bitmap in device independent pixels
        /// (1/96th of an inch).
        /// </summary>
        public int Height
        {
            get { return _height; }
        }

        /// <summary>
        /// Returns the same array given to the constructor, not a copy.
        /// </summary>
        public byte[] Data
        {
            get { return _data; }
        }
        #endregion Properties
    } //  LORVIVIO.Editor.Controls.Media.CachedBitmapInfo {Class}
} //  LORVIVIO.Editor.Controls.Media {Namespace}

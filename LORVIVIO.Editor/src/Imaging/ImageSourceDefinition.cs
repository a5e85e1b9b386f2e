using System;
using System.Windows.Media.Imaging;

namespace LORVIVIO.Editor.Imaging
{
    /// <summary>
    /// Provides the other classes with a definition of a image source.
    /// </summary>
    internal abstract class ImageSourceDefinition
    {
        #region Fields
        /// <summary>
        /// The backing field for the <see cref="Background"/> property.
        /// </summary>
        private readonly ImageSourceBackground _background;

        private readonly DeviceSize _maxSize;

        private readonly DeviceSize _minSize;
        #endregion

        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="ImageSourceDefinition"/> class using
        /// the specified minimum size, maximum size and background colour.
        /// </summary>
        protected ImageSourceDefinition(DeviceSize min, DeviceSize max, ImageSourceBackground background)
        {
            // The minimum must not be larger than the maximum in either dimension; equal sizes
            // give a single exact size.
            if (min.Width > max.Width)
            {
                throw new ArgumentException("The minimum width must be less than or equal to the maximum width.");
            }

            if (min.Height > max.Height)
            {
                throw new ArgumentException("The minimum height must be less than or equal to the maximum height.");
            }

            _minSize = min;
            _maxSize = max;
            _background = background;
        }
        #endregion

        #region Properties
        public ImageSourceBackground Background
        {
            get { return _background; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can be used with any background colour.
        /// </summary>
        public Boolean IsAnyBackground
        {
            get { return _background == ImageSourceBackground.Any; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a dark themed background colour.
        /// </summary>
        public Boolean IsDarkBackground
        {
            get { return _background == ImageSourceBackground.Dark; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a light themed background colour.
        /// </summary>
        public Boolean IsLightBackground
        {
            get { return _background == ImageSourceBackground.Light; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a size constraint on what size
        /// image it can load.
        /// </summary>
        public virtual Boolean IsSizeNeutral
        {
            // Size neutral only when both bounds are the neutral size; such a definition matches
            // every size.
            get { return (_minSize == DeviceSize.NeutralSize && _maxSize == DeviceSize.NeutralSize); }
        }

        /// <summary>
        /// Gets the maximum size of the image that this instance can load.
        /// </summary>
        public DeviceSize MaxDeviceSize
        {
            get { return _maxSize; }
        }

        /// <summary>
        /// Gets the minimum size of the image that this instance can load.
        /// </summary>
        public DeviceSize MinDeviceSize
        {
            get { return _minSize; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Loads the image that this instance points to using the specified device pixel size.
        /// </summary>
        protected abstract BitmapSource LoadImage(DeviceSize size);

        /// <summary>
        /// Themes the specified image for the specified display.
        /// </summary>
        /// <param name="canTheme">
        /// A flag indicating whether the definition of the image is allowed to be themed.
        /// </param>
        protected abstract BitmapSource ThemeImage(BitmapSource image, ImageAttributes attributes, Boolean canTheme);

        public BitmapSource LoadImage(ImageAttributes attributes, Boolean canTheme)
        {
            DeviceSize size = attributes.DeviceSize;
            BitmapSource image = LoadImage(size);
            if (image != null)
            {
                image = ThemeImage(image, attributes, canTheme);
                // Frozen images can be shared across threads and cached; images that cannot be
                // frozen are returned unfrozen.
                if (image != null && image.CanFreeze == true)
                {
                    image.Freeze();
                }
            }

            return image as BitmapSource;
        }

        /// <summary>
        /// Both bounds are inclusive, and width and height are checked on their own.
        /// </summary>
        public bool MatchesSize(DeviceSize size)
        {
            if (IsSizeNeutral)
            {
                return true;
            }

            if (_minSize.Width > size.Width)
            {
                return false;
            }

            if (_minSize.Height > size.Height)
            {
                return false;
            }

            if (_maxSize.Width < size.Width)
            {
                return false;
            }

            if (_maxSize.Height < size.Height)
            {
                return false;
            }

            return true;
        }

        public int SizeDifference(DeviceSize size)
        {
            if (IsSizeNeutral)
            {
                return 0;
            }

            // Calculate the differences between this objects size and the specified size.
            Int32 sizeValue = size.Area;
            // Differences are measured in area: for a 32x32 request against a 16 to 24 range, 1024
            // - 256 = 768 and 1024 - 576 = 448, so 448 is returned.
            Int32 minValue = sizeValue - _minSize.Area;
            Int32 maxValue = sizeValue - _maxSize.Area;

            // Return whichever is the smallest difference.
            if (Math.Abs(minValue) < Math.Abs(maxValue))
            {
                return minValue;
            }
            else
            {
                return maxValue;
            }
        }
        #endregion
    } // LORVIVIO.Editor.Imaging.ImageSourceDefinition
}

using System;
using System.Windows.Media;

namespace LORVIVIO.Editor.Imaging
{
    /// <summary>
    /// Describes the attributes of a image that will be used to obtain image sources.
    /// </summary>
    public struct ImageAttributes : IEquatable<ImageAttributes>
    {
        #region Fields
        /// <summary>
        /// The backing field for the <see cref="Background"/> and <see cref="HasBackground"/>
        /// properties.
        /// </summary>
        private readonly Nullable<Color> _background;

        /// <summary>
        /// The backing field for the <see cref="Bias"/> property.
        /// </summary>
        private readonly Nullable<Color> _bias;

        /// <summary>
        /// The backing field for the <see cref="Greyscale"/> property.
        /// </summary>
        private readonly bool _greyscale;

        /// <summary>
        /// The backing field for the <see cref="DeviceSize"/> property.
        /// </summary>
        private readonly DeviceSize _size;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageAttributes"/> structure.
        /// </summary>
        public ImageAttributes(DeviceSize size)
        {
            _size = size;
            _greyscale = false;
            _bias = null;
            _background = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageAttributes"/> structure.
        /// </summary>
        public ImageAttributes(DeviceSize size, Nullable<Color> background)
        {
            _size = size;
            _greyscale = false;
            _bias = null;
            _background = background;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageAttributes"/> structure.
        /// </summary>
        public ImageAttributes(DeviceSize size, Nullable<Color> background, bool greyscale, Color greyscaleBias)
        {
            _size = size;
            _greyscale = greyscale;
            _bias = greyscaleBias;
            _background = background;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the background colour that the image will be displayed on. This property returns
        /// the transparent colour if the <see cref="HasBackground"/> property returns false.
        /// </summary>
        public Color Background
        {
            // A missing background reads as transparent, but equality still tells a null
            // background apart from an explicit transparent one.
            get { return (_background == null ? Colors.Transparent : (Color)_background); }
        }

        /// <summary>
        /// Gets the bias to apply to the colour when special effects are applied.
        /// </summary>
        public Color Bias
        {
            // A missing bias reads as transparent; only the greyscale constructor sets one.
            get { return (_bias == null ? Colors.Transparent : (Color)_bias); }

        }

        /// <summary>
        /// Gets the optimum size of the image to retrieve.
        /// </summary>
        public DeviceSize DeviceSize
        {
            get { return _size; }
        }

        /// <summary>
        /// Gets a value indicating whether the image should be displayed in greyscale.
        /// </summary>
        public bool Greyscale
        {
            get { return _greyscale; }
        }

        /// <summary>
        /// Gets a value indicating whether the image has a background color; otherwise,
        /// transparent.
        /// </summary>
        public bool HasBackground
        {
            get { return (_background != null); }
        }

        /// <summary>
        /// Gets a value indicating whether the image has a light colored background.
        /// </summary>
        public Boolean HasLightBackground
        {
            get
            {
                // Only true when a background exists, so a transparent background is neither light
                // nor dark.
                return (HasBackground && !HasDarkBackground);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the image has a dark colored background.
        /// </summary>
        public Boolean HasDarkBackground
        {
            get
            {
                if (_background != null)
                {
                    byte r = ((Color)_background).R;
                    byte g = ((Color)_background).G;
                    byte b = ((Color)_background).B;

                    // Lightness is the mean of the largest and smallest channel scaled to 0..1, as
                    // in the HSL model; for example RGB(30, 30, 60) gives (60 + 30) / 2 / 255,
                    // about 0.18, which counts as dark.
                    double min = Math.Max(r, Math.Max(g, b));
                    double max = Math.Min(r, Math.Min(g, b));

                    min /= 255.0;
                    max /= 255.0;

                    double lightness = (0.5) * (min + max);
                    // A lightness of exactly 0.5 counts as light, not dark.
                    return lightness < 0.5;
                }
                // Without a background colour this is false, so HasLightBackground is false as
                // well.
                return false;
            }
        }
        #endregion

        #region Operators
        /// <summary>
        /// Determines whether two structures specified are equal.
        /// </summary>
        /// <returns>True if they are the same; otherwise, false.</returns>
        public static bool operator ==(ImageAttributes attributes1, ImageAttributes attributes2)
        {
            return attributes1.Equals(attributes2);
        }

        /// <summary>
        /// Determines whether two structures specified are not equal.
        /// </summary>
        public static bool operator !=(ImageAttributes attributes1, ImageAttributes attributes2)
        {
            return !(attributes1.Equals(attributes2));
        }
        #endregion

        #region Methods
        /// <summary>
        /// Determines whether two object instances are equal.
        /// </summary>
        /// <returns>True if the specified Object is equal to the current Object; otherwise, false.</returns>
        public override bool Equals(Object obj)
        {
            if (false == (obj is ImageAttributes))
            {
                return false;
            }
            return Equals((ImageAttributes)obj);
        }

        /// <summary>
        /// Determines whether two structure instances are equal.
        /// </summary>
        /// <returns>True if the specified structure is equal to the current structure; otherwise, false.</returns>
        public bool Equals(ImageAttributes other)
        {
            // Nullable comparison: two nulls are equal, and null never equals a set colour.
            if (_background != other._background)
            {
                return false;
            }

            if (_bias != other._bias)
            {
                return false;
            }

            if (_greyscale != other._greyscale)
            {
                return false;
            }

            if (_size != other._size)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current Object.</returns>
        public override int GetHashCode()
        {
            // Uses the same four fields as Equals, so equal attributes always hash alike and can
            // be used as cache keys.
            return Combine(Combine(Combine(_greyscale.GetHashCode(), _background.GetHashCode()), _bias.GetHashCode()), _size.GetHashCode());
        }

        private static int Combine(int h1, int h2)
        {
            // Computes h1 * 33 XOR h2; unchecked overflow simply wraps.
            return (((h1 << 5) + h1) ^ h2);
        }
        #endregion
    }
}

using System;
using System.Windows.Media.Imaging;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    public class IconFrame
    {
        #region Fields
        /// <summary>
        /// The DPI constant that is passed into bitmap usage as the X and Y DPI size.
        /// </summary>
        private const double DefaultDpi = 96.0;

        /// <summary>
        /// The raw buffer that represents this icon frame.
        /// </summary>
        private readonly CachedBitmapFrame _bitmap;

        /// <summary>
        /// The cached bitmap source.
        /// </summary>
        private CachedBitmap _source;
        #endregion Fields

        #region Constructors
        public IconFrame(CachedBitmapFrame bitmap)
        {
            _bitmap = bitmap;
            // Emptiness comes from the data length, so a zero-sized frame counts as empty even if
            // it is not CachedBitmapFrame.Empty.
            this.IsEmpty = _bitmap.Data.Length == 0;
        }

        public IconFrame(LoadedIcon icon, CachedBitmapFrame bitmap)
        {
            _bitmap = bitmap;
            this.Exception = icon.Exception;
            this.HasFailed = icon.HasFailed;
            this.Uri = icon.Uri;
            this.IsEmpty = _bitmap.Data.Length == 0;
        }

        /// <summary>
        /// Used by the transforms to carry over the load result and URI onto the new bitmap.
        /// </summary>
        private IconFrame(IconFrame source, CachedBitmapFrame bitmap)
        {
            _bitmap = bitmap;
            this.Exception = source.Exception;
            this.HasFailed = source.HasFailed;
            this.Uri = source.Uri;
            this.IsEmpty = _bitmap.Data.Length == 0;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the exception that was raised when attempting to load this
        /// image (null if no exception was raised).
        /// </summary>
        public Exception Exception { get; }

        /// <summary>
        /// Gets a value indicating whether the bitmap failed to load for
        /// any one of a number of reasons.
        /// </summary>
        public bool HasFailed { get; }

        /// <summary>
        /// Gets a value indicating whether this frame represents the empty
        /// frame.
        /// </summary>
        public bool IsEmpty { get; }

        /// <summary>
        /// Gets the URI this image was loaded from.
        /// </summary>
        public Uri Uri { get; }
        #endregion Properties

        #region Methods
        public BitmapSource AsBitmapSource()
        {
            // The bitmap is created once and reused by later calls.
            if (_source == null)
            {
                _source = (CachedBitmap)BitmapSource.Create(
                    _bitmap.Width,
                    _bitmap.Height,
                    DefaultDpi,
                    DefaultDpi,
                    _bitmap.Format,
                    null,
                    _bitmap.Data,
                    _bitmap.Width * 4);
            }

            return _source;
        }

        /// <summary>
        /// Returns a new <see cref="IconFrame"/> that is the grey-scale
        /// version of this source image.
        /// </summary>
        /// <returns>
        /// The <see cref="IconFrame"/>.
        /// </returns>
        public IconFrame AsGreyScale()
        {
            // Empty or failed frames are returned unchanged by every transform.
            if (this.IsEmpty || this.HasFailed)
            {
                return this;
            }

            CachedBitmapFrame greyScale = _bitmap.AsGreyScale();
            return new IconFrame(this, greyScale);
        }

        /// <summary>
        /// Returns a new <see cref="IconFrame"/> that is this frame with its
        /// colours converted to the dark theme.
        /// </summary>
        /// <param name="weight">
        /// The theme colour to base the conversion on.
        /// </param>
        /// <returns>
        /// The <see cref="IconFrame"/>.
        /// </returns>
        public IconFrame WithColourInversion(in IconThemeBackground weight)
        {
            if (this.IsEmpty || this.HasFailed)
            {
                return this;
            }

            CachedBitmapFrame inverted = _bitmap.WithColourInversion(in weight);
            return new IconFrame(this, inverted);
        }

        /// <summary>
        /// Returns a new <see cref="IconFrame"/> that is this frame but
        /// uniformly sized to the specified size. This is done by scaling
        /// the image uniformly so that no part of the image is larger then
        /// the specified size.
        /// </summary>
        /// <param name="size">
        /// The value to use for both the width and the height of the resultant
        /// frame.
        /// </param>
        /// <returns>
        /// The <see cref="IconFrame"/>.
        /// </returns>
        public IconFrame WithSize(int size)
        {
            if (this.IsEmpty || this.HasFailed)
            {
                return this;
            }

            // Matching this check, WithUnionSize also returns its own frame unchanged.
            if (_bitmap.Width == size && _bitmap.Height == size)
            {
                return this;
            }

            // Pads to a square instead of cropping; see WithUnionSize.
            CachedBitmapFrame resized = _bitmap.WithUnionSize(size);
            return new IconFrame(this, resized);
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Media.Imaging.IconFrame {Class}
} // LORVIVIO.Editor.UI.Media.Imaging {Namespace}

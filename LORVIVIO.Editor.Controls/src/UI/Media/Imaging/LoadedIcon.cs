using System;
using System.Threading.Tasks;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    ///   Represents an icon that has been successfully loaded.
    /// </summary>
    public class LoadedIcon
    {
        #region Fields

        /// <summary>
        ///   Defines the underlying <see cref="ImageLoadResponse" /> object that defines the loaded
        ///   image stored in this class.
        /// </summary>
        private readonly ImageLoadResponse _imageLoadResponse;

        #endregion

        #region Constructors

        /// <summary>
        ///   Initialises a new instance of the <see cref="LoadedIcon" /> class.
        /// </summary>
        /// <param name="imageLoadResponse">
        ///   The <see cref="ImageLoadResponse" /> instance that defines the image loaded by this
        ///   class.
        /// </param>
        public LoadedIcon(ImageLoadResponse imageLoadResponse)
        {
            // The response is stored as given; every property reads through to it, so it must not
            // be null.
            _imageLoadResponse = imageLoadResponse;
        }

        #endregion

        #region Properties

        /// <summary>
        ///   Gets the exception that was thrown when the image failed to load. This property is
        ///   only valid if the load did not complete successfully.
        /// </summary>
        public Exception Exception => _imageLoadResponse.Exception;

        /// <summary>
        ///   Gets a value indicating whether the load failed.
        /// </summary>
        public bool HasFailed => !_imageLoadResponse.Successful;

        /// <summary>
        ///   Gets the URI the icon was requested from.
        /// </summary>
        public Uri Uri => _imageLoadResponse.RequestUri;

        #endregion

        #region Methods

        /// <summary>
        ///   Gets the optimal frame from the loaded icon for the specified size.
        /// </summary>
        /// <param name="size">
        ///   The target size for the frame that is to be returned.
        /// </param>
        /// <returns>
        ///   The most optimal frame from the icon for the specified size.
        /// </returns>
        public async Task<IconFrame> GetOptimalFrameForSizeAsync(int size)
        {
            // A failed or cancelled response has no loaded image to ask, so the empty frame is
            // returned instead and this method never throws for a load failure.
            if (_imageLoadResponse.Successful)
            {
                // The frame choice is delegated to the loaded image, which may be a bitmap or a
                // vector that renders on demand; awaiting lets vector images render away from the
                // calling thread.
                CachedBitmapFrame optimalFrame =
                    await _imageLoadResponse.GetLoadedImage()
                        .GetOptimalFrameForSizeAsync(size);
                // The frame keeps a reference back to this icon, so callers can still reach the
                // URI and failure state from the frame alone.
                return new IconFrame(this, optimalFrame);
            }

            return new IconFrame(this, CachedBitmapFrame.Empty);
        }

        #endregion
    }
}

/*
 * Immutable result of an image load, created only through the static factories, in one of three
 * states: cancelled, decoded with an image, or failed with an exception.
 */
using System;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    public class ImageLoadResponse
    {
        #region Fields

        private readonly LoadedImage _image;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Cancelled state: RequestCancelled is true, and there is no image and no exception.
        /// </summary>
        private ImageLoadResponse(Uri requestUri)
        {
            RequestUri = requestUri;
            RequestCancelled = true;
            Successful = false;
        }

        /// <summary>
        /// Counts as successful even when image is null; GetLoadedImage then gives
        /// LoadedImage.Empty.
        /// </summary>
        private ImageLoadResponse(Uri requestUri, LoadedImage image)
        {
            RequestUri = requestUri;
            Successful = true;
            _image = image;
        }

        private ImageLoadResponse(Uri requestUri, Exception exception)
        {
            RequestUri = requestUri;
            Exception = exception;
            RequestCancelled = false;
            Successful = false;
        }

        #endregion Constructors

        #region Properties

        public Exception Exception { get; }

        public Boolean RequestCancelled { get; }

        public Uri RequestUri { get; }

        public Boolean Successful { get; }

        #endregion Properties

        #region Methods

        public static ImageLoadResponse Cancelled(Uri requestUri)
        {
            return new ImageLoadResponse(requestUri);
        }

        public static ImageLoadResponse Decoded(Uri requestUri, LoadedImage image)
        {
            return new ImageLoadResponse(requestUri, image);
        }

        public static ImageLoadResponse Failed(Uri requestUri, Exception exception)
        {
            return new ImageLoadResponse(requestUri, exception);
        }

        public static ImageLoadResponse Failed(Uri requestUri, String message)
        {
            // Wraps the message in a plain Exception.
            return new ImageLoadResponse(requestUri, new Exception(message));
        }

        public LoadedImage GetLoadedImage()
        {
            // Falls back to LoadedImage.Empty for failed, cancelled or image-less responses.
            return _image ?? LoadedImage.Empty;
        }

        #endregion Methods
    }
}

using System;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// An image load request that accepts only file URIs.
    /// </summary>
    public class FileImageLoadRequest : WebImageLoadRequest
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="FileImageLoadRequest"/> class.
        /// </summary>
        /// <param name="requestUri">
        /// The URI of the image to download.
        /// </param>
        /// <param name="decoder">
        /// The decoder to user when reading the source stream.
        /// </param>
        public FileImageLoadRequest(Uri requestUri, ImageDecoder decoder)
            : base(requestUri, decoder)
        {
            // Checked after the base constructor runs; any other scheme throws.
            if (!string.Equals(requestUri.Scheme, Uri.UriSchemeFile))
            {
                throw new ArgumentOutOfRangeException(nameof(requestUri));
            }
        }
        #endregion Constructors
    } // LORVIVIO.Editor.UI.Media.Imaging.FileImageLoadRequest {Class}
} // LORVIVIO.Editor.UI.Media.Imaging {Namespace}

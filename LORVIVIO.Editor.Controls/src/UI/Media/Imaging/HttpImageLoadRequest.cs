using System;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// An image load request that accepts only HTTP or HTTPS URIs.
    /// </summary>
    public class HttpImageLoadRequest : WebImageLoadRequest
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="HttpImageLoadRequest"/> class.
        /// </summary>
        /// <param name="requestUri">
        /// The URI of the image to download.
        /// </param>
        /// <param name="decoder">
        /// The decoder to user when reading the source stream.
        /// </param>
        public HttpImageLoadRequest(Uri requestUri, ImageDecoder decoder)
            : base(requestUri, decoder)
        {
            // Either scheme is accepted; anything else throws after the base constructor has run.
            if (!string.Equals(requestUri.Scheme, Uri.UriSchemeHttp) &&
                !string.Equals(requestUri.Scheme, Uri.UriSchemeHttps))
            {
                throw new ArgumentOutOfRangeException(nameof(requestUri));
            }
        }
        #endregion Constructors
    } // LORVIVIO.Editor.UI.Media.Imaging.HttpImageLoadRequest {Class}
} // LORVIVIO.Editor.UI.Media.Imaging {Namespace}

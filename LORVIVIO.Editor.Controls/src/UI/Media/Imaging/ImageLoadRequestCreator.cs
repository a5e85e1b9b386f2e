/*
 * Base for the factories ImageLoadRequest consults: CanLoadRequest says whether a factory handles
 * a URI, and Create builds the request with the chosen decoder.
 */
using System;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    public abstract class ImageLoadRequestCreator
    {
        #region Methods

        public abstract Boolean CanLoadRequest(Uri requestUri);

        public abstract ImageLoadRequest Create(Uri requestUri, ImageDecoder decoder);

        protected static Boolean HasScheme(Uri uri, String scheme)
        {
            return String.Equals(scheme, uri.Scheme, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Uri.Scheme throws on relative URIs, so this check comes before HasScheme.
        /// </summary>
        protected static Boolean IsAbsolute(Uri uri)
        {
            return uri.OriginalString != null && uri.IsAbsoluteUri;
        }

        #endregion Methods
    }
}

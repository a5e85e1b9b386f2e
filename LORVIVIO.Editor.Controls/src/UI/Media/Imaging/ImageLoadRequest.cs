/*
 * Chooses how an image URI is fetched and decoded, and represents that pending load. Create first
 * picks a decoder by the URI's lower-cased file extension, then a request creator by the URI's
 * form and scheme. Each comes from a static list searched front to back. Registered additions are
 * inserted at the front, so they win over earlier registrations and the built-ins. When no decoder
 * matches, or no creator accepts the URI, the returned request never loads and its
 * GetResponseAsync gives a failed response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Threading.Tasks;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    public abstract class ImageLoadRequest : IDisposable
    {
        /// <summary>
        /// Pairs a normalised extension, such as .png, with the decoder used for it.
        /// </summary>
        private readonly struct RegisteredImageDecoder
        {
            public RegisteredImageDecoder(String extension, ImageDecoder decoder)
            {
                Extension = extension;
                Decoder = decoder;
            }

            #region Properties

            public ImageDecoder Decoder { get; }

            public String Extension { get; }

            #endregion Properties
        }

        #region Private Classes

        /// <summary>
        /// Decoder given to the request made when no decoder matched; it throws
        /// NotSupportedException if it is ever called.
        /// </summary>
        private class FallbackImageDecoder : ImageDecoder
        {
            public override LoadedImage DecodeImage(MemoryStream stream, Int32 maximumSize)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// A request that never loads. GetResponseAsync completes at once with a failed response
        /// carrying the exception set by the constructor, and Cancel and Dispose do nothing.
        /// </summary>
        private class FallbackImageLoadRequest : ImageLoadRequest
        {
            #region Fields

            private readonly Exception _exception;

            #endregion Fields

            #region Constructors

            /// <summary>
            /// Used when the URI's extension has no registered decoder.
            /// </summary>
            public FallbackImageLoadRequest(Uri requestUri)
                : base(requestUri, FallbackDecoder)
            {
                _exception = new Exception("No decoder registered for URI.");
            }

            /// <summary>
            /// Used when a decoder matched but no creator accepted the URI.
            /// </summary>
            public FallbackImageLoadRequest(Uri requestUri, ImageDecoder decoder)
                : base(requestUri, decoder)
            {
                _exception = new Exception("No load request registered for URI.");
            }

            #endregion Constructors

            #region Methods

            public override void Cancel()
            {
            }

            public override void Dispose()
            {
            }

            public override Task<ImageLoadResponse> GetResponseAsync()
            {
                return Task.FromResult(ImageLoadResponse.Failed(RequestedUri, _exception));
            }

            #endregion Methods
        }

        /// <summary>
        /// Accepts every URI. GetCreator returns it only when no creator in the list does.
        /// </summary>
        private class FallbackRequestCreator : ImageLoadRequestCreator
        {
            public override Boolean CanLoadRequest(Uri requestUri)
            {
                return true;
            }

            /// <summary>
            /// Not an override: ImageLoadRequest.Create calls this directly when no decoder
            /// matched.
            /// </summary>
            public ImageLoadRequest Create(Uri requestUri)
            {
                return new FallbackImageLoadRequest(requestUri);
            }

            public override ImageLoadRequest Create(Uri requestUri, ImageDecoder decoder)
            {
                return new FallbackImageLoadRequest(requestUri, decoder);
            }
        }

        private class FileRequestCreator : ImageLoadRequestCreator
        {
            #region Methods

            /// <summary>
            /// Matches absolute file-scheme URIs only.
            /// </summary>
            public override Boolean CanLoadRequest(Uri requestUri)
            {
                return IsAbsolute(requestUri) && HasScheme(requestUri, Uri.UriSchemeFile);
            }

            public override ImageLoadRequest Create(Uri requestUri, ImageDecoder decoder)
            {
                return new FileImageLoadRequest(requestUri, decoder);
            }

            #endregion Methods
        }

        private class FtpRequestCreator : ImageLoadRequestCreator
        {
            #region Methods

            public override Boolean CanLoadRequest(Uri requestUri)
            {
                return IsAbsolute(requestUri) && HasScheme(requestUri, Uri.UriSchemeFtp);
            }

            public override ImageLoadRequest Create(Uri requestUri, ImageDecoder decoder)
            {
                return new FtpImageLoadRequest(requestUri, decoder);
            }

            #endregion Methods
        }

        private class HttpRequestCreator : ImageLoadRequestCreator
        {
            #region Methods

            public override Boolean CanLoadRequest(Uri requestUri)
            {
                return IsAbsolute(requestUri) && HasScheme(requestUri, Uri.UriSchemeHttp);
            }

            public override ImageLoadRequest Create(Uri requestUri, ImageDecoder decoder)
            {
                return new HttpImageLoadRequest(requestUri, decoder);
            }

            #endregion Methods
        }

        private class HttpsRequestCreator : ImageLoadRequestCreator
        {
            #region Methods

            public override Boolean CanLoadRequest(Uri requestUri)
            {
                return IsAbsolute(requestUri) && HasScheme(requestUri, Uri.UriSchemeHttps);
            }

            /// <summary>
            /// http and https both produce an HttpImageLoadRequest.
            /// </summary>
            public override ImageLoadRequest Create(Uri requestUri, ImageDecoder decoder)
            {
                return new HttpImageLoadRequest(requestUri, decoder);
            }

            #endregion Methods
        }

        private class PackRequestCreator : ImageLoadRequestCreator
        {
            #region Methods

            public override Boolean CanLoadRequest(Uri requestUri)
            {
                if (requestUri.OriginalString == null)
                {
                    return false;
                }

                return IsPackUri(requestUri);
            }

            public override ImageLoadRequest Create(Uri requestUri, ImageDecoder decoder)
            {
                return new PackImageLoadRequest(requestUri, decoder);
            }

            private static Boolean HasApplicationBase(Uri uri)
            {
                return String.Equals(PackUriHelper.GetPackageUri(uri).GetComponents(UriComponents.AbsoluteUri, UriFormat.UriEscaped), "application:///", StringComparison.OrdinalIgnoreCase);
            }

            private static Boolean HasPackScheme(Uri uri)
            {
                return HasScheme(uri, PackUriHelper.UriSchemePack);
            }

            private static Boolean IsAbsolutePackUri(Uri uri)
            {
                return HasPackScheme(uri) && HasApplicationBase(uri);
            }

            private static Boolean IsPackUri(Uri uri)
            {
                // Any relative URI counts as a pack URI and is accepted.
                if (!uri.IsAbsoluteUri)
                {
                    return true;
                }

                return IsAbsolutePackUri(uri);
            }

            #endregion Methods
        }

        #endregion Private Classes

        #region Fields

        /// <summary>
        /// Request creators, searched front to back; RegisterCreator inserts at index 0.
        /// </summary>
        private static readonly List<ImageLoadRequestCreator> Creators;
        /// <summary>
        /// Extension and decoder pairs, searched front to back. RegisterDecoder inserts at index 0,
        /// so a new registration overrides any earlier one for the same extension.
        /// </summary>
        private static readonly List<RegisteredImageDecoder> Decoders;

        private static readonly FallbackRequestCreator FallbackCreator;
        private static readonly ImageDecoder FallbackDecoder;
        /// <summary>
        /// Guards both lists.
        /// </summary>
        private static readonly Object SyncObject;

        #endregion Fields

        #region Constructors

        static ImageLoadRequest()
        {
            SyncObject = new Object();
            FallbackCreator = new FallbackRequestCreator();
            FallbackDecoder = new FallbackImageDecoder();
            Creators = new List<ImageLoadRequestCreator>
            {
                new FileRequestCreator(),
                new HttpsRequestCreator(),
                new HttpRequestCreator(),
                new FtpRequestCreator(),
                new PackRequestCreator()
            };
            // One native codec decoder instance serves every raster extension listed below.
            NativeCodecImageDecoder nativeCodecDecoder = new NativeCodecImageDecoder();
            Decoders = new List<RegisteredImageDecoder>
            {
                new RegisteredImageDecoder(".png", nativeCodecDecoder),
                new RegisteredImageDecoder(".svg", new SvgImageDecoder()),
                new RegisteredImageDecoder(".xaml", new XamlImageDecoder()),
                new RegisteredImageDecoder(".bmp", nativeCodecDecoder),
                new RegisteredImageDecoder(".gif", nativeCodecDecoder),
                new RegisteredImageDecoder(".ico", nativeCodecDecoder),
                new RegisteredImageDecoder(".jpeg", nativeCodecDecoder),
                new RegisteredImageDecoder(".tiff", nativeCodecDecoder),
                new RegisteredImageDecoder(".dds", nativeCodecDecoder),
                new RegisteredImageDecoder(".jpg", nativeCodecDecoder),
                new RegisteredImageDecoder(".jxr", nativeCodecDecoder),
                new RegisteredImageDecoder(".hdp", nativeCodecDecoder),
                new RegisteredImageDecoder(".wdp", nativeCodecDecoder),
            };
        }

        protected ImageLoadRequest(Uri requestUri, ImageDecoder decoder)
        {
            Decoder = decoder;
            // No size cap unless the caller sets one; IconLoader sets 192.
            MaximumSize = Int32.MaxValue;
            RequestedUri = requestUri;
        }

        #endregion Constructors

        #region Properties

        public Int32 MaximumSize { get; set; }

        public Uri RequestedUri { get; }

        protected ImageDecoder Decoder { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The decoder is looked up first, so a URI with an unregistered extension gets a failing
        /// request even when a creator would accept its scheme.
        /// </summary>
        public static ImageLoadRequest Create(Uri requestUri)
        {
            ImageDecoder decoder = GetDecoder(requestUri);
            if (decoder == null)
            {
                return FallbackCreator.Create(requestUri);
            }

            ImageLoadRequestCreator creator = GetCreator(requestUri);
            return creator.Create(requestUri, decoder);
        }

        public abstract void Cancel();

        public abstract void Dispose();

        public abstract Task<ImageLoadResponse> GetResponseAsync();

        /// <summary>
        /// True only for .svg and .xaml after lower-casing, so a path ending in Icon.SVG counts.
        /// </summary>
        public static Boolean IsVectorResource(Uri requestUri)
        {
            String extension = GetExtensionFromUri(requestUri);
            if (String.Equals(extension, ".svg", StringComparison.Ordinal))
            {
                return true;
            }

            if (String.Equals(extension, ".xaml", StringComparison.Ordinal))
            {
                return true;
            }

            return false;
        }

        public static void RegisterCreator(ImageLoadRequestCreator creator)
        {
            lock (SyncObject)
            {
                Creators.Insert(0, creator);
            }
        }

        public static void RegisterDecoder(String extension, ImageDecoder decoder)
        {
            // Adds a leading dot and lower-cases, so PNG becomes .png and matches the ordinal
            // comparison in GetDecoder.
            String normalizedExtension = NormalizeExtension(extension);
            lock (SyncObject)
            {
                Decoders.Insert(0, new RegisteredImageDecoder(normalizedExtension, decoder));
            }
        }

        private static ImageLoadRequestCreator GetCreator(Uri requestUri)
        {
            ImageLoadRequestCreator[] creators;
            lock (SyncObject)
            {
                // Copied under the lock so that the CanLoadRequest calls below run without holding
                // it.
                creators = Creators.ToArray();
            }

            foreach (ImageLoadRequestCreator creator in creators)
            {
                if (creator.CanLoadRequest(requestUri))
                {
                    return creator;
                }
            }

            return FallbackCreator;
        }

        private static ImageDecoder GetDecoder(Uri requestUri)
        {
            RegisteredImageDecoder[] decoders;
            lock (SyncObject)
            {
                decoders = Decoders.ToArray();
            }

            String extension = GetExtensionFromUri(requestUri);

            foreach (RegisteredImageDecoder registered in decoders)
            {
                // Ordinal match on lower-cased strings; the first entry for an extension wins.
                if (String.Equals(extension, registered.Extension, StringComparison.Ordinal))
                {
                    return registered.Decoder;
                }
            }

            // null here makes Create return the fallback request.
            return null;
        }

        private static String GetExtensionFromUri(Uri requestUri)
        {
            if (requestUri.IsAbsoluteUri)
            {
                // UriBuilder.Path excludes the query and fragment, so a URI whose path ends in
                // Save.SVG gives .svg whatever follows the path.
                UriBuilder builder = new UriBuilder(requestUri);
                // A null extension becomes a lone dot.
                return Path.GetExtension(builder.Path)?.ToLowerInvariant() ?? ".";
            }

            // Relative URIs keep everything from the last dot on, so Images/Open.PNG gives .png.
            // With no dot, the whole string is lower-cased and returned.
            String uri = requestUri.OriginalString;
            Int32 index = uri.LastIndexOf('.');
            if (index >= 0 && index < uri.Length)
            {
                uri = uri.Substring(index);
            }

            return uri.ToLowerInvariant();
        }

        private static String NormalizeExtension(String extension)
        {
            if (!extension.StartsWith("."))
            {
                extension = extension.Insert(0, ".");
            }

            return extension.ToLowerInvariant();
        }

        #endregion Methods
    }
}

/*
 * Downloads an image through a WebRequest and hands the bytes to the request's decoder.
 * GetResponseAsync reads the response body in 1 KB chunks into a memory stream, checking the
 * cancellation token before reading and after each chunk. It then rewinds the stream and decodes
 * it within MaximumSize. Cancel both flags the token and aborts the web request. An abort that
 * interrupts the network call surfaces as a WebException with status RequestCanceled, which is
 * reported as a cancelled response rather than a failure.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// Represents a request to load an image from the web.
    /// </summary>
    public abstract class WebImageLoadRequest : ImageLoadRequest
    {
        #region Fields
        /// <summary>
        /// A private field used for the <see cref="CancellationTokenSource"/> property.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// The web request what will be used to fetch the image data.
        /// </summary>
        private readonly WebRequest _webRequest;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="WebImageLoadRequest"/> class.
        /// </summary>
        /// <param name="requestUri">
        /// The Uri of the image to load.
        /// </param>
        /// <param name="decoder">
        /// The application defined image decoder to use.
        /// </param>
        internal WebImageLoadRequest(Uri requestUri, ImageDecoder decoder)
            : base(requestUri, decoder)
        {
            this._cancellationTokenSource = new CancellationTokenSource();
            // The request is created once per instance, so each instance serves a single download.
            this._webRequest = WebRequest.Create(requestUri);
            this._webRequest.Timeout = 10000; // 10 seconds
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets a value indicating whether this request has been cancelled.
        /// </summary>
        private bool IsCancelled
        {
            get { return this.Token.IsCancellationRequested; }
        }

        /// <summary>
        /// Gets the cancellation token for this request.
        /// </summary>
        private CancellationToken Token
        {
            get { return this._cancellationTokenSource.Token; }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Cancels this image load request.
        /// </summary>
        public override void Cancel()
        {
            this._cancellationTokenSource.Cancel();
            // Cancelling the token alone would be noticed only between reads; Abort also breaks
            // off a network call that is still pending.
            this._webRequest.Abort();
        }

        /// <summary>
        /// Disposes of all the resources owned by this object.
        /// </summary>
        public override void Dispose()
        {
            // Only the token source is released here; the response and streams are disposed by the
            // using blocks in GetResponseAsync.
            this._cancellationTokenSource.Dispose();
        }

        /// <summary>
        /// Gets the image load response for this request as an awaitable asynchronous task.
        /// </summary>
        /// <returns>
        /// The image load response for this request.
        /// </returns>
        public override async Task<ImageLoadResponse> GetResponseAsync()
        {
            try
            {
                using (WebResponse response = await this._webRequest.GetResponseAsync())
                {
                    if (IsCancelled) return ImageLoadResponse.Cancelled(RequestedUri);
                    // ContentLength is -1 when the server sends no length, so such responses are
                    // reported as failed, just like empty ones.
                    if (response.ContentLength <= 0)
                    {
                        return ImageLoadResponse.Failed(RequestedUri, "No data at requested URI.");
                    }

                    if (IsCancelled) return ImageLoadResponse.Cancelled(RequestedUri);

                    // Since we know how many bytes this image is, we can initialize the memory stream's length up-front.
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        memoryStream.SetLength(response.ContentLength);
                        using (Stream responseStream = response.GetResponseStream())
                        {
                            byte[] buf = new byte[1024];
                            int total = 0, read;
                            do
                            {
                                // ReadAsync returns 0 at the end of the stream; that final pass
                                // writes zero bytes and ends the loop. Cancellation is checked
                                // after every chunk, so a cancelled download stops within one
                                // 1024-byte read.
                                read = await responseStream.ReadAsync(buf, 0, buf.Length);
                                memoryStream.Write(buf, 0, read);
                                total += read;
                                if (IsCancelled) return ImageLoadResponse.Cancelled(RequestedUri);
                            }
                            while (read > 0);
                            
                            // Rewinds because the writes left the position at the end of the data,
                            // so the decoder sees the data from its first byte.
                            memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
                            LoadedImage loadedImage = Decoder.DecodeImage(memoryStream, MaximumSize);
                            return ImageLoadResponse.Decoded(RequestedUri, loadedImage);
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                // Exceptions of any other type are not caught and fault the returned task.
                if (ex.Status == WebExceptionStatus.RequestCanceled)
                {
                    return ImageLoadResponse.Cancelled(RequestedUri);
                }
                // Any other web failure, such as a timeout or an HTTP error status, is returned as
                // a failed response that carries the exception.
                return ImageLoadResponse.Failed(RequestedUri, ex);
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Media.Imaging.WebImageLoadRequest {Class}
} // LORVIVIO.Editor.UI.Media.Imaging {Namespace}

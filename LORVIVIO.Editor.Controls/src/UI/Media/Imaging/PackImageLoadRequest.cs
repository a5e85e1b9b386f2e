using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Resources;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// Loads an image from the application's pack resources, reading it fully into memory before
    /// handing it to the decoder.
    /// </summary>
    public class PackImageLoadRequest : ImageLoadRequest
    {
        /// <summary>
        ///   A value indicating whether this request has been cancelled.
        /// </summary>
        private bool _isCancelled;

        public PackImageLoadRequest(
            Uri requestUri,
            ImageDecoder decoder)
            : base(requestUri, decoder)
        {
        }

        public override void Cancel()
        {
            // Only a flag is set; an in-flight read notices it after its next block.
            _isCancelled = true;
        }

        public override void Dispose()
        {
        }

        public override async Task<ImageLoadResponse> GetResponseAsync()
        {
            try
            {
                // Checking before opening the resource avoids any IO for a request cancelled
                // early.
                if (_isCancelled)
                {
                    return ImageLoadResponse.Cancelled(RequestedUri);
                }

                // Only IO failures are turned into a failed response; other exceptions from
                // opening or decoding propagate to the caller.
                StreamResourceInfo resource = Application.GetResourceStream(RequestedUri);
                return await GetResponseAsync(resource.Stream);
            }
            catch (IOException ex)
            {
                return ImageLoadResponse.Failed(RequestedUri, ex);
            }
        }

        /// <summary>
        ///   Gets an <see cref="ImageLoadResponse" /> instance based on the specified stream.
        /// </summary>
        /// <param name="stream">
        ///   The stream that points to the image data in the application's pack.
        /// </param>
        /// <returns>
        ///   An <see cref="ImageLoadResponse" /> instance containing the response from attempting
        ///   to load an image.
        /// </returns>
        private async Task<ImageLoadResponse> GetResponseAsync(Stream stream)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Presizing to the source length reserves the buffer in one allocation; the writes
                // that follow fill it from the start.
                memoryStream.SetLength(stream.Length);

                const int blockSize = 1024;
                byte[] buffer = new byte[blockSize];
                int total = 0;
                int cur;
                do
                {
                    // Reading in 1024-byte blocks lets cancellation be checked between blocks; a
                    // read of zero marks the end of the stream.
                    cur = await stream.ReadAsync(buffer, 0, buffer.Length);
                    memoryStream.Write(buffer, 0, cur);
                    total += cur;

                    if (_isCancelled)
                    {
                        return ImageLoadResponse.Cancelled(RequestedUri);
                    }
                } while (cur > 0);

                // The decoder reads from the current position, so the stream is rewound after
                // writing.
                memoryStream.Seek(0, SeekOrigin.Begin);
                // Decoding happens inside the using block; the decoder must finish with the memory
                // stream before it is disposed.
                LoadedImage decodedImage = Decoder.DecodeImage(memoryStream, MaximumSize);
                return ImageLoadResponse.Decoded(RequestedUri, decodedImage);
            }
        }
    }
}

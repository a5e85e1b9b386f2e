using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    /// Decodes bitmap data with the WPF codecs, turning every frame of the source into a cached
    /// frame capped at the maximum size.
    /// </summary>
    public class NativeCodecImageDecoder : ImageDecoder
    {
        #region Constructors

        public NativeCodecImageDecoder()
        {
        }

        #endregion
        public override LoadedImage DecodeImage(MemoryStream stream, int maximumSize)
        {
            // All frames in the stream are kept, so a multi-frame file (such as one holding
            // several icon sizes) can later be matched against each requested size.
            CachedBitmapFrame[] frames = CreateFramesFromDecoder(Decode(stream), maximumSize);
            return new Image(frames);
        }

        internal static CachedBitmapFrame[] CreateFramesFromImageSource(
            ImageSource source,
            int maximumSize)
        {
            // A frame that still has its decoder exposes its siblings, so all of them are taken
            // rather than only this one.
            if (source is System.Windows.Media.Imaging.BitmapFrame frame)
            {
                BitmapDecoder decoder = frame.Decoder;
                if (decoder != null)
                {
                    return CreateFramesFromDecoder(decoder, maximumSize);
                }
            }
            else if (source is BitmapSource bitmapSource)
            {
                // A plain bitmap source has only the one frame, which is wrapped alone.
                return new CachedBitmapFrame[]
                {
                    new CachedBitmapFrame(bitmapSource, maximumSize)
                };
            }

            // This is a failure
            return Array.Empty<CachedBitmapFrame>();
        }
        
        /// <summary>
        /// An unsupported source yields an image with no frames, which later answers every size
        /// with the empty frame.
        /// </summary>
        internal static LoadedImage CreateFromImageSource(ImageSource source, int maximumSize)
        {
            return new Image(CreateFramesFromImageSource(source, maximumSize));
        }

        private static CachedBitmapFrame[] CreateFramesFromDecoder(
            BitmapDecoder decoder,
            int maximumSize)
        {
            // The array is sized from the frame count up front, so each index maps one to one onto
            // the decoder's frames.
            CachedBitmapFrame[] frames = new CachedBitmapFrame[decoder.Frames.Count];

            for (int i = 0; i < decoder.Frames.Count; i++)
            {
                frames[i] = new CachedBitmapFrame(decoder.Frames[i], maximumSize);
            }

            return frames;
        }

        private static BitmapDecoder Decode(MemoryStream stream)
        {
            // With no caching option the decoder reads pixels lazily from the stream, so the
            // stream has to stay readable while the frames are used.
            return BitmapDecoder.Create(
                stream,
                BitmapCreateOptions.None,
                BitmapCacheOption.None);
        }

        #region Image Class

        /// <summary>
        ///   Represents a loaded image loaded using the native codecs. This class cannot be
        ///   inherited.
        /// </summary>
        private class Image : LoadedImage
        {
            #region Fields

            /// <summary>
            ///   The decoded frames that make up this image.
            /// </summary>
            private readonly CachedBitmapFrame[] _frames;

            #endregion

            #region Constructors
            
            public Image(CachedBitmapFrame frame)
            {
                this._frames = new CachedBitmapFrame[] { frame };
            }

            public Image(CachedBitmapFrame[] frames)
            {
                this._frames = frames;
            }
            #endregion
            #region Properties

            /// <summary>
            ///   Gets a value specifying the type of image.
            /// </summary>
            public override ImageType Type => ImageType.Bitmap;

            #endregion

            #region Methods

            /// <summary>
            ///   Tries to get the most optimal image from the internal collection of images to match
            ///   the specified size.
            /// </summary>
            /// <param name="size">
            ///   The target size for the image that this method will return.
            /// </param>
            /// <returns>
            ///   The most optimal image to use to a size of <paramref name="size" />.
            /// </returns>
            public override CachedBitmapFrame GetOptimalFrameForSize(int size)
            {
                return GetOptimalFrameForSizeCore(size);
            }

            /// <summary>
            ///   Asynchronously gets the most optimal image from the internal collection of images
            ///   to match the specified size.
            /// </summary>
            /// <param name="size">
            ///   The target size for the image that this method will return.
            /// </param>
            /// <returns>
            ///   The most optimal image to use to a size of <paramref name="size" />.
            /// </returns>
            public override System.Threading.Tasks.Task<CachedBitmapFrame> GetOptimalFrameForSizeAsync(
                int size)
            {
                // The work is synchronous; the result is wrapped in a completed task to satisfy
                // the async contract.
                return System.Threading.Tasks.Task.FromResult(
                    GetOptimalFrameForSizeCore(size));
            }

            /// <summary>
            ///   Gets the optimal frame for the specified size.
            /// </summary>
            /// <param name="size">
            ///   The target size for the image.
            /// </param>
            /// <returns>
            ///   The most optimal frame to have a size of <paramref name="size" />.
            /// </returns>
            private CachedBitmapFrame GetOptimalFrameForSizeCore(int size)
            {
                // Without this check the selection would return null for an empty array, and
                // callers expect the empty frame instead.
                if (this._frames.Length == 0)
                {
                    return CachedBitmapFrame.Empty;
                }

                // Frames are measured by their longer side and none counts as a vector, so the
                // choice is purely by size. For example, frames of 16, 32 and 48 with a request
                // for 24 give the 32 frame.
                return this._frames.GetOptimalForSize(
                    size,
                    f => Math.Max(f.Width, f.Height),
                    f => false);
            }

            #endregion
        }

        #endregion
    }
}

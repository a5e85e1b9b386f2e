using System.Threading.Tasks;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Media.Imaging
{
    /// <summary>
    ///   Represents an image loaded from an arbitrary source.
    /// </summary>
    public abstract class LoadedImage
    {
        /// <summary>
        ///   Gets a <see cref="LoadedImage" /> object representing an empty image.
        ///   This field is read-only.
        /// </summary>
        public static readonly LoadedImage Empty = new EmptyImage();

        /// <summary>
        ///   Gets a value specifying the type of image.
        /// </summary>
        public abstract ImageType Type { get; }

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
        public abstract CachedBitmapFrame GetOptimalFrameForSize(int size);

        /// <summary>
        ///   Asynchronously gets the most optimal image from the internal collection of images to
        ///   match the specified size.
        /// </summary>
        /// <param name="size">
        ///   The target size for the image that this method will return.
        /// </param>
        /// <returns>
        ///   The most optimal image to use to a size of <paramref name="size" />.
        /// </returns>
        public abstract Task<CachedBitmapFrame> GetOptimalFrameForSizeAsync(int size);

        /// <summary>
        ///   Creates a new <see cref="LoadedImage" /> object from the specified
        ///   <see cref="ImageSource" />.
        /// </summary>
        /// <param name="source">
        ///   The image source whose set of frames are to be loaded.
        /// </param>
        /// <param name="maximumSize">
        ///   The size of the largest allowed frame. Frames whose size is greater than this size
        ///   will be resized to this given size; they will not be removed. Specify zero to stop
        ///   this behaviour.
        /// </param>
        /// <returns>
        ///   The newly created <see cref="LoadedImage" /> object.
        /// </returns>
        public static LoadedImage Create(ImageSource source, int maximumSize)
        {
            // Bitmap sources are always decoded through the native codec path, so the result's
            // type is always a bitmap image.
            return NativeCodecImageDecoder.CreateFromImageSource(source, maximumSize);
        }

        #region EmptyImage Class

        /// <summary>
        ///   Represents an empty image. This class cannot be inherited.
        /// </summary>
        private class EmptyImage : LoadedImage
        {
            /// <summary>
            ///   Represents a completed task containing an empty bitmap frame.
            /// </summary>
            private static readonly Task<CachedBitmapFrame> _completedFrame;

            /// <summary>
            ///   Initialises static members of the <see cref="EmptyImage" /> instance.
            /// </summary>
            static EmptyImage()
            {
                // One completed task is built once and shared, so repeated async requests for an
                // empty image allocate nothing.
                _completedFrame = Task.FromResult(CachedBitmapFrame.Empty);
            }

            /// <summary>
            ///   Gets a value specifying the type of image.
            /// </summary>
            public override ImageType Type => ImageType.Bitmap;

            /// <summary>
            ///   Gets an empty image.
            /// </summary>
            /// <returns>
            ///   The single empty image.
            /// </returns>
            public override CachedBitmapFrame GetOptimalFrameForSize(int size)
            {
                // The size is ignored; every request yields the same empty frame.
                return CachedBitmapFrame.Empty;
            }

            /// <summary>
            ///   Gets an empty image.
            /// </summary>
            /// <returns>
            ///   The single empty image.
            /// </returns>
            public override Task<CachedBitmapFrame> GetOptimalFrameForSizeAsync(int size)
            {
                // The shared completed task is returned, so awaiting it finishes synchronously.
                return _completedFrame;
            }
        }

        #endregion
    }
}

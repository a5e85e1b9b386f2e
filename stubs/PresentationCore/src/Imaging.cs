// Stand-in for WPF's System.Windows.Media.Imaging bitmap classes (PresentationCore): the types the tracker
// client's users and maps hold for their images. Decoding and encoding images is WPF's and is not here.
namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// A bitmap image source.
    /// </summary>
    public abstract class BitmapSource
    {
    }

    /// <summary>
    /// A bitmap loaded from a stream or an address.
    /// </summary>
    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        /// <summary>
        /// A bitmap to be loaded from the address; the address is kept, the image is not decoded here.
        /// </summary>
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// A frame of an encoded image, made from a bitmap source.
    /// </summary>
    public sealed class BitmapFrame : BitmapSource
    {
        public BitmapSource Source { get; private set; }

        public static BitmapFrame Create(BitmapSource source)
        {
            return (new BitmapFrame() { Source = source });
        }
    }

    /// <summary>
    /// JPEG encoder: takes its frames; encoding them is WPF's, so Save throws NotSupportedException here.
    /// </summary>
    public sealed class JpegBitmapEncoder
    {
        public System.Collections.Generic.IList<BitmapFrame> Frames { get; } = new System.Collections.Generic.List<BitmapFrame>();

        public void Save(System.IO.Stream stream)
        {
            throw new NotSupportedException("JPEG encoding needs WPF, which this platform does not have.");
        }
    }
}

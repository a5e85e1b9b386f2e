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
    }
}

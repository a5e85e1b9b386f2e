/*
 * Reduces an icon frame array to one frame by returning its first element, so an empty array
 * throws IndexOutOfRangeException.
 */
namespace LORVIVIO.Editor.UI.Media.Imaging
{
    public static class IconFrameCompiler
    {
        public static IconFrame Compile(this IconFrame[] frames)
        {
            return frames[0];
        }
    }
}

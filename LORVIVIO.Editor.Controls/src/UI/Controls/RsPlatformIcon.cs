using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Presents a platform supported by this application as an icon.
    /// </summary>
    public class RsPlatformIcon : RsSetIcon<PlatformIcon>
    {
    }
} 

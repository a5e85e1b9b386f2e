using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Media.Imaging;
using System.ComponentModel;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents an icon element that can show icons in the current studio theme.
    /// </summary>
    public class RsStudioIcon : RsSetIcon<StudioIcon>
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="RsStudioIcon"/> class.
        /// </summary>
        public RsStudioIcon()
        {
        }
    }
}

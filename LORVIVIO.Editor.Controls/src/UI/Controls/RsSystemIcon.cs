using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents an icon element that can show icons from the systems icon provider.
    /// </summary>
    public class RsSystemIcon : RsSetIcon<SystemIcon>
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="RsSystemIcon"/> class.
        /// </summary>
        public RsSystemIcon()
        {
        }
    }
}

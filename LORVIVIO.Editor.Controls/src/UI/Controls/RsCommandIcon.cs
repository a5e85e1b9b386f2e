using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents an icon element that can show icons from the command icon set.
    /// </summary>
    public class RsCommandIcon : RsSetIcon<CommandIcon>
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="RsCommandIcon"/> class.
        /// </summary>
        public RsCommandIcon()
        {
        }
    }
}

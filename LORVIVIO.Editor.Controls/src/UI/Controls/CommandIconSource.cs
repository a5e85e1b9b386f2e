using LORVIVIO.Editor.UI.Controls.Primitives;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents the <see cref="LORVIVIO.Editor.UI.Controls.Primitives.IconSource"/>
    /// that provides an <see cref="LORVIVIO.Editor.UI.Media.Imaging.CommandIcon"/> that is to
    /// be used.
    /// </summary>
    public class CommandIconSource : SetIconSource<Media.Imaging.CommandIcon>
    {
        /// <summary>
        /// Initialises a new instance of the
        /// <see cref="LORVIVIO.Editor.UI.Controls.CommandIconSource"/> class.
        /// </summary>
        public CommandIconSource()
        {
        }

        /// <summary>
        /// Initialises a new instance of the
        /// <see cref="LORVIVIO.Editor.UI.Controls.CommandIconSource"/> class
        /// using the specified value.
        /// </summary>
        /// <param name="value">
        /// The value with which to set.
        /// </param>
        public CommandIconSource(Media.Imaging.CommandIcon value)
            : base(value)
        {
        }
    }
}

using System.Windows.Input;
using LORVIVIO.Editor.Imaging;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Represents a mechanism for constructing an executable item instance with optional
    /// properties.
    /// </summary>
    public class ExecutableItemData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutableItemData"/> class.
        /// </summary>
        public ExecutableItemData()
        {
        }

        /// <summary>
        /// Gets or sets the command this menu item will execute.
        /// </summary>
        public ICommand Command { get; set; }

        /// <summary>
        /// Gets or sets the parameter associated with the command.
        /// </summary>
        public object CommandParameter { get; set; }

        /// <summary>
        /// Gets or sets the icon that represents the container.
        /// </summary>
        public ImageMoniker? Icon { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this item starts a new group.
        /// </summary>
        public bool StartsGroup { get; set; }

        /// <summary>
        /// Gets or sets the displayed text for this menu item.
        /// </summary>
        public string Text { get; set; }
    }
}

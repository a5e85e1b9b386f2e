using System.Windows.Input;
using LORVIVIO.Editor.Imaging;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Represents a mechanism for constructing a <see cref="ContainerExecutableItem"/>
    /// instance with optional properties.
    /// </summary>
    public class PrioritizedExecutableItemData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PrioritizedExecutableItemData"/> class.
        /// </summary>
        public PrioritizedExecutableItemData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrioritizedExecutableItemData"/> class.
        /// </summary>
        /// <param name="priority">
        /// The priority of the menu item.
        /// </param>
        /// <param name="data">
        /// The non-prioritized data to copy the values from.
        /// </param>
        public PrioritizedExecutableItemData(ushort priority, ExecutableItemData data)
        {
            // data must not be null; every value except the priority is taken from it as is.
            Command = data.Command;
            CommandParameter = data.CommandParameter;
            Icon = data.Icon;
            // The priority comes from the caller, which is how builders insert their running
            // counter; ushort.MaxValue keeps that counter at MaxValue after the add.
            Priority = priority;
            StartsGroup = data.StartsGroup;
            // Text must not be null by the time the item is added, since building the container
            // item calls Replace on it.
            Text = data.Text;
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
        /// Gets or sets the priority of the item.
        /// </summary>
        public ushort Priority { get; set; }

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

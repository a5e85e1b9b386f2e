namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Represents a container for tool bar items.
    /// </summary>
    public class ToolBarContainer : CommandContainer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolBarContainer"/> class.
        /// </summary>
        protected ToolBarContainer()
            : base()
        {
        }

        /// <summary>
        /// Adds a tool bar to the container.
        /// </summary>
        /// <param name="data">
        /// The block of information that represents the container tool bar.
        /// </param>
        /// <returns>
        /// The created container tool bar.
        /// </returns>
        public ContainerToolBar Add(ToolBarItemData data)
        {
            // A tool bar whose name matches an existing one case-insensitively returns that one,
            // and the new band values are ignored.
            return FindOrAdd(RootLocation, new ContainerToolBar(data));
        }

        /// <summary>
        /// Adds an executable item to the container.
        /// </summary>
        /// <param name="location">
        /// The location to add the executable item to.
        /// </param>
        /// <param name="data">
        /// The block of information that represents the executable item.
        /// </param>
        public void Add(ContainerLocation location, PrioritizedExecutableItemData data)
        {
            // Duplicate command and parameter pairs keep the first item.
            FindOrAdd(location, new ContainerExecutableItem(data));
        }
    }
}

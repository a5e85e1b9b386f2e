namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Represents a container for menu items.
    /// </summary>
    public class MenuContainer : CommandContainer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MenuContainer"/> class.
        /// </summary>
        protected MenuContainer()
            : base()
        {
        }

        /// <summary>
        /// Adds a menu item to the container.
        /// </summary>
        /// <param name="data">
        /// The block of information that represents the container menu.
        /// </param>
        /// <returns>
        /// The created container menu.
        /// </returns>
        public ContainerSubMenu Add(MenuItemData data)
        {
            // A new sub menu is built on every call, but when one with the same text already sits
            // at the root, that one is returned and the new one is dropped.
            return FindOrAdd(RootLocation, new ContainerSubMenu(data));
        }

        /// <summary>
        /// Adds a menu item to the container.
        /// </summary>
        /// <param name="location">
        /// The location to add the item to.
        /// </param>
        /// <param name="data">
        /// The block of information that represents the container menu.
        /// </param>
        /// <returns>
        /// The created container menu.
        /// </returns>
        public ContainerSubMenu Add(ContainerLocation location, MenuItemData data)
        {
            // Merging only happens within the given location; the same text under two parents
            // gives two sub menus.
            return FindOrAdd(location, new ContainerSubMenu(data));
        }

        /// <summary>
        /// Adds an executable item to the container.
        /// </summary>
        /// <param name="location">
        /// The location to add the item to.
        /// </param>
        /// <param name="data">
        /// The block of information that represents the executable item.
        /// </param>
        public void Add(ContainerLocation location, PrioritizedExecutableItemData data)
        {
            // A second item with the same command and parameter is dropped, so its text, icon and
            // priority never take effect and the first one's stay.
            FindOrAdd(location, new ContainerExecutableItem(data));
        }

        /// <summary>
        /// Removes a menu item from the container.
        /// </summary>
        /// <param name="id">
        /// The identifier associated with the menu item to remove.
        /// </param>
        public void Remove(MenuItemIdentifier id)
        {
            // Text keys match only sub menus at the root.
            Remove(RootLocation, CommandContainerItemKey.Create(id));
        }

        /// <summary>
        /// Removes a menu item from the container.
        /// </summary>
        /// <param name="location">
        /// The location to remove the item from.
        /// </param>
        /// <param name="id">
        /// The identifier associated with the menu item to remove.
        /// </param>
        public void Remove(ContainerLocation location, MenuItemIdentifier id)
        {
            Remove(location, CommandContainerItemKey.Create(id));
        }

        /// <summary>
        /// Removes a menu item from the container.
        /// </summary>
        /// <param name="location">
        /// The location to remove the item from.
        /// </param>
        /// <param name="id">
        /// The identifier associated with the menu item to remove.
        /// </param>
        public void Remove(ContainerLocation location, ExecutableItemIdentifier id)
        {
            Remove(location, CommandContainerItemKey.Create(id));
        }
    }
}

using System.Windows.Controls;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// When implemented, represents an object that contains a menu container.
    /// </summary>
    public interface IHasMenuContainer
    {
        #region Properties

        /// <summary>
        /// Gets the root menu container location that is associated with this <see cref="IHasMenuContainer"/>.
        /// </summary>
        /// <remarks>
        /// No menu item can this instance or any derived class of this instance are allowed to be added
        /// to this root location.
        /// </remarks>
        ContainerLocation RootLocation { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Adds a new top-level menu with the specified data defined in the parameters.
        /// </summary>
        /// <param name="data">
        /// The data the top-level menu will have.
        /// </param>
        /// <returns>
        /// The top-level menu that has been created with on its <see cref="ContainerSubMenu.HeaderData"/> object.
        /// </returns>
        ContainerSubMenu Add(MenuItemData data);

        /// <summary>
        /// Adds a new menu item to the specified menu item as the last item.
        /// </summary>
        /// <param name="menu">
        /// The menu item to add the new menu item to; this menu will be the parent of the new item.
        /// </param>
        /// <param name="data">
        /// The data this menu item will have.
        /// </param>
        /// <returns>
        /// The newly created menu item that has been added to this instance.
        /// </returns>
        ContainerSubMenu Add(ContainerSubMenu menu, MenuItemData data);

        /// <summary>
        /// Adds a new executable item to the specified menu item as the last item.
        /// </summary>
        /// <param name="menu">
        /// The menu item to add the new executable item to; this menu will be the parent of the
        /// new item.
        /// </param>
        /// <param name="data">
        /// The data this executable item will have.
        /// </param>
        void Add(ContainerSubMenu menu, PrioritizedExecutableItemData data);

        /// <summary>
        /// Removes a top-level menu from this instance, that matched the specified ID.
        /// </summary>
        /// <param name="id">
        /// The ID of the menu that should be removed.
        /// </param>
        void Remove(MenuItemIdentifier id);

        /// <summary>
        /// Removes an item from the specified parent menu item that matches the specified ID.
        /// </summary>
        /// <param name="menu">
        /// The parent menu to remove the item from.
        /// </param>
        /// <param name="id">
        /// The ID of the item that should be removed.
        /// </param>
        void Remove(ContainerSubMenu menu, MenuItemIdentifier id);

        /// <summary>
        /// Removes an item from the specified parent menu item that matches the specified ID.
        /// </summary>
        /// <param name="menu">
        /// The parent menu to remove the item from.
        /// </param>
        /// <param name="id">
        /// The ID of the item that should be removed.
        /// </param>
        void Remove(ContainerSubMenu menu, ExecutableItemIdentifier id);
        #endregion
    } // LORVIVIO.Editor.UI.Input.IHasMenuContainer {Interface}
} // LORVIVIO.Editor.UI.Input

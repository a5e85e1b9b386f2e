using System;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Represents a menu builder that has a root.
    /// </summary>
    /// <remarks>
    /// This is a base class for all menus so it would match behaviours.
    /// </remarks>
    public class RootMenuBuilder : MenuBuilder
    {
        /// <summary>
        /// The block of information that represents the menu.
        /// </summary>
        private readonly MenuItemData _data;

        /// <summary>
        /// The sub menu that represents this menu.
        /// </summary>
        private ContainerSubMenu _menu;

        /// <summary>
        /// Initializes a new instance of the <see cref="RootMenuBuilder"/> class.
        /// </summary>
        /// <param name="container">
        /// The container that contains the menu this builder works on.
        /// </param>
        /// <param name="data">
        /// The block of information that represents the menu.
        /// </param>
        public RootMenuBuilder(IHasMenuContainer container, MenuItemData data)
            : base(container)
        {
            // The top-level menu is not created here; it is added on first use, so a builder that
            // is never used adds no empty menu.
            _data = data;
        }

        /// <summary>
        /// Gets the id of the currently add sub menu.
        /// </summary>
        public Guid SubMenuId => _menu?.Id ?? Guid.Empty;

        /// <summary>
        /// Adds a sub menu item to the container.
        /// </summary>
        /// <param name="container">
        /// The container to be added to.
        /// </param>
        /// <param name="data">
        /// The block of information that represents the new sub menu.
        /// </param>
        /// <returns>
        /// A new menu builder that will add items into the new sub menu.
        /// </returns>
        protected override ContainerSubMenu Add(IHasMenuContainer container, MenuItemData data)
        {
            // The top-level menu must exist before adding, since _menu is null until then.
            EnsureMenuHasBeenAddedToContainer(container);
            return container.Add(_menu, data);
        }

        /// <summary>
        /// Adds an item to the container.
        /// </summary>
        /// <param name="container">
        /// The container to be added to.
        /// </param>
        /// <param name="data">
        /// The block of information that represents the new item.
        /// </param>
        protected override void Add(IHasMenuContainer container, PrioritizedExecutableItemData data)
        {
            EnsureMenuHasBeenAddedToContainer(container);
            container.Add(_menu, data);
        }

        /// <summary>
        /// Removes a given menu item.
        /// </summary>
        /// <param name="container">
        /// The container to remove the data for.
        /// </param>
        /// <param name="id">
        /// The identifier that would have been used to constructed the menu item.
        /// </param>
        protected override void Remove(IHasMenuContainer container, MenuItemIdentifier id)
        {
            // Removal also creates the top-level menu when it is missing, so calling Remove first
            // leaves an empty menu in the container.
            EnsureMenuHasBeenAddedToContainer(container);
            container.Remove(_menu, id);
        }

        /// <summary>
        /// Removes a given menu item.
        /// </summary>
        /// <param name="container">
        /// The container to remove the data for.
        /// </param>
        /// <param name="id">
        /// The identifier that would have been used to constructed the menu item.
        /// </param>
        protected override void Remove(IHasMenuContainer container, ExecutableItemIdentifier id)
        {
            EnsureMenuHasBeenAddedToContainer(container);
            container.Remove(_menu, id);
        }

        /// <summary>
        /// Inserts a sub menu into the container if it hasn't already been added.
        /// </summary>
        /// <param name="container">
        /// The container that the sub menu could be added to.
        /// </param>
        private void EnsureMenuHasBeenAddedToContainer(IHasMenuContainer container)
        {
            if (_menu != null)
            {
                return;
            }

            // An existing root menu with the same text is reused, so two builders for the same
            // menu text share one menu; from here on SubMenuId reports its Id instead of
            // Guid.Empty.
            _menu = container.Add(_data);
        }
    }
}

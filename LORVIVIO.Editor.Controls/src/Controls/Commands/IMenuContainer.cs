namespace LORVIVIO.Editor.Controls.Commands
{
    /// <summary>
    /// Represents a menu ordered collection of items that can be used for custom access.
    /// </summary>
    public interface IMenuContainer
    {
        /// <summary>
        /// Adds a menu to this container.
        /// </summary>
        /// <param name="data">
        /// The data representing the menu to add.
        /// </param>
        /// <returns>
        /// The container menu that was added to this container.
        /// </returns>
        ContainerMenu Add(MenuItemData data);

        /// <summary>
        /// Adds a sub menu to an existing menu in this container.
        /// </summary>
        /// <param name="menu">
        /// The parent menu to add the sub menu to.
        /// </param>
        /// <param name="data">
        /// The data representing the sub menu to add.
        /// </param>
        /// <returns>
        /// The container menu that was added to this container.
        /// </returns>
        ContainerMenu Add(ContainerMenu menu, MenuItemData data);

        /// <summary>
        /// Adds a executable item within a menu to this container.
        /// </summary>
        /// <param name="menu">
        /// The menu to add the executable item to.
        /// </param>
        /// <param name="data">
        /// The executable item to add to the specified menu.
        /// </param>
        void Add(ContainerMenu menu, ExecutableItemData data);
    } // LORVIVIO.Editor.Controls.Commands.IMenuContainer {Interface}
} // LORVIVIO.Editor.Controls.Commands namespace

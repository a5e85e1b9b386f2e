namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Provides methods to add items to the edit menu.
    /// </summary>
    public class EditMenuBuilder : RootMenuBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EditMenuBuilder"/> class.
        /// </summary>
        /// <param name="container">
        /// The container that contains this menu.
        /// </param>
        public EditMenuBuilder(IHasMenuContainer container)
            : base(container, new MenuItemData("&Edit", 1, false))
        {
        }
    }
}

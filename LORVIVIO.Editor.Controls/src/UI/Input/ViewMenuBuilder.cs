namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Provides methods to add items to the view menu.
    /// </summary>
    public class ViewMenuBuilder : RootMenuBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewMenuBuilder"/> class.
        /// </summary>
        /// <param name="container">
        /// The container that contains this menu.
        /// </param>
        public ViewMenuBuilder(IHasMenuContainer container)
            : base(container, new MenuItemData("&View", 3, false))
        {
        }
    }
}

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Provides methods to add items to the window menu.
    /// </summary>
    public class WindowMenuBuilder : RootMenuBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowMenuBuilder"/> class.
        /// </summary>
        /// <param name="container">
        /// The container that contains this menu.
        /// </param>
        public WindowMenuBuilder(IHasMenuContainer container)
            : base(container, new MenuItemData("&Window", 65534, false))
        {
        }
    }
}

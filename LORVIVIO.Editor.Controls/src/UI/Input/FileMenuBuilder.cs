namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Provides methods to add items to the file menu.
    /// </summary>
    public class FileMenuBuilder : RootMenuBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileMenuBuilder"/> class.
        /// </summary>
        /// <param name="container">
        /// The container that contains this menu.
        /// </param>
        public FileMenuBuilder(IHasMenuContainer container)
            : base(container, new MenuItemData("&File", 0, false))
        {
        }
    }
}

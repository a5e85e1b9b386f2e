namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Provides methods to add items to the help menu.
    /// </summary>
    public class HelpMenuBuilder : RootMenuBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HelpMenuBuilder"/> class.
        /// </summary>
        /// <param name="container">
        /// The container that contains this menu.
        /// </param>
        public HelpMenuBuilder(IHasMenuContainer container)
            : base(container, new MenuItemData("&Help", ushort.MaxValue, false))
        {
        }
    }
}

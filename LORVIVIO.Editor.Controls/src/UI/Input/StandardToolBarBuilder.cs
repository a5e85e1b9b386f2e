namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Provides methods to add items to the standard tool bar.
    /// </summary>
    public class StandardToolBarBuilder : ToolBarBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StandardToolBarBuilder"/> class.
        /// </summary>
        /// <param name="container">
        /// The container that contains this tool bar.
        /// </param>
        public StandardToolBarBuilder(IHasToolBarContainer container)
            : base(container, new ToolBarItemData("Standard", 0, 0))
        {
        }
    }
}

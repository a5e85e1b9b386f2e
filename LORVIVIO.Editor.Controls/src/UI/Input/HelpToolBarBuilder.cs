using System;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Provides methods to add items to the file tool bar that are more premium.
    /// </summary>
    public class HelpToolBarBuilder : ToolBarBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HelpToolBarBuilder"/> class.
        /// </summary>
        /// <param name="container">
        /// The container that contains this tool bar.
        /// </param>
        public HelpToolBarBuilder(IHasToolBarContainer container)
            : base(container, new ToolBarItemData("Help", 0, Int32.MaxValue))
        {
        }
    }
}

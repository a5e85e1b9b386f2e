using LORVIVIO.Editor.Controls.Commands;

namespace LORVIVIO.Editor.Controls.Commands
{
    /// <summary>
    /// Represents a tool bar ordered collection of items that can be used for custom access.
    /// </summary>
    public interface IToolBarContainer
    {
        /// <summary>
        /// Adds a tool bar to this container.
        /// </summary>
        /// <param name="data">
        /// The data representing the tool bar to add.
        /// </param>
        /// <returns>
        /// The container tool bar that was added to this container.
        /// </returns>
        ContainerToolBar Add(ToolBarItemData data);

        /// <summary>
        /// Adds a executable item within a tool bar to this container.
        /// </summary>
        /// <param name="toolBar">
        /// The tool bar to add the executable item to.
        /// </param>
        /// <param name="data">
        /// The executable item to add to the specified tool bar.
        /// </param>
        void Add(ContainerToolBar toolBar, ExecutableItemData data);
    } // LORVIVIO.Editor.Controls.Commands.IToolBarContainer {Interface}
} // LORVIVIO.Editor.Controls.Commands namespace

using System.Windows.Controls;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// When implemented, represents an object that contains a toolbar container.
    /// </summary>
    public interface IHasToolBarContainer
    {
        #region Properties

        /// <summary>
        /// Gets the root container location that is associated with this <see cref="IHasToolBarContainer"/>.
        /// </summary>
        ContainerLocation RootLocation { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Adds a new toolbar with the specified data defined in the parameters.
        /// </summary>
        /// <param name="data">
        /// The data the toolbar will have.
        /// </param>
        /// <returns>
        /// The toolbar that has been created.
        /// </returns>
        ContainerToolBar Add(ToolBarItemData data);

        /// <summary>
        /// Adds a new executable item to the specified toolbar as the last item.
        /// </summary>
        /// <param name="toolBar">
        /// The toolbar to add the new executable item to; this toolbar will be the parent of the
        /// new item.
        /// </param>
        /// <param name="data">
        /// The data this executable item will have.
        /// </param>
        void Add(ContainerToolBar toolBar, PrioritizedExecutableItemData data);
        #endregion
    } // LORVIVIO.Editor.UI.Input.IHasToolBarContainer {Interface}
} // LORVIVIO.Editor.UI.Input

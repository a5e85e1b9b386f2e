using System;

namespace LORVIVIO.Editor.Controls.Customisation
{
    /// <summary>
    /// Represents a menu that can hold commands and other menus in the customisation views.
    /// </summary>
    internal class CommandMenuViewModel : CommandContainerViewModel
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="CommandMenuViewModel"/> class for a
        /// menu model item inside a container.
        /// </summary>
        /// <param name="item">
        /// The menu model item.
        /// </param>
        /// <param name="container">
        /// The container the menu sits in.
        /// </param>
        private CommandMenuViewModel(CommandMenu item, CommandContainerViewModel container)
            : base(item, container)
        {
        }
        #endregion

        #region Public Static Methods
        /// <summary>
        /// Wraps an existing menu model item as a child of the given container.
        /// </summary>
        /// <param name="item">
        /// The menu model item.
        /// </param>
        /// <param name="container">
        /// The container the menu sits in.
        /// </param>
        /// <returns>
        /// The new view model.
        /// </returns>
        public static CommandMenuViewModel CreateChild(CommandMenu item, CommandContainerViewModel container)
        {
            return new CommandMenuViewModel(item, container);
        }
        #endregion
    } // LORVIVIO.Editor.Controls.Customisation.CommandMenuViewModel {Class}
} // LORVIVIO.Editor.Controls.Customisation {Namespace}

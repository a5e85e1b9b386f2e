using System;
using LORVIVIO.Editor.Controls.Resources;

namespace LORVIVIO.Editor.Controls.Customisation
{
    /// <summary>
    /// Defines a single toolbar instance that a user can customise.
    /// </summary>
    internal class CommandToolBarViewModel : CommandContainerViewModel
    {
        #region Constructors
        /// <summary>
        /// Prevents a new instance of the <see cref="CommandToolBarViewModel"/> class
        /// from being instanced without using the specifically defined properties.
        /// </summary>
        private CommandToolBarViewModel(String name, Guid id)
            : base(name, id)
        {
        }

        /// <summary>
        /// Prevents a new instance of the <see cref="CommandToolBarViewModel"/> class
        /// from being instanced without using the specifically defined properties.
        /// </summary>
        private CommandToolBarViewModel(CommandToolBar item, CommandContainerViewModel container)
            : base(item, container)
        {
        }
        #endregion

        #region Public Static Methods
        /// <summary>
        /// Creates a new instance of the <see cref="CommandToolBarViewModel"/> class for
        /// the root tool bar tray instance.
        /// </summary>
        public static CommandToolBarViewModel CreateForToolBarTray()
        {
            // The tray root uses ToolBarTrayId. The editor's predicates check that value to allow
            // only toolbars under it and to block reordering its children.
            return
                new CommandToolBarViewModel(
                    CustomisationResources.ToolBarTrayRootText,
                    SolvitraCommandManager.ToolBarTrayId);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="CommandToolBarViewModel"/> class for
        /// the specified command toolbar model item.
        /// </summary>
        public static CommandToolBarViewModel CreateChild(
            CommandToolBar item, CommandContainerViewModel container)
        {
            // Wraps an existing toolbar model item as a child of the given container.
            return new CommandToolBarViewModel(item, container);
        }
        #endregion
    } // LORVIVIO.Editor.Controls.Customisation.CommandToolBarViewModel {Class}
} // LORVIVIO.Editor.Controls.Customisation {Namespace}

using System;
using System.Collections.ObjectModel;

namespace LORVIVIO.Editor.Controls.Customisation
{
    /// <summary>
    /// Defines a single menu or tool bar view model instance.
    /// </summary>
    public abstract class CommandContainerViewModel : CommandViewModel
    {
        #region Fields
        /// <summary>
        /// The private stored child view models.
        /// </summary>
        private ObservableCollection<CommandContainerViewModel> _childContainers;

        /// <summary>
        /// The private store of the child view models for this menu.
        /// </summary>
        private ObservableCollection<CommandViewModel> _children;

        /// <summary>
        /// A private value indicating whether this command instance can be expandable in a
        /// tree view control.
        /// </summary>
        private bool _isExpandable;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="CommandContainerViewModel"/> class.
        /// </summary>
        public CommandContainerViewModel(String text, Guid id)
            : base(text, id)
        {
            // Starts expandable so the tree offers an expander before the children are built;
            // CreateChildren corrects it.
            this._isExpandable = true;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="CommandContainerViewModel"/> class.
        /// </summary>
        public CommandContainerViewModel(CommandBarItem item, CommandContainerViewModel container)
            : base(item, container)
        {
            this._isExpandable = true;
        }
        #endregion

        /// <summary>
        /// The subset of Children that are menus or toolbars. Whichever getter runs first builds
        /// both collections.
        /// </summary>
        public ObservableCollection<CommandContainerViewModel> ChildContainers
        {
            get
            {
                if (this._childContainers != null)
                {
                    return this._childContainers;
                }

                // Both fields are set before CreateChildren, which adds through these properties
                // and would otherwise re-enter this lazy path.
                this._children = new ObservableCollection<CommandViewModel>();
                this._childContainers = new ObservableCollection<CommandContainerViewModel>();
                this.CreateChildren();
                return this._childContainers;
            }
        }

        /// <summary>
        /// Gets the children of this menu instance.
        /// </summary>
        public ObservableCollection<CommandViewModel> Children
        {
            get
            {
                if (this._children != null)
                {
                    return this._children;
                }

                this._children = new ObservableCollection<CommandViewModel>();
                this._childContainers = new ObservableCollection<CommandContainerViewModel>();
                this.CreateChildren();
                return this._children;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this command instance can be expandable in a tree
        /// view control.
        /// </summary>
        public override bool IsExpandable
        {
            get { return this._isExpandable; }
        }

        /// <summary>
        /// Resets the items contained by this menu container.
        /// </summary>
        public void ResetItems()
        {
            // Clearing keeps the same collection instances, so bound controls see the change. On
            // an unbuilt container this builds, clears and rebuilds once.
            this.Children.Clear();
            this.ChildContainers.Clear();
            this.CreateChildren();
        }

        #region Private Helper Methods
        /// <summary>
        /// Sets up the children based on the current custom menu/toolbar configuration
        /// in the <see cref="SolvitraCommandManager"/>.
        /// </summary>
        private void CreateChildren()
        {
            foreach (CommandBarItem barItem in SolvitraCommandManager.GetCommands(this.Id))
            {
                // Checked in this order: toolbar, then menu, then plain instance. Each item joins
                // as the first kind it matches; items matching none are skipped.
                CommandToolBar toolBar = barItem as CommandToolBar;
                if (toolBar != null)
                {
                    CommandToolBarViewModel viewModel =
                        CommandToolBarViewModel.CreateChild(toolBar, this);
                    this.Children.Add(viewModel);
                    this.ChildContainers.Add(viewModel);
                    continue;
                }

                CommandMenu menu = barItem as CommandMenu;
                if (menu != null)
                {
                    CommandMenuViewModel viewModel =
                        CommandMenuViewModel.CreateChild(menu, this);
                    this.Children.Add(viewModel);
                    this.ChildContainers.Add(viewModel);
                    continue;
                }

                CommandInstance item = barItem as CommandInstance;
                if (item != null)
                {
                    CommandInstanceViewModel viewModel =
                        new CommandInstanceViewModel(item, this);
                    this.Children.Add(viewModel);
                }
            }

            // Raises the change only when the value differs; an empty container stops being
            // expandable.
            this.SetProperty(ref this._isExpandable, this.Children.Count > 0, "IsExpandable");
        }
        #endregion
    } // LORVIVIO.Editor.Controls.Customisation.CommandContainerViewModel {Class}
} // LORVIVIO.Editor.Controls.Customisation {Namespace}

/*
 * Code-behind for the editor that changes the contents of one menu or toolbar container. It can
 * add commands, menus and toolbars, delete items, move items up or down, and reset a container.
 * The constructor binds each custom view command to an execute handler and a predicate through
 * SolvitraCommandManager. Every execute handler follows the same pattern: it changes the model
 * items held by the manager, registers each change with its previous value, and calls ResetItems
 * on the container view model to rebuild its children. Ordering is done through each item's ushort
 * Priority, which the handlers treat as following the order of the container's Children.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Editor.Controls.Helpers;

namespace LORVIVIO.Editor.Controls.Customisation
{
    /// <summary>
    /// Interaction logic for ContainerEditor.xaml
    /// </summary>
    internal partial class ContainerEditor : UserControl
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="ContainerEditor"/> class.
        /// </summary>
        public ContainerEditor()
        {
            this.InitializeComponent();

            // The generic argument sets the parameter type that the execute handler and predicate
            // receive. Container commands get a CommandContainerViewModel and item commands get a
            // CommandViewModel.
            SolvitraCommandManager.AddBinding<CommandContainerViewModel>(
                this, CustomViewCommands.AddCommand,
                this.OnAddCommand, this.CanAddCommand);
            SolvitraCommandManager.AddBinding<CommandContainerViewModel>(
                this, CustomViewCommands.AddNewMenu,
                this.OnAddNewMenu, this.CanAddNewMenu);
            SolvitraCommandManager.AddBinding<CommandContainerViewModel>(
                this, CustomViewCommands.AddNewToolbar,
                this.OnAddNewToolbar, this.CanAddNewToolbar);
            SolvitraCommandManager.AddBinding<CommandViewModel>(
                this, CustomViewCommands.Delete,
                this.OnDelete, this.CanDelete);
            SolvitraCommandManager.AddBinding<CommandViewModel>(
                this, CustomViewCommands.MoveDown,
                this.OnMoveDown, this.CanMoveDown);
            SolvitraCommandManager.AddBinding<CommandViewModel>(
                this, CustomViewCommands.MoveUp,
                this.OnMoveUp, this.CanMoveUp);
            SolvitraCommandManager.AddBinding<CommandContainerViewModel>(
                this, CustomViewCommands.Reset,
                this.OnReset, this.CanReset);
        }
        #endregion

        #region Command Predicate Methods
        /// <summary>
        /// Commands can be added to any container except the toolbar tray root. A null parameter
        /// disables the command.
        /// </summary>
        private bool CanAddCommand(CanExecuteCommandData<CommandContainerViewModel> data)
        {
            if (data.Parameter == null)
            {
                return false;
            }

            return data.Parameter.Id != SolvitraCommandManager.ToolBarTrayId;
        }

        private bool CanAddNewMenu(CanExecuteCommandData<CommandContainerViewModel> data)
        {
            if (data.Parameter == null)
            {
                return false;
            }

            return data.Parameter.Id != SolvitraCommandManager.ToolBarTrayId;
        }

        /// <summary>
        /// This is the inverse of the two predicates above: new toolbars can only be added when the
        /// toolbar tray root is the parameter.
        /// </summary>
        private bool CanAddNewToolbar(CanExecuteCommandData<CommandContainerViewModel> data)
        {
            if (data.Parameter == null)
            {
                return false;
            }

            return data.Parameter.Id == SolvitraCommandManager.ToolBarTrayId;
        }

        private bool CanDelete(CanExecuteCommandData<CommandViewModel> data)
        {
            if (data.Parameter == null)
            {
                return false;
            }

            return true;
        }

        private bool CanMoveDown(CanExecuteCommandData<CommandViewModel> data)
        {
            if (data.Parameter == null)
            {
                return false;
            }

            // Items with no container cannot be moved, and neither can children of the toolbar
            // tray root.
            CommandContainerViewModel container = data.Parameter.Container;
            if (container == null)
            {
                return false;
            }

            if (container.Id == SolvitraCommandManager.ToolBarTrayId)
            {
                return false;
            }

            // The item can move down only if it is not the last child. For example, with three
            // children, indexes 0 and 1 pass and index 2 fails. This guarantee lets OnMoveDown
            // read the child at idx + 1.
            int index = container.Children.IndexOf(data.Parameter);
            return index < container.Children.Count - 1;
        }

        private bool CanMoveUp(CanExecuteCommandData<CommandViewModel> data)
        {
            if (data.Parameter == null)
            {
                return false;
            }

            CommandContainerViewModel container = data.Parameter.Container;
            if (container == null)
            {
                return false;
            }

            if (container.Id == SolvitraCommandManager.ToolBarTrayId)
            {
                return false;
            }

            // Index 0 fails, which lets OnMoveUp read the child at idx - 1.
            return container.Children.IndexOf(data.Parameter) != 0;
        }

        /// <summary>
        /// Determines whether the reset command can be executed for the specified command.
        /// </summary>
        private bool CanReset(CanExecuteCommandData<CommandContainerViewModel> data)
        {
            if (data.Parameter == null)
            {
                return false;
            }

            // Reset is offered only when the manager reports recorded modifications under this
            // container's id.
            return SolvitraCommandManager.HasModificationsForParent(data.Parameter.Id);
        }
        #endregion

        #region Private Helper Methods
        /// <summary>
        /// Called when the items generator for the list box status has changed; sets the selected
        /// item to the first item if it is currently set to null.
        /// </summary>
        private void GeneratorStatusChanged(object sender, EventArgs e)
        {
            ItemContainerGenerator generator = sender as ItemContainerGenerator;
            if (generator == null)
            {
                return;
            }

            // If the first container has not been generated yet, the handler stays subscribed and
            // tries again on the next status change. It unsubscribes once a container exists, so
            // the selection is made only once.
            System.Windows.DependencyObject item = generator.ContainerFromIndex(0);
            if (item != null)
            {
                ListBoxItem listBoxItem = item as ListBoxItem;
                if (listBoxItem != null)
                {
                    listBoxItem.IsSelected = true;
                }

                generator.StatusChanged -= this.GeneratorStatusChanged;
            }
        }

        /// <summary>
        /// Calculates the priority for a new item added after the specified item, shifting the
        /// priorities of the neighbouring items where needed.
        /// </summary>
        private ushort GetAddedPriority(CommandViewModel viewModel)
        {
            // With nothing selected, the new item gets priority 0.
            if (viewModel == null)
            {
                return 0;
            }

            List<Tuple<CommandBarItem, String>> changedItems = new List<Tuple<CommandBarItem, String>>();
            CommandContainerViewModel parent = viewModel.Container;
            // idxFromBottom counts the selected item plus every item after it. For example, with 3
            // children and index 1 it is 2, giving newPriority 65533.
            int idxFromBottom = parent.Children.Count - parent.Children.IndexOf(viewModel);
            ushort newPriority = (ushort)(ushort.MaxValue - idxFromBottom);
            // Capping the selected item's priority at MaxValue minus idxFromBottom leaves room for
            // it and each later item to rise by one without passing MaxValue.
            if (viewModel.CommandBarItem.Priority > newPriority)
            {
                // The new item is being added in the middle of the items, we need to
                // increment all the priorities after it by one
                string oldVal = viewModel.CommandBarItem.Priority.ToStringInvariant();
                viewModel.CommandBarItem.Priority = newPriority;
                changedItems.Add(Tuple.Create<CommandBarItem, String>(viewModel.CommandBarItem, oldVal));
                int startIdx = parent.Children.IndexOf(viewModel) - 1;
                ushort candidatePriority = newPriority;
                // This loop walks toward index 0 and pushes each earlier item to one below the
                // previous candidate. It stops at the first item already lower. For example, with
                // priorities 65534 and 65535 and the second item selected, the values become 65532
                // and 65533, and the method returns 65534.
                for (int i = startIdx; i >= 0; i--)
                {
                    CommandBarItem item = parent.Children[i].CommandBarItem;
                    if (item.Priority < candidatePriority)
                    {
                        break;
                    }

                    oldVal = item.Priority.ToStringInvariant();
                    item.Priority = (ushort)(candidatePriority - 1);
                    changedItems.Add(Tuple.Create<CommandBarItem, String>(item, oldVal));
                    candidatePriority = item.Priority;
                }
            }
            else
            {
                // Otherwise the walk goes forward. Each later item whose priority is not above the
                // running candidate is bumped to candidate + 1, and the walk stops at the first
                // item that is already higher. For example, with priorities 10, 11, 12 and the
                // first item selected, the values become 10, 12, 13, and the method returns 11.
                int startIdx = parent.Children.IndexOf(viewModel) + 1;
                ushort candidatePriority = (ushort)(viewModel.CommandBarItem.Priority + 1);
                for (int i = startIdx; i < parent.Children.Count; i++)
                {
                    CommandBarItem item = parent.Children[i].CommandBarItem;
                    if (item.Priority > candidatePriority)
                    {
                        break;
                    }

                    String oldVal = item.Priority.ToStringInvariant();
                    item.Priority = (ushort)(candidatePriority + 1);
                    changedItems.Add(Tuple.Create<CommandBarItem, String>(item, oldVal));
                    candidatePriority = item.Priority;
                }
            }

            // Changes are registered only after all priorities have been set. Each one carries the
            // priority it had before this method changed it.
            ModificationField field = ModificationField.Priority;
            foreach (Tuple<CommandBarItem, String> changedItem in changedItems)
            {
                CommandBarItem item = changedItem.Item1;
                String previous = changedItem.Item2;
                SolvitraCommandManager.RegisterModification(item, field, previous);
            }

            // The new item takes the slot directly above the selected item's final priority.
            return (ushort)(viewModel.CommandBarItem.Priority + 1);
        }
        #endregion

        private void ListBoxTargetUpdated(object sender, DataTransferEventArgs e)
        {
            if (e.Property != ListBox.ItemsSourceProperty)
            {
                return;
            }

            ListBox listbox = sender as ListBox;
            if (listbox == null)
            {
                return;
            }

            // When the first container already exists and is a TreeViewItem, it is selected and
            // expanded. Otherwise GeneratorStatusChanged is attached to select it once it has been
            // generated.
            System.Windows.DependencyObject item = listbox.ItemContainerGenerator.ContainerFromIndex(0);
            if (item != null)
            {
                TreeViewItem treeViewItem = item as TreeViewItem;
                if (treeViewItem != null)
                {
                    treeViewItem.IsSelected = true;
                    treeViewItem.IsExpanded = true;
                }
            }
            else
            {
                listbox.ItemContainerGenerator.StatusChanged += this.GeneratorStatusChanged;
            }
        }

        #region Command Execute Methods
        private void OnAddCommand(ExecuteCommandData<CommandContainerViewModel> data)
        {
            CommandContainerViewModel model = data.Parameter;
            AddCommandWindow window = new AddCommandWindow();

            // Create a new view model
            AddCommandWindowDataContext newdata = new AddCommandWindowDataContext();
            window.DataContext = newdata;
            // The dialog is owned by the window that contains the sender of the command.
            window.Owner = data.Sender.GetVisualAncestor<System.Windows.Window>();
            bool? result = window.ShowDialog();
            // If the dialog returns false, or no definition was chosen, nothing is added.
            if (result == false || newdata.SelectedDefinition == null)
            {
                return;
            }

            CommandDefinition definition = newdata.SelectedDefinition;
            using (new DelayPriorityChanges())
            {
                // The position of the new item comes from the list's current selection, not from
                // the command parameter. The new instance is parented to the parameter container's
                // id.
                CommandViewModel selected = this.CommandList.SelectedItem as CommandViewModel;
                ushort addedPriority = this.GetAddedPriority(selected);

                UserCreatedCommandInstance instance =
                    new UserCreatedCommandInstance(definition, addedPriority, model.Id);
                SolvitraCommandManager.AddCommandBarItem(instance);
                SolvitraCommandManager.RegisterCommandAdded(instance);
            }

            // The container's children are rebuilt from the manager so the added item appears.
            model.ResetItems();
        }

        private void OnAddNewMenu(ExecuteCommandData<CommandContainerViewModel> data)
        {
            CommandContainerViewModel model = data.Parameter;
            using (new DelayPriorityChanges())
            {
                // As with adding a command, the new menu is placed directly after the selected
                // list item.
                CommandViewModel selected = this.CommandList.SelectedItem as CommandViewModel;
                UserCreateCommandMenu menu =
                    new UserCreateCommandMenu(this.GetAddedPriority(selected), model.Id);
                SolvitraCommandManager.AddCommandBarItem(menu);
                SolvitraCommandManager.RegisterCommandAdded(menu);
            }

            model.ResetItems();
        }

        private void OnAddNewToolbar(ExecuteCommandData<CommandContainerViewModel> data)
        {
            CommandContainerViewModel model = data.Parameter;
            using (new DelayPriorityChanges())
            {
                // A new toolbar gets no computed priority and no parent id from this code.
                UserCreateCommandToolbar item = new UserCreateCommandToolbar();
                SolvitraCommandManager.AddCommandBarItem(item);
                SolvitraCommandManager.RegisterCommandAdded(item);
            }

            model.ResetItems();
        }

        private void OnDelete(ExecuteCommandData<CommandViewModel> data)
        {
            // The container is read before the item is removed, so that its children can be
            // rebuilt afterwards.
            CommandContainerViewModel model = data.Parameter.Container;
            SolvitraCommandManager.RemoveCommandBarItem(data.Parameter.CommandBarItem);
            SolvitraCommandManager.RegisterCommandRemoved(data.Parameter.CommandBarItem);
            model.ResetItems();
        }

        private void OnMoveDown(ExecuteCommandData<CommandViewModel> data)
        {
            CommandContainerViewModel model = data.Parameter.Container;
            int idx = model.Children.IndexOf(data.Parameter);
            CommandBarItem item = data.Parameter.CommandBarItem;
            // CanMoveDown guarantees that idx + 1 is in range.
            CommandBarItem after = model.Children[idx + 1].CommandBarItem;

            if (item == null || after == null)
            {
                return;
            }

            // Moving down is handled as moving the following item up, so the later item is passed
            // first.
            this.Rearrange(after, item, model);
            model.ResetItems();
        }

        private void OnMoveUp(ExecuteCommandData<CommandViewModel> data)
        {
            CommandContainerViewModel model = data.Parameter.Container;
            int idx = model.Children.IndexOf(data.Parameter);
            CommandBarItem item = data.Parameter.CommandBarItem;
            CommandBarItem before = model.Children[idx - 1].CommandBarItem;

            if (item == null || before == null)
            {
                return;
            }

            this.Rearrange(item, before, model);
            model.ResetItems();
        }

        private void OnReset(ExecuteCommandData<CommandContainerViewModel> data)
        {
            SolvitraCommandManager.ClearModifications(data.Parameter.Id);
            data.Parameter.ResetItems();
        }

        /// <summary>
        /// Rearranges the specified items.
        /// </summary>
        private void Rearrange(
            CommandBarItem item1, CommandBarItem item2, CommandContainerViewModel container)
        {
            // Swapping priorities only reorders items within one parent, so items from different
            // parents are rejected.
            if (item1.ParentId != item2.ParentId)
            {
                const String message = "Unable to operator on two items with difference parents";
                throw new NotSupportedException(message);
            }

            List<Tuple<CommandBarItem, String>> changedItems = new List<Tuple<CommandBarItem, String>>();
            using (new DelayPriorityChanges())
            {
                // When the priorities differ, swapping the two values is enough to exchange the
                // items' positions.
                if (item1.Priority != item2.Priority)
                {
                    String item1val = item1.Priority.ToStringInvariant();
                    String item2val = item2.Priority.ToStringInvariant();

                    ushort temp = item1.Priority;
                    item1.Priority = item2.Priority;
                    item2.Priority = temp;

                    changedItems.Add(Tuple.Create<CommandBarItem, String>(item1, item1val));
                    changedItems.Add(Tuple.Create<CommandBarItem, String>(item2, item2val));
                }
                else
                {
                    // Equal priorities cannot be swapped usefully, so every child is first
                    // renumbered 0, 1, 2 and so on in Children order, and only the values that
                    // change are recorded. For example, 5, 5, 5 becomes 0, 1, 2 before the two
                    // target items are swapped.
                    ushort i = 0;
                    foreach (CommandViewModel child in container.Children)
                    {
                        if (child.CommandBarItem.Priority != i)
                        {
                            String prevPriority = child.CommandBarItem.Priority.ToStringInvariant();
                            child.CommandBarItem.Priority = i;
                            changedItems.Add(Tuple.Create<CommandBarItem, String>(child.CommandBarItem, prevPriority));
                        }

                        i++;
                    }

                    // These previous values are read after renumbering. Item1 and item2 can
                    // therefore appear twice in changedItems: once with their original priority
                    // and once with the renumbered one.
                    String item1val = item1.Priority.ToStringInvariant();
                    String item2val = item2.Priority.ToStringInvariant();

                    ushort temp = item1.Priority;
                    item1.Priority = item2.Priority;
                    item2.Priority = temp;

                    changedItems.Add(Tuple.Create<CommandBarItem, String>(item1, item1val));
                    changedItems.Add(Tuple.Create<CommandBarItem, String>(item2, item2val));
                }
            }

            // The recorded changes are registered after the using block has been left.
            ModificationField field = ModificationField.Priority;
            foreach (Tuple<CommandBarItem, String> changedItem in changedItems)
            {
                CommandBarItem item = changedItem.Item1;
                String previous = changedItem.Item2;
                SolvitraCommandManager.RegisterModification(item, field, previous);
            }
        }
        #endregion

        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            if (listBox == null)
            {
                return;
            }

            // Whenever the selection is cleared, the first item is selected again, so the editor
            // always shows an item when the list has one.
            if (listBox.SelectedItem == null)
            {
                listBox.SelectedIndex = 0;
            }
        }
    } // LORVIVIO.Editor.Controls.Customisation.ContainerEditor {Class}
} // LORVIVIO.Editor.Controls.Customisation {Namespace}

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LORVIVIO.Base.Windows.Controls.MultiSelect
{
    /// <summary>
    /// Container of the multi-select <see cref="TreeView"/>: reports its selection changes to the
    /// tree, which keeps SelectedItem and SelectedItems. In Multiple or Extended mode a click with
    /// Ctrl held adds the item to the selection (or takes it out); a plain click selects it alone.
    /// </summary>
    public class TreeViewItem : System.Windows.Controls.TreeViewItem
    {
        #region Properties
        /// <summary>
        /// The data item this container shows (its header).
        /// </summary>
        public object HeaderData
        {
            get { return this.Header; }
        }

        /// <summary>
        /// The multi-select tree this container is in, or null.
        /// </summary>
        private TreeView ParentTreeView
        {
            get
            {
                ItemsControl parent = ItemsControl.ItemsControlFromItemContainer(this);
                while (parent != null && !(parent is TreeView))
                    parent = ItemsControl.ItemsControlFromItemContainer(parent);
                return (parent as TreeView);
            }
        }

        private static bool ControlHeld
        {
            get { return ((Keyboard.Modifiers & ModifierKeys.Control) != 0); }
        }
        #endregion // Properties

        #region Overrides
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is TreeViewItem);
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            TreeView tree = this.ParentTreeView;
            if (tree == null || e.OriginalSource != this)
                return;
            tree.BeginUpdate();
            if (tree.SelectionMode != SelectionMode.Single && !ControlHeld)
                tree.ClearSelectionApartFrom(new List<TreeViewItem>() { this }, false);
            if (tree.SelectionMode != SelectionMode.Single && ControlHeld && tree.TreeViewSelectedItems.ContainsValue(this))
                tree.ChangeSingleSelection(this.HeaderData, this, false);
            else
                tree.ChangeSingleSelection(this.HeaderData, this, true);
            tree.EndUpdate();
        }

        protected override void OnUnselected(RoutedEventArgs e)
        {
            base.OnUnselected(e);
            TreeView tree = this.ParentTreeView;
            if (tree == null || e.OriginalSource != this)
                return;
            // With Ctrl held in a multiple selection the item stays selected in the tree while the
            // next one is added.
            if (tree.SelectionMode != SelectionMode.Single && ControlHeld)
                return;
            tree.BeginUpdate();
            tree.ChangeSingleSelection(this.HeaderData, this, false);
            tree.EndUpdate();
        }
        #endregion // Overrides
    } // TreeViewItem
} // LORVIVIO.Base.Windows.Controls.MultiSelect namespace

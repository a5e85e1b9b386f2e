using System;
using System.Collections.Generic;

namespace LORVIVIO.TechArt.UI.ViewModels.TreeViewBase
{
    /// <summary>
    /// The owner of a tree view: its root items, filtered root items and selection.
    /// </summary>
    public interface ITreeViewParentViewModel
    {
        /// <summary>
        /// The root items.
        /// </summary>
        ICollection<ITreeViewItemViewModel> TreeViewItems { get; }

        /// <summary>
        /// The root items that pass the current filter.
        /// </summary>
        ICollection<ITreeViewItemViewModel> FilteredTreeViewItems { get; }

        /// <summary>
        /// The selected item.
        /// </summary>
        ITreeViewItemViewModel SelectedItem { get; set; }

        /// <summary>
        /// Raised when the selected item changes.
        /// </summary>
        event EventHandler SelectedItemChanged;

        /// <summary>
        /// Adds a root item to the filtered items.
        /// </summary>
        void AddToFiltered(ITreeViewItemViewModel treeViewItem);
    }
}

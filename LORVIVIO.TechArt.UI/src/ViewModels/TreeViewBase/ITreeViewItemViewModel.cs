using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace LORVIVIO.TechArt.UI.ViewModels.TreeViewBase
{
    /// <summary>
    /// An item of a tree view, with its children, its filtered children and its parent.
    /// </summary>
    public interface ITreeViewItemViewModel
    {
        /// <summary>
        /// All children of the item.
        /// </summary>
        ICollection<ITreeViewItemViewModel> Children { get; }

        /// <summary>
        /// The children that pass the current filter.
        /// </summary>
        ICollection<ITreeViewItemViewModel> FilteredChildren { get; }

        /// <summary>
        /// The parent item; null for a root item.
        /// </summary>
        ITreeViewItemViewModel Parent { get; }

        /// <summary>
        /// The tree the item belongs to.
        /// </summary>
        ITreeViewParentViewModel TreeViewParent { get; }

        /// <summary>
        /// Whether the item is expanded.
        /// </summary>
        bool IsExpanded { get; set; }

        /// <summary>
        /// Moves the item under another parent.
        /// </summary>
        void ChangeParent(ITreeViewItemViewModel newParent);

        /// <summary>
        /// The item and all items below it.
        /// </summary>
        IEnumerable<ITreeViewItemViewModel> GetAllChildrenFromHierarchy();

        /// <summary>
        /// The item and all filtered items below it.
        /// </summary>
        IEnumerable<ITreeViewItemViewModel> GetAllFilteredChildrenFromHierarchy();

        /// <summary>
        /// Clears the filter on the item and below it.
        /// </summary>
        void RecursiveClearFilter();

        /// <summary>
        /// Collapses the item and every item below it.
        /// </summary>
        void RecursiveCollapse();

        /// <summary>
        /// Applies the filter to the item and below it.
        /// </summary>
        void RecursiveFilter(Regex searchRegex);

        /// <summary>
        /// Expands or collapses the item and every item below it.
        /// </summary>
        void RecursiveSetExpanded(bool value);

        /// <summary>
        /// Adds the item to the filtered children, and its parents up the tree.
        /// </summary>
        void UpwardRecursiveAddToFiltered(ITreeViewItemViewModel item);

        /// <summary>
        /// Expands or collapses the item and its parents up the tree.
        /// </summary>
        void UpwardRecursiveSetExpanded(bool value);
    }
}

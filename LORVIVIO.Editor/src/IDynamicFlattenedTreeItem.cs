using System.Collections.ObjectModel;
using System.ComponentModel;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// When implemented defines a generically typed view model for tree items in a view.
    /// </summary>
    public interface IDynamicFlattenedTreeItem<T> : INotifyPropertyChanged
        where T : IDynamicFlattenedTreeItem<T>
    {
        #region Properties
        /// <summary>
        /// Gets a value indicating whether the tree item has been expanded by the user.
        /// </summary>
        bool IsExpanded { get; }

        /// <summary>
        /// Gets the collection of child tree views that are contained within this item.
        /// </summary>
        ReadOnlyObservableCollection<T> Children { get; }

        /// <summary>
        /// Gets the parent tree view that this tree view is contained within.
        /// </summary>
        T Parent { get; }
        #endregion // Properties
    } // LORVIVIO.Editor.IDynamicFlattenedTreeItem {Class}
} // LORVIVIO.Editor {Namespace}

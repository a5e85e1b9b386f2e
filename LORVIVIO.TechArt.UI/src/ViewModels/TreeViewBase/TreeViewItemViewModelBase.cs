using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media.Imaging;
using JetBrains.Annotations;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Editor.Model;
using LORVIVIO.Editor.View;
using LORVIVIO.TechArt.Extensions;

namespace LORVIVIO.TechArt.UI.ViewModels.TreeViewBase
{
    /// <summary>
    /// The base implementation for a tree view item view model
    /// </summary>
    /// <typeparam name="T">The type of model the view model wraps around</typeparam>
    public abstract class TreeViewItemViewModelBase<T> : ViewModelBase<T>, ITreeViewItemViewModel
        where T : IModel
    {
        #region Member Variables
        private BitmapSource _expandedIcon;
        private bool _isExpandable;
        private bool _isExpanded;
        private bool _isExpandedByDefault;
        private BitmapSource _overlayIcon;
        private BitmapSource _stateIcon;
        private string _stateToolTipText;
        #endregion Member Variables

        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="TreeViewItemViewModelBase{T}"/> class with the specified model and
        /// label.
        /// </summary>
        /// <param name="treeViewParent">The tree view model containing this tree view item</param>
        /// <param name="parent">The parent view model containing this view model</param>
        /// <param name="model">The model this view model is wrapping around</param>
        /// <param name="label">The label to use for this view model.</param>
        /// <param name="isExpandedByDefault">A value indicating whether this item is expanded by default.</param>
        protected TreeViewItemViewModelBase(ITreeViewParentViewModel treeViewParent, ITreeViewItemViewModel parent, T model, string label, bool isExpandedByDefault = false) : base(model, true)
        {
            TreeViewParent = treeViewParent;
            Parent = parent;
            Text = label;
            // This captures the ToString result while the object is still being built. A derived
            // ToString that reads fields set later in a derived constructor will see them unset.
            ClassType = ToString();
            Children = new List<ITreeViewItemViewModel>();
            // The dispatcher creates the observable collection so it belongs to the UI thread that
            // the view binds on. If there is no dispatcher, FilteredChildren stays null and the
            // filter methods below will throw.
            System.Windows.Application.Current.Dispatcher?.Invoke(() => FilteredChildren = new ObservableCollection<ITreeViewItemViewModel>());

            DestroyNodesOnCollapse = false;
            _isExpandable = true;
            _isExpandedByDefault = isExpandedByDefault;
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets the class type for this <see cref="TreeViewItemViewModelBase{T}"/>
        /// </summary>
        public string ClassType { get; }

        /// <summary>
        /// Gets the GUID which identifies the context menu for this treeview item
        /// </summary>
        public virtual Guid ContextMenuGuid
        {
            get;
        }

        /// <summary>
        /// Gets the children for this node.
        /// </summary>
        public ICollection<ITreeViewItemViewModel> Children
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether the nodes should be destroyed (and can subsequently be recreated)
        /// when the node is collapsed.
        /// </summary>
        public bool DestroyNodesOnCollapse
        {
            get;
        }

        /// <summary>
        /// Gets the icon to display when this parents node is expanded.
        /// </summary>
        public BitmapSource ExpandedIcon
        {
            get
            {
                return _expandedIcon;
            }

            set
            {
                SetProperty(ref _expandedIcon, value, nameof(ExpandedIcon));
            }
        }

        /// <summary>
        /// Gets a collection containing the filtered children of this model.
        /// </summary>
        public ICollection<ITreeViewItemViewModel> FilteredChildren
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this tree view item can be expanded.
        /// </summary>
        public virtual bool IsExpandable
        {
            get
            {
                return _isExpandable;
            }

            set
            {
                SetProperty(ref _isExpandable, value, nameof(IsExpandable));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this item is expanded by default
        /// </summary>
        public bool IsExpandedByDefault => _isExpandedByDefault;

        /// <summary>
        /// Gets a value indicating whether this item is dirty (not saved)
        /// </summary>
        public virtual bool IsDirty => false;

        /// <summary>
        /// Gets a value indicating whether this item is locked (checkout in P4).
        /// </summary>
        public virtual bool IsLocked => false;

        /// <summary>
        /// Gets a value indicating whether this branch of the tree view is expanded or not.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }

            set
            {
                SetProperty(ref _isExpanded, value, nameof(IsExpanded));
            }
        }

        /// <summary>
        /// Gets the overlay icon that is displayed by the tree node view.
        /// </summary>
        public BitmapSource OverlayIcon
        {
            get
            {
                return _overlayIcon;
            }

            set
            {
                SetProperty(ref _overlayIcon, value, nameof(OverlayIcon));
            }
        }

        /// <summary>
        /// Gets the parent view model for this item.
        /// </summary>
        public ITreeViewItemViewModel Parent
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the icon associated with the current state of this item in the tree view.
        /// </summary>
        public BitmapSource StateIcon
        {
            get
            {
                return _stateIcon;
            }

            set
            {
                SetProperty(ref _stateIcon, value, nameof(StateIcon));
            }
        }

        /// <summary>
        /// Gets the tool tip text associated with the current state of this item in the
        /// tree view.
        /// </summary>
        public string StateToolTipText
        {
            get
            {
                return _stateToolTipText;
            }

            set
            {
                SetProperty(ref _stateToolTipText, value, nameof(StateToolTipText));
            }
        }

        /// <summary>
        /// Gets the tree view parent associated with this instance
        /// </summary>
        public ITreeViewParentViewModel TreeViewParent
        {
            get;
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Executes additional logic on the the item has been collapsed
        /// </summary>
        public void AfterCollapse()
        {
            // This only clears the default flag, which a view can use to decide whether to expand
            // this node again when it is rebuilt. It does not change IsExpanded.
            _isExpandedByDefault = false;
        }

        /// <summary>
        /// Executes additional logic on the the item when it has started to expand
        /// </summary>
        public void BeforeExpand()
        {
            // Marks the node to expand by default from now on, so a recreated node comes back
            // open.
            _isExpandedByDefault = true;
        }

        /// <summary>
        /// Sets the parent of this instance
        /// </summary>
        /// <param name="newParent"></param>
        public void ChangeParent(ITreeViewItemViewModel newParent)
        {
            Parent = newParent;
        }

        /// <summary>
        /// Gets an enumerable collection of all children to be used for intellisense and is not intended to be used for
        /// displaying in the UI.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ITreeViewItemViewModel> GetAllChildrenFromHierarchy()
        {
            // The list starts with this node, so the result is never empty, and a leaf returns a
            // list holding only itself. The order is pre-order: a parent always comes before its
            // descendants.
            List<ITreeViewItemViewModel> allChildren = new List<ITreeViewItemViewModel>() { this };
            if (Children.Any())
            {
                allChildren.AddRange(Children.SelectMany(x => x.GetAllChildrenFromHierarchy()));
            }

            return allChildren;
        }

        /// <summary>
        /// Gets an enumerable collection of all filtered children
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ITreeViewItemViewModel> GetAllFilteredChildrenFromHierarchy()
        {
            // This walks only the visible branch, so nodes that are filtered out, and everything
            // under them, are left out.
            List<ITreeViewItemViewModel> allFilteredChildren = new List<ITreeViewItemViewModel>() { this };
            if (FilteredChildren.Any())
            {
                allFilteredChildren.AddRange(FilteredChildren.SelectMany(x => x.GetAllFilteredChildrenFromHierarchy()));
            }

            return allFilteredChildren;
        }

        /// <summary>
        /// Recursively clears the children filter
        /// </summary>
        public void RecursiveClearFilter()
        {
            // A leaf has no FilteredChildren to clear, so it returns early.
            if (Children.None())
            {
                return;
            }

            // Children are cleared before this node's own filtered list, so the whole subtree is
            // reset before the view sees this level emptied.
            Children.ForEach(x => x.RecursiveClearFilter());
            FilteredChildren.Clear();
        }

        /// <summary>
        /// Recursively collapses this instance
        /// </summary>
        public void RecursiveCollapse()
        {
            Children.ForEach(x => x.RecursiveCollapse());
            IsExpanded = false;
        }

        /// <summary>
        /// Recursively applies a filter to all child nodes (including the current one)
        /// </summary>
        /// <param name="value">The wildcard filter to match with this instance's children or it's child's children</param>
        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public void RecursiveFilter(string value)
        {
            // Case is ignored and the pattern is not wrapped in wildcards. For example, "abc"
            // matches only a label that is exactly "abc", while "*abc*" matches any label
            // containing it.
            RecursiveFilter(StringExtensions.WildCardToRegularExpression(value, true, false));
        }

        /// <summary>
        /// Recursively applies a filter to all child nodes (including the current one)
        /// </summary>
        /// <param name="searchRegex">The regex to match with this instance's children or it's child's children</param>
        public virtual void RecursiveFilter(Regex searchRegex)
        {
            // Children are filtered first. A matching child adds itself, and so this node, upward,
            // and the check below relies on that.
            Children.ForEach(x => x.RecursiveFilter(searchRegex));
            // If any descendant matched, this node is already included through that descendant, so
            // its own label is not tested again.
            if (FilteredChildren.Any())
            {
                return;
            }

            if (!searchRegex.Match(Text).Success)
            {
                return;
            }

            // Adds this node to every ancestor's filtered list as well, so the path to a match is
            // always visible.
            UpwardRecursiveAddThisToFiltered();
        }

        /// <summary>
        /// Recursively performs the SetExpanded method for this item and all its child items
        /// </summary>
        /// <param name="value">The value to set IsExpanded</param>
        public void RecursiveSetExpanded(bool value)
        {
            // Leaves and fully filtered-out nodes return without being touched, so their
            // IsExpanded stays as it was.
            if (FilteredChildren.None())
            {
                return;
            }

            FilteredChildren.ForEach(x => x.RecursiveSetExpanded(value));

            // A node that cannot expand keeps its state, but its filtered children are still
            // processed.
            if (IsExpandable)
            {
                IsExpanded = value;
            }
        }

        /// <summary>
        /// Recursively adds the item to the filtered child list.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void UpwardRecursiveAddToFiltered(ITreeViewItemViewModel item)
        {
            // The Children check stops a node that is not a direct child from entering this list.
            // The Contains check prevents duplicates when several descendants match.
            if (Children.Contains(item) && !FilteredChildren.Contains(item))
            {
                FilteredChildren.Add(item);
            }

            // The call continues up to the root even if the item was already present. This is
            // harmless because every level checks for duplicates.
            UpwardRecursiveAddThisToFiltered();
        }

        /// <summary>
        /// Recursively performs the SetExpanded method for this item and all parent items
        /// </summary>
        /// <param name="value">The value to set IsExpanded</param>
        public void UpwardRecursiveSetExpanded(bool value)
        {
            // According to R# this is never null, but when deconstructing and expanding a node with sub-nodes the Parent will be null
            // after the X number of sub nodes.

            Parent?.UpwardRecursiveSetExpanded(value);

            // Ancestors are set first, so a path is opened from the root downward.
            if (IsExpandable)
            {
                IsExpanded = value;
            }
        }
        #endregion Methods

        #region Helper Methods

        /// <summary>
        /// Helper method that recursively adds this item to all parents FilteredChildren list.
        /// </summary>
        protected void UpwardRecursiveAddThisToFiltered()
        {
            // A root-level node has no item parent, so it registers with the tree view's top-level
            // filtered list instead.
            if (Parent != null)
            {
                Parent.UpwardRecursiveAddToFiltered(this);
            }
            else
            {
                TreeViewParent.AddToFiltered(this);
            }
        }
        #endregion Helper Methods
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using JetBrains.Annotations;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Editor.Model;
using LORVIVIO.Editor.View;
using LORVIVIO.TechArt.Extensions;

namespace LORVIVIO.TechArt.UI.ViewModels.TreeViewBase
{
    /// <summary>
    /// The base implementation for a tree view parent view model
    /// </summary>
    public abstract class TreeViewParentViewModelBase : TreeViewParentViewModelBase<IModel>
    {
        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="TreeViewParentViewModelBase"/> class with the specified model and
        /// label.
        /// </summary>
        protected TreeViewParentViewModelBase(string label)
            : base(null, label, false)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="TreeViewParentViewModelBase"/> class with the specified model and
        /// label.
        /// </summary>
        protected TreeViewParentViewModelBase()
            : base(null, "", false)
        {
        }
        #endregion Constructor
    }

    /// <summary>
    /// The base implementation for a tree view parent view model
    /// </summary>
    /// <typeparam name="T">The type of model the view model wraps around</typeparam>
    public abstract class TreeViewParentViewModelBase<T> : ViewModelBase<T>, ITreeViewParentViewModel
        where T : IModel
    {
        #region Member Variables
        /// <summary>
        /// Backing field for SelectedItem.
        /// </summary>
        private ITreeViewItemViewModel _selectedItem;
        #endregion Member Variables

        #region Constructor
        /// <summary>
        /// The initialises a new instance of the <see cref="TreeViewParentViewModelBase{T}"/> class with
        /// the specified model and label
        /// </summary>
        /// <param name="model">The model this view model is wrapping around</param>
        /// <param name="label">The label to use for this view model.</param>
        /// <param name="forwardPropertyChanges">A value indicating whether to forward property changes from the model to this view model.</param>
        protected TreeViewParentViewModelBase(T model, string label = "", bool forwardPropertyChanges = false)
            : base(model, forwardPropertyChanges)
        {
            TreeViewItems = new List<ITreeViewItemViewModel>();
            // The collection is created on the UI dispatcher so the view can bind to it. If there
            // is no dispatcher it stays null, and the filter methods below will throw.
            System.Windows.Application.Current.Dispatcher?.Invoke(() => FilteredTreeViewItems = new ObservableCollection<ITreeViewItemViewModel>());
            Text = label;
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets a collection containing the filtered tree view items of this model.
        /// </summary>
        public ICollection<ITreeViewItemViewModel> FilteredTreeViewItems
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets or sets the currently selected item
        /// </summary>
        public virtual ITreeViewItemViewModel SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                // The changed event is raised on every set, even when the value has not changed.
                SetProperty(ref _selectedItem, value, nameof(SelectedItem));
                OnSelectedItemChanged();
            }
        }

        /// <summary>
        /// Gets the collection of tree view items.
        /// </summary>
        public ICollection<ITreeViewItemViewModel> TreeViewItems
        {
            get;
            private set;
        }
        #endregion Properties

        #region Events

        /// <summary>
        /// Occurs when the SelectedItem of this tree view changes
        /// </summary>
        public event EventHandler SelectedItemChanged;
        #endregion Events

        #region Methods

        /// <summary>
        /// Adds a treeview item to the filtered collection
        /// </summary>
        /// <param name="treeViewItem">The treeview item to add</param>
        public void AddToFiltered(ITreeViewItemViewModel treeViewItem)
        {
            // Only top-level items are accepted, and an item is added at most once even if several
            // of its descendants match.
            if (TreeViewItems.Contains(treeViewItem) && !FilteredTreeViewItems.Contains(treeViewItem))
            {
                FilteredTreeViewItems.Add(treeViewItem);
            }
        }

        /// <summary>
        /// Recursively clears all TreeViewItem filters
        /// </summary>
        public void ClearAllFilters()
        {
            // Every subtree is reset before the top-level list, so a new filter starts from
            // nothing.
            TreeViewItems.ForEach(x => x.RecursiveClearFilter());
            FilteredTreeViewItems.Clear();
        }

        /// <summary>
        /// Recursively applies the given search filter
        /// </summary>
        /// <param name="value">The search filter</param>
        [NoEnforcement]
        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public void RecursiveFilter(string value)
        {
            // The defaults ignore case and do not wrap the pattern in wildcards, so a plain word
            // must match the whole label unless the caller adds "*" itself.
            RecursiveFilter(value, true, false);
        }

        /// <summary>
        /// Recursively applies the given search filter
        /// </summary>
        /// <param name="value">The search filter</param>
        /// <param name="ignoreCase">Value determining whether the match is case in sensitive or not</param>
        /// <param name="wrapWithWildCards">Value determining whether the
        /// filter should be wrapped with wildcards</param>
        [NoEnforcement]
        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public void RecursiveFilter(string value, bool ignoreCase, bool wrapWithWildCards)
        {
            RecursiveFilter(value.WildCardToRegularExpression(ignoreCase, wrapWithWildCards));
        }

        /// <summary>
        /// Recursively applies the given search filter
        /// </summary>
        /// <param name="value">The search filter</param>
        protected virtual void RecursiveFilter(Regex value)
        {
            // Earlier results are cleared first because matches are only ever added, never
            // removed.
            ClearAllFilters();
            foreach (ITreeViewItemViewModel item in TreeViewItems)
            {
                item.RecursiveFilter(value);
            }
        }

        /// <summary>
        /// Executes additional logic after the selected item has changed
        /// </summary>
        protected void OnSelectedItemChanged()
        {
            SelectedItemChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion Methods
    }
}

using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Behaviours
{
    /// <summary>
    /// When combined with the specified
    /// <see cref="LORVIVIO.Editor.UI.Behaviours.SelectedItemsBindBehaviour{T}.SelectedItems"/>
    /// attached property, clones the list of selected items in this selectors so that two
    /// way bindings work for multi selection lists.
    /// </summary>
    /// <typeparam name="T">
    /// The type of items to bind the readwriteable
    /// <see cref="LORVIVIO.Editor.UI.Behaviours.SelectedItemsBindBehaviour{T}.SelectedItems"/>
    /// attached properties on.
    /// </typeparam>
    public abstract class SelectedItemsBindBehaviour<T> : Behaviour<T>
        where T : Selector
    {
        /// <summary>
        /// Identifies the
        /// <see cref="LORVIVIO.Editor.UI.Behaviours.SelectedItemsBindBehaviour{T}.SelectedItems"/>
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty;

        /// <summary>
        /// Owned by the behaviour instance itself, not by the selector, so each behaviour binds its
        /// own list.
        /// </summary>
        private static readonly
            DependencyProperty<SelectedItemsBindBehaviour<T>, IList> _selectedItems;

        /// <summary>
        /// Re-entrancy guard: writing one side raises the other side's change event, which would
        /// otherwise echo the change back.
        /// </summary>
        private bool _selectionSyncInProgress;
        private T _selector;

        /// <summary>
        /// Initialises the static properties and field of the
        /// <see cref="LORVIVIO.Editor.UI.Behaviours.SelectedItemsBindBehaviour{T}"/> class.
        /// </summary>
        static SelectedItemsBindBehaviour()
        {
            _selectedItems.Initialise(nameof(SelectedItems), OnSelectedItemsChanged);
            SelectedItemsProperty = _selectedItems.Property;
        }

        /// <summary>
        /// Gets or sets the list of selected items.
        /// This is a dependency property.
        /// </summary>
        public IList SelectedItems
        {
            get { return _selectedItems.GetValue(this); }
            set { _selectedItems.SetValue(this, value); }
        }

        /// <summary>
        /// Determines the list of items in the specified selector that are currently selected.
        /// </summary>
        /// <param name="target">
        /// The object to get the item list from.
        /// </param>
        /// <returns>
        /// The list in the specified selector that stores the currently selected items.
        /// </returns>
        protected abstract IList GetTargetSelectedItems(T target);

        /// <summary>
        /// Performs the cleanup of the targeted object.
        /// </summary>
        /// <param name="selector">
        /// The object that the behaviour is being detached from.
        /// </param>
        protected override void CleanupOverride(T selector)
        {
            // Clearing _selector first makes the sync helpers see a null target list and do
            // nothing after detaching.
            _selector = null;
            selector.SelectionChanged -= OnTargetSelectionChanged;
        }

        /// <summary>
        /// Performs the initialisation of the targeted object.
        /// </summary>
        /// <param name="selector">
        /// The object that the behaviour is being attached to.
        /// </param>
        protected override void InitialiseOverride(T selector)
        {
            _selector = selector;
            selector.SelectionChanged += OnTargetSelectionChanged;
        }

        /// <summary>
        /// Called when the value on the attached collection property has changed for the
        /// specified behaviour.
        /// </summary>
        /// <param name="source">
        /// The behaviour whose property value has changed.
        /// </param>
        /// <param name="oldValue">
        /// The old value that was assigned to the attached property.
        /// </param>
        /// <param name="newValue">
        /// The new value that is being assigned to the attached property.
        /// </param>
        private static void OnSelectedItemsChanged(
            DependencyObject source, IList oldValue, IList newValue)
        {
            ((SelectedItemsBindBehaviour<T>)source).OnSelectedItemsChanged(oldValue, newValue);
        }

        /// <summary>
        /// Performs adding all the items in the specified collection to the selected list if
        /// possible.
        /// </summary>
        /// <param name="items">
        /// The items to add to the selected items list.
        /// </param>
        private void AddItemsToSourceSelection(IList items)
        {
            // Removing and adding one by one keeps the bound list's identity; the bound list is
            // edited in place, never replaced.
            IList list = SelectedItems;
            if (list != null && items != null)
            {
                foreach (object item in items)
                {
                    list.Add(item);
                }
            }
        }

        /// <summary>
        /// Performs adding all the items in the specified collection to the targets selected
        /// item list.
        /// </summary>
        /// <param name="items">
        /// The items to add to the selected items list.
        /// </param>
        private void AddItemsToTargetSelection(IList items)
        {
            IList list = GetTargetSelectedItems();
            if (list != null && items != null)
            {
                foreach (object item in items)
                {
                    list.Add(item);
                }
            }
        }

        /// <summary>
        /// Clears the list of items in that selector that are currently selected.
        /// </summary>
        private void ClearTargetSelection()
        {
            IList list = GetTargetSelectedItems();
            if (list != null)
            {
                list.Clear();
            }
        }

        /// <summary>
        /// Gets the list of selected items from the target.
        /// </summary>
        /// <returns>
        /// The list of items in the selector that are currently selected.
        /// </returns>
        private IList GetTargetSelectedItems()
        {
            if (_selector != null)
            {
                return GetTargetSelectedItems(_selector);
            }

            return null;
        }

        /// <summary>
        /// Called when the value on the attached collection property has changed.
        /// </summary>
        /// <param name="oldValue">
        /// The old value that was assigned to the attached property.
        /// </param>
        /// <param name="newValue">
        /// The new value that is being assigned to the attached property.
        /// </param>
        private void OnSelectedItemsChanged(IList oldValue, IList newValue)
        {
            // The old list is unsubscribed so its later edits stop driving this selector.
            INotifyCollectionChanged oldCollection = oldValue as INotifyCollectionChanged;
            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= OnSelectedItemsCollectionChanged;
            }

            if (newValue != null)
            {
                // The selector is overwritten from the new list, so the bound list wins when a new
                // list is assigned.
                try
                {
                    _selectionSyncInProgress = true;
                    SyncTargetSelection(newValue);
                }
                finally
                {
                    _selectionSyncInProgress = false;
                }
                INotifyCollectionChanged newCollection = newValue as INotifyCollectionChanged;
                if (newCollection != null)
                {
                    newCollection.CollectionChanged += OnSelectedItemsCollectionChanged;
                }
            }
            else
            {
                // Assigning null clears the selection in the selector rather than leaving it
                // stale.
                ClearTargetSelection();
            }
        }

        /// <summary>
        /// Called when the items collection attached property has changed.
        /// </summary>
        /// <param name="sender">
        /// The object that generated this event.
        /// </param>
        /// <param name="e">
        /// The event arguments for the collection changed event.
        /// </param>
        private void OnSelectedItemsCollectionChanged(
            object sender, NotifyCollectionChangedEventArgs e)
        {
            // Edits made by OnTargetSelectionChanged come back here; the flag stops them being
            // applied to the selector again.
            if (_selectionSyncInProgress)
            {
                return;
            }

            try
            {
                _selectionSyncInProgress = true;
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                        // Old items are removed before new ones are added, so a Replace swaps
                        // entries instead of keeping both.
                        RemoveItemsFromTargetSelection(e.OldItems);
                        AddItemsToTargetSelection(e.NewItems);
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        IList items = SelectedItems;
                        // Reset carries no item lists, so the whole selection is rebuilt from the
                        // current bound list.
                        SyncTargetSelection(items);
                        break;
                }
            }
            finally
            {
                // Reset in finally so an exception during sync does not leave both directions
                // blocked for good.
                _selectionSyncInProgress = false;
            }
        }

        /// <summary>
        /// Called when the target ListBox has its selected items value changed.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// The routed event arguments.
        /// </param>
        private void OnTargetSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles; a nested selector inside a template would raise it too,
            // and those changes must not reach this list.
            if (sender != e.OriginalSource)
            {
                return;
            }

            if (_selectionSyncInProgress)
            {
                return;
            }

            try
            {
                _selectionSyncInProgress = true;
                RemoveItemsFromSourceSelection(e.RemovedItems);
                AddItemsToSourceSelection(e.AddedItems);
            }
            finally
            {
                _selectionSyncInProgress = false;
            }
        }

        /// <summary>
        /// Removes the specified list of items from the selected items list.
        /// </summary>
        /// <param name="items">
        /// The list of items to remove from the selection links.
        /// </param>
        private void RemoveItemsFromSourceSelection(IList items)
        {
            IList list = SelectedItems;
            if (list != null && items != null)
            {
                foreach (object item in items)
                {
                    list.Remove(item);
                }
            }
        }

        /// <summary>
        /// Removes all the items in the specified collection from the target selected item
        /// list.
        /// </summary>
        /// <param name="items">
        /// The items to remove from the selected items list.
        /// </param>
        private void RemoveItemsFromTargetSelection(IList items)
        {
            IList list = GetTargetSelectedItems();
            if (list != null && items != null)
            {
                foreach (object item in items)
                {
                    list.Remove(item);
                }
            }
        }

        /// <summary>
        /// Sets the specified list of items as the currently selected items in the target
        /// selector.
        /// </summary>
        /// <param name="items">
        /// A list of item indexes that should be set as the target selected items.
        /// </param>
        private void SyncTargetSelection(IList items)
        {
            // Single-selection targets return null, leaving both lists as they are.
            IList list = GetTargetSelectedItems();
            if (list != null)
            {
                list.Clear();

                // Copied to an array first because adding to the selector's list can raise events
                // that edit items while it is being enumerated.
                object[] array = new object[items.Count];
                items.CopyTo(array, 0);
                foreach (object item in array)
                {
                    list.Add(item);
                }
            }
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// A read-only collection that mirrors the items of an items source: it takes the items of
    /// the source given to <see cref="SetItemsSource"/> and follows its changes when the source
    /// notifies them.
    /// </summary>
    public class ItemsSourceCollection : IEnumerable, INotifyCollectionChanged
    {
        #region Fields
        /// <summary>
        /// The copy of the items of the current source.
        /// </summary>
        private readonly List<object> _items = new List<object>();

        /// <summary>
        /// The current items source; null when none is set.
        /// </summary>
        private IEnumerable _itemsSource;
        #endregion // Fields

        #region Events
        /// <summary>
        /// Occurs when the items of this collection change.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        #endregion // Events

        #region Properties
        /// <summary>
        /// Gets the number of items in this collection.
        /// </summary>
        public int Count => this._items.Count;

        /// <summary>
        /// Gets a value indicating whether this collection holds no items.
        /// </summary>
        public bool IsEmpty => this._items.Count == 0;
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Makes the specified enumerable the source of the items of this collection.
        /// </summary>
        /// <param name="itemsSource">
        /// The new items source.
        /// </param>
        public void SetItemsSource(IEnumerable itemsSource)
        {
            if (itemsSource == null)
            {
                throw new ArgumentNullException(nameof(itemsSource));
            }

            this.Detach();
            this._itemsSource = itemsSource;
            INotifyCollectionChanged notifier = itemsSource as INotifyCollectionChanged;
            if (notifier != null)
            {
                notifier.CollectionChanged += this.OnSourceCollectionChanged;
            }

            this.Reload();
            this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Removes the items source, leaving this collection empty.
        /// </summary>
        public void ClearItemsSource()
        {
            this.Detach();
            this._itemsSource = null;
            this._items.Clear();
            this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            return this._items.GetEnumerator();
        }

        private void Detach()
        {
            INotifyCollectionChanged notifier = this._itemsSource as INotifyCollectionChanged;
            if (notifier != null)
            {
                notifier.CollectionChanged -= this.OnSourceCollectionChanged;
            }
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.Reload();
            this.CollectionChanged?.Invoke(this, e);
        }

        private void Reload()
        {
            this._items.Clear();
            foreach (object item in this._itemsSource)
            {
                this._items.Add(item);
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.ItemsSourceCollection {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}

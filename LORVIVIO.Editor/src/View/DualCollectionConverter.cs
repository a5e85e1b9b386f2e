/*
 * Keeps an ObservableCollection of TTarget and a source IList of TSource in step in both
 * directions. Items come from an inner CollectionConverter built over the source with the forward
 * converter. Its change events are mirrored into this collection by writing Items directly. Edits
 * made through this collection's public methods raise CollectionChanged, which the class handles
 * itself to push convertBack values into the source. One _handlingChange flag serves both paths,
 * so a change travelling one way is not raised or applied again on its way back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Editor.View
{
    public class DualCollectionConverter<TSource, TTarget>
        : ObservableCollection<TTarget>, IDisposable
    {
        #region Fields

        /// <summary>
        /// The same list object is given to the inner converter in the constructor, and
        /// ApplyToSource writes to it directly.
        /// </summary>
        private readonly IList<TSource> _sourceCollection;
        private readonly Func<TTarget, TSource> _convertBack;
        private readonly CollectionConverter<TSource, TTarget> _collectionConverter;
        private readonly object _collectionLock = new object();
        /// <summary>
        /// True while a change is being raised or applied; RaiseTargetChanged and
        /// OnCollectionChanged both return early when it is set, which breaks the
        /// source-to-target-to-source loop.
        /// </summary>
        private bool _handlingChange;

        #endregion Fields

        #region Constructors

        public DualCollectionConverter(
            IList<TSource> source,
            Func<TSource, TTarget> converter,
            Func<TTarget, TSource> convertBack)
        {
            this._sourceCollection = source;
            this._convertBack = convertBack;
            this._collectionConverter = new CollectionConverter<TSource, TTarget>(source, converter);

            // Items is filled directly here, so no CollectionChanged is raised for the initial
            // items; both handlers are attached only afterwards.
            this.Initialise();
            this._collectionConverter.AddCollectionChangedHandler(
                this.OnSourceCollectionChanged);
            this.CollectionChanged += this.OnCollectionChanged;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Exposes the inner converter's lock object, not _collectionLock, which guards Items and
        /// the source inside this class.
        /// </summary>
        public object LockingObject
        {
            get { return this._collectionConverter.LockingObject; }
        }
        #endregion Properties

        #region Methods

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only detaches the two handlers; with disposing false nothing is done.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                this._collectionConverter.RemoveCollectionChangedHandler(
                    this.OnSourceCollectionChanged);
                this.CollectionChanged -= this.OnCollectionChanged;
            }
        }

        protected virtual void AddTargetItem(TTarget item)
        {
            int index;
            lock (this._collectionLock)
            {
                // Writing to Items and raising the events through RaiseTargetChanged keeps updates
                // mirrored from the source from looping back into OnCollectionChanged.
                this.Items.Add(item);
                // Read inside the lock so the index in the Add event is the slot this item was
                // appended to.
                index = this.Items.Count - 1;
            }
            this.RaiseTargetChanged(new NotifyCollectionChangedEventArgs(
                NotifyCollectionChangedAction.Add, item, index));
        }

        protected virtual void RemoveTargetItem(TTarget item)
        {
            int index;
            lock (this._collectionLock)
            {
                // IndexOf finds the first equal item, so with duplicates the earliest one is
                // removed; an item that is not present removes nothing and raises no event.
                index = this.Items.IndexOf(item);
                if (index >= 0)
                {
                    this.Items.RemoveAt(index);
                }
            }
            if (index >= 0)
            {
                this.RaiseTargetChanged(new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Remove, item, index));
            }
        }

        protected virtual void ReplaceTargetItem(int index, TTarget item)
        {
            TTarget oldItem;
            lock (this._collectionLock)
            {
                // The Items indexer throws if index lies outside 0..Count-1, e.g. a Replace at
                // index 5 on a four-item list.
                oldItem = this.Items[index];
                this.Items[index] = item;
            }
            this.RaiseTargetChanged(new NotifyCollectionChangedEventArgs(
                NotifyCollectionChangedAction.Replace, item, oldItem, index));
        }

        protected virtual void ResetTarget()
        {
            lock (this._collectionLock)
            {
                this.Items.Clear();
                // Items is refilled from the converter's current contents rather than left empty,
                // so after a source Clear the target holds whatever the converter then enumerates.
                this.Initialise();
            }
            this.RaiseTargetChanged(new NotifyCollectionChangedEventArgs(
                NotifyCollectionChangedAction.Reset));
        }

        private void Initialise()
        {
            this.Items.AddRange(this._collectionConverter);
        }

        private void RaiseTargetChanged(NotifyCollectionChangedEventArgs e)
        {
            // A change made through this collection has already been raised, so the source's
            // echo of it is not raised a second time.
            if (this._handlingChange == true)
            {
                return;
            }

            this._handlingChange = true;
            try
            {
                // These are the property names ObservableCollection raises for its own edits, so
                // bindings refresh Count and indexer values.
                this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                this.OnCollectionChanged(e);
            }
            finally
            {
                this._handlingChange = false;
            }
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The event's items are cast to TTarget, not TSource; Move matches no case, so a move
            // in the source is not mirrored.
            switch (e.Action)
            {
            case NotifyCollectionChangedAction.Add:
                foreach (TTarget newItem in e.NewItems)
                {
                    this.AddTargetItem(newItem);
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                foreach (TTarget oldItem in e.OldItems)
                {
                    this.RemoveTargetItem(oldItem);
                }
                break;
            case NotifyCollectionChangedAction.Replace:
                for (int i = 0; i < e.NewItems.Count; i++)
                {
                    TTarget newItem = (TTarget)e.NewItems[i];
                    // For example, two replaced items starting at OldStartingIndex 3 update target
                    // slots 3 and 4.
                    this.ReplaceTargetItem(e.OldStartingIndex + i, newItem);
                }
                break;
            case NotifyCollectionChangedAction.Reset:
                this.ResetTarget();
                break;
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Set when the event was raised by RaiseTargetChanged for a mirrored source change, so
            // nothing is written back to the source.
            if (this._handlingChange == true)
            {
                return;
            }

            this._handlingChange = true;
            try
            {
                this.ApplyToSource(e);
            }
            finally
            {
                this._handlingChange = false;
            }
        }

        private void ApplyToSource(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
            // The base class has already put the item in Items. If the converted value is new to
            // the source, that item is removed and the value is added to the source, so the
            // target's entry can come back through OnSourceCollectionChanged. If the source
            // already contains it, the item stays in the target only.
            case NotifyCollectionChangedAction.Add:
                foreach (TTarget item in e.NewItems)
                {
                    TSource newItem = this._convertBack(item);
                    lock (this._collectionLock)
                    {
                        if (this._sourceCollection.Contains(newItem) == false)
                        {
                            this.Items.Remove(item);
                            this._sourceCollection.Add(newItem);
                        }
                    }
                }
                break;
            // The base class has already removed the item; it is put back at the end so
            // RemoveTargetItem can find it by IndexOf when the source removal is mirrored. If the
            // source lacks the value, only the target loses the item.
            case NotifyCollectionChangedAction.Remove:
                foreach (TTarget item in e.OldItems)
                {
                    TSource oldItem = this._convertBack(item);
                    lock (this._collectionLock)
                    {
                        if (this._sourceCollection.Contains(oldItem) == true)
                        {
                            this.Items.Add(item);
                            this._sourceCollection.Remove(oldItem);
                        }
                    }
                }
                break;
            case NotifyCollectionChangedAction.Replace:
                for (int i = 0; i < e.NewItems.Count; i++)
                {
                    TTarget newItem = (TTarget)e.NewItems[i];
                    TSource sourceTarget = this._convertBack(newItem);
                   // Positions are taken as shared, so replacing target item 2 overwrites source
                   // item 2.
                   int index = e.OldStartingIndex + i;
                    lock (this._collectionLock)
                    {
                        this._sourceCollection[index] = sourceTarget;
                    }
                }
                break;
            case NotifyCollectionChangedAction.Reset:
                // Clear on this collection arrives here as a Reset; the source is emptied first,
                // then ResetTarget refills Items from the converter, and its event is suppressed
                // because the flag is still set.
                this._sourceCollection.Clear();
                this.ResetTarget();
                break;
            }
        }
        #endregion Methods
    } // LORVIVIO.Editor.View.DualCollectionConverter
}

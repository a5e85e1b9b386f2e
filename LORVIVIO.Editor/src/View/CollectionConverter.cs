/*
 * Keeps a converted, read-only mirror of a source sequence. The constructor converts every source
 * item once and, if the source raises collection changes, subscribes through
 * CollectionChangedEventManager. Each source change is then applied to the mirror under _lock and
 * raised again as a matching CollectionChanged event carrying converted items. Conversion goes
 * through ConvertItem, which calls the supplied function unless a subclass overrides it. Readers
 * can share the lock through LockingObject or SyncRoot, and enumeration returns a snapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace LORVIVIO.Editor.View
{
    /// <summary>
    /// When implemented represents a read-only collection of view models that reports its
    /// changes.
    /// </summary>
    /// <typeparam name="T">The type of the view models.</typeparam>
    public interface IReadOnlyViewModelCollection<T> : IReadOnlyList<T>, INotifyCollectionChanged
    {
    } // LORVIVIO.Editor.View.IReadOnlyViewModelCollection{T} {Interface}

    /// <summary>
    /// A read-only collection holding one converted item for each item of a source collection,
    /// kept in step with the source when it reports its changes.
    /// </summary>
    /// <typeparam name="TSource">The type of the source items.</typeparam>
    /// <typeparam name="TTarget">The type of the converted items.</typeparam>
    public class CollectionConverter<TSource, TTarget> : IReadOnlyViewModelCollection<TTarget>, IList
    {
        #region Fields
        private readonly Func<TSource, TTarget> _converter;
        /// <summary>
        /// Holds one converted item per source item, in source order; all the index arithmetic in
        /// OnSourceChanged relies on this alignment.
        /// </summary>
        private readonly List<TTarget> _items = new List<TTarget>();
        private readonly object _lock = new object();
        /// <summary>
        /// Kept untyped, and items are cast to TSource when enumerated, so a source holding other
        /// types throws InvalidCastException.
        /// </summary>
        private readonly IEnumerable _source;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance converting each item with the specified function.
        /// </summary>
        public CollectionConverter(IEnumerable source, Func<TSource, TTarget> converter)
        {
            _converter = converter;
            _source = source;
            // Conversion happens here, during construction; a null source leaves the collection
            // empty permanently.
            this.Initialise();
        }

        /// <summary>
        /// Initialises a new instance converting each item with <see cref="ConvertItem"/>.
        /// </summary>
        protected CollectionConverter(IEnumerable source)
            : this(source, null)
        {
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when the converted items change.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        #endregion

        #region Properties
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Gets the object locked while the items change.
        /// </summary>
        public object LockingObject
        {
            // Hold this lock across several reads to see a consistent state, because the source
            // handler cannot change the items meanwhile.
            get { return _lock; }
        }

        public TTarget this[int index]
        {
            get { return _items[index]; }
        }

        /// <summary>
        /// Not fixed size, because the count follows the source even though IList callers cannot
        /// change it.
        /// </summary>
        bool IList.IsFixedSize
        {
            get { return false; }
        }

        bool IList.IsReadOnly
        {
            get { return true; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return _lock; }
        }

        object IList.this[int index]
        {
            get { return _items[index]; }
            // Writes through IList are refused; items change only by following the source.
            set { throw new NotSupportedException(); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds a handler to <see cref="CollectionChanged"/>.
        /// </summary>
        public void AddCollectionChangedHandler(NotifyCollectionChangedEventHandler handler)
        {
            this.CollectionChanged += handler;
        }

        public IEnumerator<TTarget> GetEnumerator()
        {
            lock (_lock)
            {
                // Copying under the lock gives a snapshot, so an enumeration stays valid while the
                // source keeps changing.
                return _items.ToList().GetEnumerator();
            }
        }

        /// <summary>
        /// Removes a handler from <see cref="CollectionChanged"/>.
        /// </summary>
        public void RemoveCollectionChangedHandler(NotifyCollectionChangedEventHandler handler)
        {
            this.CollectionChanged -= handler;
        }

        /// <summary>
        /// Converts a source item.
        /// </summary>
        protected virtual TTarget ConvertItem(TSource item)
        {
            // The protected constructor passes a null function, so a subclass that uses it must
            // override this method.
            return _converter(item);
        }

        private void Initialise()
        {
            if (_source == null)
            {
                return;
            }

            foreach (TSource item in _source)
            {
                _items.Add(this.ConvertItem(item));
            }

            INotifyCollectionChanged notifier = _source as INotifyCollectionChanged;
            if (notifier != null)
            {
                // The weak event manager keeps the source from holding this converter alive. A
                // source that raises no change events leaves the items as a one-time snapshot.
                CollectionChangedEventManager.AddHandler(notifier, this.OnSourceChanged);
            }
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChangedEventArgs args;
            lock (_lock)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        {
                            List<TTarget> added = e.NewItems.Cast<TSource>().Select(this.ConvertItem).ToList();
                            // A negative start index means no position was given, so items are
                            // appended: two items added to a three-item mirror land at 3 and 4.
                            int index = e.NewStartingIndex < 0 ? _items.Count : e.NewStartingIndex;
                            _items.InsertRange(index, added);
                            args = new NotifyCollectionChangedEventArgs(e.Action, added, index);
                            break;
                        }

                    case NotifyCollectionChangedAction.Remove:
                        {
                            // The converted items are read before removal so the event can carry
                            // them as its old items.
                            List<TTarget> removed = _items.GetRange(e.OldStartingIndex, e.OldItems.Count);
                            _items.RemoveRange(e.OldStartingIndex, e.OldItems.Count);
                            args = new NotifyCollectionChangedEventArgs(e.Action, removed, e.OldStartingIndex);
                            break;
                        }

                    case NotifyCollectionChangedAction.Replace:
                        {
                            // New items are converted first and then inserted at the old position,
                            // so the mirror stays aligned with the source.
                            List<TTarget> added = e.NewItems.Cast<TSource>().Select(this.ConvertItem).ToList();
                            List<TTarget> removed = _items.GetRange(e.OldStartingIndex, e.OldItems.Count);
                            _items.RemoveRange(e.OldStartingIndex, e.OldItems.Count);
                            _items.InsertRange(e.OldStartingIndex, added);
                            args = new NotifyCollectionChangedEventArgs(e.Action, added, removed, e.OldStartingIndex);
                            break;
                        }

                    case NotifyCollectionChangedAction.Move:
                        {
                            // Moves a single item: with [a, b, c], old index 0 and new index 2,
                            // removal leaves [b, c] and insertion gives [b, c, a].
                            TTarget item = _items[e.OldStartingIndex];
                            _items.RemoveAt(e.OldStartingIndex);
                            _items.Insert(e.NewStartingIndex, item);
                            args = new NotifyCollectionChangedEventArgs(e.Action, item, e.NewStartingIndex, e.OldStartingIndex);
                            break;
                        }

                    default:
                        // Reset, and any other action, rebuilds the whole mirror from the source
                        // and reports a Reset.
                        _items.Clear();
                        foreach (TSource item in _source)
                        {
                            _items.Add(this.ConvertItem(item));
                        }

                        args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                        break;
                }
            }

            // Raised after the lock is released, so handlers do not run while other threads wait
            // on that lock.
            this.CollectionChanged?.Invoke(this, args);
        }
        #endregion

        #region IList Interface
        int IList.Add(object value)
        {
            throw new NotSupportedException();
        }

        void IList.Clear()
        {
            throw new NotSupportedException();
        }

        bool IList.Contains(object value)
        {
            // The type test turns null and foreign values into false instead of a cast error; null
            // gives false even when a stored item is null.
            return value is TTarget && _items.Contains((TTarget)value);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)_items).CopyTo(array, index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        int IList.IndexOf(object value)
        {
            // The same type test makes null and values of other types give -1.
            return value is TTarget ? _items.IndexOf((TTarget)value) : -1;
        }

        void IList.Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        void IList.Remove(object value)
        {
            throw new NotSupportedException();
        }

        void IList.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }
        #endregion
    } // LORVIVIO.Editor.View.CollectionConverter{TSource, TTarget} {Class}
} // LORVIVIO.Editor.View namespace

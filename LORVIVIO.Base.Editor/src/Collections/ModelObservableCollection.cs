using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using LORVIVIO.Base.Editor.Command;

namespace LORVIVIO.Base.Editor.Collections
{
    /// <summary>
    /// Observable collection held by a model property. It raises CollectionChanging before each
    /// change, and after it tells the owning model, which marks itself modified, registers the
    /// change for undo/redo when the property is marked [UndoableProperty] and raises an
    /// <see cref="EditorCollectionChangedEventArgs"/> change. In silent mode
    /// (<see cref="ModelCollectionSilentBlock"/>) changes raise nothing and reach no one.
    /// </summary>
    /// <typeparam name="T">The item type.</typeparam>
    public class ModelObservableCollection<T> :
        ObservableCollection<T>,
        IModelNotifyingCollection,
        IModelCollection,
        IModelObservableCollection
    {
        #region Events
        /// <summary>
        /// Raised before the collection changes, while listeners can still read the old contents.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanging;
        #endregion // Events

        #region Member Data
        /// <summary>
        /// The model that owns the collection.
        /// </summary>
        private readonly IModel m_owner;

        /// <summary>
        /// The contents before the change in progress.
        /// </summary>
        private List<T> m_before;

        /// <summary>
        /// The private field used for the InSilentMode property.
        /// </summary>
        private bool m_inSilentMode;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Identifies the name of the collection as it appears in the owner model
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Indicates whether the collection is in silent mode.
        /// </summary>
        bool IModelCollection.InSilentMode
        {
            get { return m_inSilentMode; }
            set { m_inSilentMode = value; }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new, empty instance of the <see cref="ModelObservableCollection{T}"/> class.
        /// </summary>
        /// <param name="owner">The model that holds the collection.</param>
        /// <param name="propertyName">The collection's property name on the owner.</param>
        public ModelObservableCollection(IModel owner, string propertyName)
        {
            m_owner = owner;
            this.PropertyName = propertyName;
        }
        #endregion // Constructor(s)

        #region IModelObservableCollection Methods
        /// <summary>
        /// Add a range of items to the observablecollection starting at index; the whole range is
        /// one undo/redo step.
        /// </summary>
        public void AddRange(int index, IEnumerable collection)
        {
            using (new BatchUndoRedoBlock(m_owner))
            {
                foreach (object item in collection)
                    this.InsertItem(index++, (T)item);
            }
        }

        /// <summary>
        /// Remove a range of items from the observablecollection starting at index: one item at
        /// index for each item given. The whole range is one undo/redo step.
        /// </summary>
        public void RemoveRange(int index, IEnumerable collection)
        {
            using (new BatchUndoRedoBlock(m_owner))
            {
                foreach (object item in collection)
                    this.RemoveItem(index);
            }
        }
        #endregion // IModelObservableCollection Methods

        #region ObservableCollection Overrides
        /// <summary>
        /// Inserts an item, announcing the change first.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            this.OnCollectionChanging(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Removes an item, announcing the change first.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            this.OnCollectionChanging(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, this[index], index));
            base.RemoveItem(index);
        }

        /// <summary>
        /// Replaces an item, announcing the change first.
        /// </summary>
        protected override void SetItem(int index, T item)
        {
            this.OnCollectionChanging(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, this[index], index));
            base.SetItem(index, item);
        }

        /// <summary>
        /// Moves an item, announcing the change first.
        /// </summary>
        protected override void MoveItem(int oldIndex, int newIndex)
        {
            this.OnCollectionChanging(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, this[oldIndex], newIndex, oldIndex));
            base.MoveItem(oldIndex, newIndex);
        }

        /// <summary>
        /// Removes every item, announcing the change first.
        /// </summary>
        protected override void ClearItems()
        {
            this.OnCollectionChanging(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            base.ClearItems();
        }

        /// <summary>
        /// Raises CollectionChanged and tells the owning model; neither happens in silent mode.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (m_inSilentMode)
                return;

            base.OnCollectionChanged(e);

            List<T> before = m_before;
            m_before = null;
            List<T> after = new List<T>(this);
            if (m_owner is ModelBase)
            {
                (m_owner as ModelBase).OnModelCollectionChanged(this.PropertyName, before, after,
                    new PropertySetDelegate(this.Restore), e);
            }
            else if (m_owner != null)
            {
                m_owner.IsModified = true;
                m_owner.SendCollectionChangedEvent(new EditorCollectionChangedEventArgs(m_owner, this.PropertyName, e));
            }
        }

        /// <summary>
        /// Raises the collection's own property changes (Count, indexer) outside silent mode.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!m_inSilentMode)
                base.OnPropertyChanged(e);
        }
        #endregion // ObservableCollection Overrides

        #region Private Methods
        /// <summary>
        /// Raises CollectionChanging and keeps the contents before the change.
        /// </summary>
        private void OnCollectionChanging(NotifyCollectionChangedEventArgs e)
        {
            if (m_inSilentMode)
                return;

            m_before = new List<T>(this);
            NotifyCollectionChangedEventHandler handler = this.CollectionChanging;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Puts contents recorded for undo/redo back. The items are replaced silently, then one
        /// reset is raised; the owner is not told, so nothing new is recorded.
        /// </summary>
        private void Restore(object contents)
        {
            bool wasSilent = m_inSilentMode;
            m_inSilentMode = true;
            try
            {
                this.ClearItems();
                foreach (T item in (List<T>)contents)
                    this.InsertItem(this.Count, item);
            }
            finally
            {
                m_inSilentMode = wasSilent;
            }

            base.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            base.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        #endregion // Private Methods
    } // ModelObservableCollection<T>
} // LORVIVIO.Base.Editor.Collections

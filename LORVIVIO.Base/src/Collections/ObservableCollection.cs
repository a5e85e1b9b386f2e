namespace LORVIVIO.Base.Collections
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;

    /// <summary>
    /// Observable collection that can hold back its change notifications during a batch of
    /// changes (<see cref="BeginUpdate"/> / <see cref="EndUpdate"/>) and then raise a single reset.
    /// </summary>
    public class ObservableCollection<T> :
        System.Collections.ObjectModel.ObservableCollection<T>,
        IBeginEndCollection
    {
        #region Member Data
        /// <summary>
        /// Depth of nested BeginUpdate calls.
        /// </summary>
        private int _updateDepth;

        /// <summary>
        /// Whether the collection changed while notifications were held back.
        /// </summary>
        private bool _changedDuringUpdate;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// An empty collection.
        /// </summary>
        public ObservableCollection()
        {
        }

        /// <summary>
        /// A collection holding the given items.
        /// </summary>
        public ObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Adds the items, raising a single reset notification.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            this.BeginUpdate();
            try
            {
                foreach (T item in items)
                    this.Add(item);
            }
            finally
            {
                this.EndUpdate();
            }
        }

        /// <summary>
        /// Holds back change notifications until the matching <see cref="EndUpdate"/>.
        /// </summary>
        public void BeginUpdate()
        {
            ++this._updateDepth;
        }

        /// <summary>
        /// Ends a batch of changes; the outermost call raises one reset if anything changed.
        /// </summary>
        public void EndUpdate()
        {
            if (0 == this._updateDepth)
                return;
            if (0 != --this._updateDepth || !this._changedDuringUpdate)
                return;

            this._changedDuringUpdate = false;
            this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        #endregion // Controller Methods

        #region Overrides
        /// <summary>
        /// Raises the event unless an update is in progress.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (this._updateDepth > 0)
            {
                this._changedDuringUpdate = true;
                return;
            }
            base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Raises the event unless an update is in progress.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this._updateDepth > 0)
                return;
            base.OnPropertyChanged(e);
        }
        #endregion // Overrides
    }
}

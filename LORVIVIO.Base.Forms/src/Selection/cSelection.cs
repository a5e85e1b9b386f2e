using System;
using System.Collections;
using LORVIVIO.Base;

namespace LORVIVIO.Base.Selection
{
    /// <summary>
    /// Represents a selection of objects.
    /// </summary>
    public class cSelection<T> : CollectionBase
    {
        #region Events ~ Public (interface)

        /// <summary>
        /// Selection has been changed (objects added/removed).
        /// </summary>
        public event EventHandler<cSelectionEventArgs> SelectionChangedEvent;

        #endregion

        #region Properties ~ ICollection<> Interface

        public bool IsReadOnly
        {
            get { return (List.IsReadOnly); }
        }

        /// <summary>
        /// Each write raises SelectionChangedEvent with a snapshot taken before the change.
        /// </summary>
        public T this[int index]
        {
            get { return ((T)List[index]); }
            set
            {
                Object[] previousSelection = InnerList.ToArray();
                List[index] = value;
                RaiseSelectionChangedEvent(previousSelection);
            }
        }

        #endregion // Properties ~ ICollection<> Interface

        #region Controller Methods

        /// <summary>
        /// Default constructor
        /// </summary>
        public cSelection()
            : base()
        {
        }

        /// <summary>
        /// Convenience constructor with known capacity
        /// </summary>
        public cSelection(int capacity)
            : base(capacity)
        {
        }

        #endregion // Controller Methods

        #region ICollection<> Interface Methods

        /// <summary>
        /// A null item is skipped, but the change event is still raised with an unchanged
        /// selection.
        /// </summary>
        public void Add(T obj)
        {
            Object[] previousSelection = InnerList.ToArray();
            if (null != obj)
                List.Add(obj);
            RaiseSelectionChangedEvent(previousSelection);
        }

        public bool Contains(T item)
        {
            return (List.Contains(item));
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            List.CopyTo(array, arrayIndex);
        }

        public void Remove(T obj)
        {
            Object[] previousSelection = InnerList.ToArray();
            List.Remove(obj);
            RaiseSelectionChangedEvent(previousSelection);
        }

        #endregion // ICollection<> Interface Methods

        #region IList<> Methods

        public int IndexOf(T item)
        {
            return (List.IndexOf(item));
        }

        public void Insert(int index, T item)
        {
            Object[] previousSelection = InnerList.ToArray();
            List.Insert(index, item);
            RaiseSelectionChangedEvent(previousSelection);
        }

        #endregion // IList<> Methods

        #region My Methods

        /// <summary>
        /// Unlike Add(T), nulls are not filtered here, and PreviousSelection is reported as null
        /// rather than as a snapshot.
        /// </summary>
        public void Add(System.Collections.Generic.List<T> objs)
        {
            foreach (T obj in objs)
                List.Add(obj);
            RaiseSelectionChangedEvent(null);
        }

        /// <summary>
        /// Raises a single change event for the whole replacement, not one per item. For example,
        /// replacing {a,b} with {c} reports Previous={a,b} and Selection={c}.
        /// </summary>
        public void Replace(System.Collections.Generic.List<T> objs)
        {
            Object[] previousSelection = InnerList.ToArray();
            List.Clear();
            foreach (T obj in objs)
                List.Add(obj);
            RaiseSelectionChangedEvent(previousSelection);
        }

        #endregion // My Methods ~ Public Interface.

        #region Collection Base Methods

        /// <summary>
        /// Clear triggers this hook; the snapshot must be taken before base.OnClear so that
        /// PreviousSelection holds the cleared items.
        /// </summary>
        protected override void OnClear()
        {
            m_ClearPreviousSelection = InnerList.ToArray();
            base.OnClear();
        }

        /// <summary>
        /// Raises the change event once the inner list has been emptied.
        /// </summary>
        protected override void OnClearComplete()
        {
            base.OnClearComplete();
            Object[] previousSelection = m_ClearPreviousSelection;
            m_ClearPreviousSelection = null;
            RaiseSelectionChangedEvent(previousSelection);
        }

        /// <summary>
        /// Selection held between OnClear and OnClearComplete.
        /// </summary>
        private Object[] m_ClearPreviousSelection;

        #endregion // Collection Base Methods

        #region Private Methods

        /// <summary>
        /// Raise the Selection Changed Event
        /// </summary>
        private void RaiseSelectionChangedEvent(Object[] previousSelection)
        {
            // Selection is a fresh array, so handlers cannot change the collection through it.
            if (null != SelectionChangedEvent)
                SelectionChangedEvent(this,
                    new cSelectionEventArgs(InnerList.ToArray(), previousSelection));
        }

        #endregion // Private Methods
    }

    /// <summary>
    /// cSelection Event Args defining previous selection (array) and
    /// current selection (array).
    /// </summary>
    public class cSelectionEventArgs : EventArgs
    {
        #region Member Data

        /// <summary>
        /// Current selection.
        /// </summary>
        private Object[] m_Selection;

        /// <summary>
        /// Previous selection.
        /// </summary>
        private Object[] m_PrevSelection;

        #endregion // Member Data

        #region Properties

        /// <summary>
        /// Returns the Selection that we have changed to.
        /// </summary>
        public Object[] Selection
        {
            get { return (m_Selection); }
        }

        /// <summary>
        /// Returns the Previous Selection (that has been replaced).
        /// </summary>
        public Object[] PreviousSelection
        {
            get { return (m_PrevSelection); }
        }
        #endregion

        #region Constructor(s)

        /// <summary>
        /// Selection Changed Confirm from an array of objects and an 
        /// array of previous objects.
        /// </summary>
        /// <param name="selection">Selection of objects.</param>
        /// <param name="previous">Previous selection of objects.</param>
        public cSelectionEventArgs(Object[] selection, Object[] previous)
        {
            m_Selection = selection;
            m_PrevSelection = previous;
        }
        #endregion // Constructor(s)
    }
}

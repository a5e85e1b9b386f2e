/*
 * Base for layout nodes that hold child nodes. Every list member, generic or not, forwards to a
 * LayoutItemCollection bound to this node, so adds and replacements go through its null and
 * IsChildAllowed checks and set each child's Parent. Subclasses decide which children are allowed
 * through IsChildAllowed. Resolve normalises the subtree after loading: it resolves the children,
 * drops a node left empty and collapses a node whose only child has the same type.
 */
using System.Collections;
using System.Collections.Generic;

namespace LORVIVIO.Editor.UI.Docking.Layout
{
    public abstract class LayoutItemParent :
        LayoutItem,
        IList<LayoutItem>,
        IList
    {
        #region Fields
        /// <summary>
        /// Built with this node as owner, so the collection calls back into IsChildAllowed before
        /// inserts and replacements and into OnChildrenChanged after changes.
        /// </summary>
        private readonly LayoutItemCollection _children;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutItemParent"/> class.
        /// </summary>
        protected LayoutItemParent()
        {
            _children = new LayoutItemCollection(this);
        }
        #endregion

        public abstract bool CanPromoteSingleItem { get; }

        #region Properties
        public int Count
        {
            get { return _children.Count; }
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        bool IList.IsReadOnly
        {
            get { return false; }
        }

        bool ICollection<LayoutItem>.IsReadOnly
        {
            get { return false; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            // Locking uses the inner collection's SyncRoot, the same object that guards the
            // children.
            get { return ((IList)_children).SyncRoot; }
        }

        public LayoutItem this[int index]
        {
            get
            {
                return _children[index];
            }
            set
            {
                // Assignment goes through the collection's SetItem, which throws on null or on a
                // disallowed type and moves the Parent from the old child to the new one.
                _children[index] = value;
            }
        }

        object IList.this[int index]
        {
            get
            {
                return _children[index];
            }
            set
            {
                // A value that is not a LayoutItem fails at this cast with InvalidCastException; a
                // null value reaches the collection and is rejected there.
                _children[index] = (LayoutItem)value;
            }
        }
        #endregion

        public void Add(LayoutItem item)
        {
            _children.Add(item);
        }

        public void AddRange(IEnumerable<LayoutItem> items)
        {
            _children.AddRange(items);
        }

        public void Clear()
        {
            _children.Clear();
        }

        public void RemoveAt(int index)
        {
            _children.RemoveAt(index);
        }

        /// <summary>
        /// Called by the collection after each insert, removal, replacement and clear; the default
        /// does nothing. It is not called while Resolve rebuilds the list, because that path uses
        /// the base collection methods directly.
        /// </summary>
        internal virtual void OnChildrenChanged()
        {
        }

        /// <inheritdoc/>
        internal override LayoutItem Resolve(LayoutItemParent parent, HashSet<string> identifiers)
        {
            // The collection empties itself and re-adds each child's resolved form, dropping
            // children that resolve to null, such as a tool window whose Id was already seen or a
            // group left empty.
            _children.Resolve(identifiers);
            if (_children.Count == 0)
            {
                // Returning null tells the parent collection to drop this node altogether.
                return null;
            }

            // Only the exact same type collapses. For example, a LayoutGroup whose only child is a
            // LayoutGroup is replaced by that child, which keeps its own Length and is reparented
            // by the caller's collection; a LayoutGroup holding one LayoutToolWindowGroup is kept.
            if (_children.Count == 1 && GetType() == _children[0].GetType())
            {
                return _children[0];
            }

            return this;
        }

        int IList.Add(object item)
        {
            // The non-generic Add goes through the collection's IList implementation, which checks
            // that the object is a LayoutItem and then uses the same InsertItem checks as the
            // typed Add.
            return ((IList)_children).Add(item);
        }

        void ICollection<LayoutItem>.Add(LayoutItem item)
        {
            _children.Add(item);
        }

        void IList.Clear()
        {
            _children.Clear();
        }

        void ICollection<LayoutItem>.Clear()
        {
            _children.Clear();
        }

        bool IList.Contains(object item)
        {
            return ((IList)_children).Contains(item);
        }

        bool ICollection<LayoutItem>.Contains(LayoutItem item)
        {
            return _children.Contains(item);
        }

        void ICollection.CopyTo(System.Array array, int index)
        {
            ((IList)_children).CopyTo(array, index);
        }

        void ICollection<LayoutItem>.CopyTo(LayoutItem[] array, int arrayIndex)
        {
            _children.CopyTo(array, arrayIndex);
        }

        IEnumerator<LayoutItem> IEnumerable<LayoutItem>.GetEnumerator()
        {
            return _children.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _children.GetEnumerator();
        }

        int IList<LayoutItem>.IndexOf(LayoutItem item)
        {
            return _children.IndexOf(item);
        }

        int IList.IndexOf(object item)
        {
            return ((IList)_children).IndexOf(item);
        }

        void IList.Insert(int index, object item)
        {
            ((IList)_children).Insert(index, item);
        }

        void IList<LayoutItem>.Insert(int index, LayoutItem item)
        {
            _children.Insert(index, item);
        }

        void IList.Remove(object item)
        {
            ((IList)_children).Remove(item);
        }

        bool ICollection<LayoutItem>.Remove(LayoutItem item)
        {
            return _children.Remove(item);
        }

        void IList.RemoveAt(int index)
        {
            _children.RemoveAt(index);
        }

        void IList<LayoutItem>.RemoveAt(int index)
        {
            _children.RemoveAt(index);
        }

        internal abstract bool IsChildAllowed(LayoutItem item);
    } // LORVIVIO.Editor.UI.Docking.Layout.LayoutItemParent {Class}
} // LORVIVIO.Editor.UI.Docking.Layout {Namespace}

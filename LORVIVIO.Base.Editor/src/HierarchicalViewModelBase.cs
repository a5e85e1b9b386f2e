using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LORVIVIO.Base.Editor.Command;

namespace LORVIVIO.Base.Editor
{
    /// <summary>
    /// Base class for view models shown in a tree. Children is reached through
    /// <see cref="IHierarchicalViewModel"/>, so derived view models can show children of their own
    /// type under the same name.
    /// </summary>
    public abstract class HierarchicalViewModelBase : ViewModelBase, IHierarchicalViewModel
    {
        #region Member Data
        /// <summary>
        /// The private field used for the <see cref="IsExpanded"/> property.
        /// </summary>
        private bool m_isExpanded;

        /// <summary>
        /// The private field used for the <see cref="Parent"/> property.
        /// </summary>
        private IViewModel m_parent;

        /// <summary>
        /// The private field used for the Children property.
        /// </summary>
        private ICollection<IViewModel> m_children = new ObservableCollection<IViewModel>();
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Check if the View Model is expanded
        /// </summary>
        public bool IsExpanded
        {
            get { return m_isExpanded; }
            set
            {
                SetPropertyValue(value, () => this.IsExpanded,
                    new PropertySetDelegate(delegate(Object newValue) { m_isExpanded = (bool)newValue; }));
            }
        }

        /// <summary>
        /// The parent view model; null for a root element.
        /// </summary>
        public IViewModel Parent
        {
            get { return m_parent; }
            set
            {
                SetPropertyValue(value, () => this.Parent,
                    new PropertySetDelegate(delegate(Object newValue) { m_parent = (IViewModel)newValue; }));
            }
        }

        /// <summary>
        /// Returns this elements children
        /// </summary>
        ICollection<IViewModel> IHierarchicalViewModel.Children
        {
            get { return m_children; }
            set { m_children = value; }
        }
        #endregion // Properties

        #region Public Methods
        /// <summary>
        /// Returns the first child whose string form is the name; null if there is none.
        /// </summary>
        /// <param name="name">Name of the child</param>
        public virtual IViewModel GetChildWithString(string name)
        {
            if (m_children == null)
                return null;

            foreach (IViewModel child in m_children)
            {
                if (child != null && String.Equals(child.ToString(), name))
                    return child;
            }
            return null;
        }
        #endregion // Public Methods
    } // HierarchicalViewModelBase
} // LORVIVIO.Base.Editor

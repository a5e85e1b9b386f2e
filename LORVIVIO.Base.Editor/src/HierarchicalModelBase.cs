using System.ComponentModel;

namespace LORVIVIO.Base.Editor
{
    /// <summary>
    /// Base class for models that sit in a tree under a parent model. A change marks the parents
    /// modified too, and undo/redo commands of a model that is not paired with a command manager
    /// itself go to its parent, so a whole tree shares the history of the model at its root. A
    /// model also counts as batching while its parent is.
    /// </summary>
    public abstract class HierarchicalModelBase : ModelBase, IHierarchicalModel
    {
        #region Member Data
        /// <summary>
        /// The private field used for the <see cref="ParentModel"/> property.
        /// </summary>
        private IModel m_parentModel;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// The model this one belongs to; null at the root of a tree.
        /// </summary>
        [Browsable(false)]
        public IModel ParentModel
        {
            get { return m_parentModel; }
            set { m_parentModel = value; }
        }

        /// <summary>
        /// Indicates whether an undo/redo block is open on this model or on one above it.
        /// </summary>
        [Browsable(false)]
        public override bool IsBatching
        {
            get { return base.IsBatching || (m_parentModel != null && m_parentModel.IsBatching); }
        }

        /// <summary>
        /// The parent model.
        /// </summary>
        internal override IModel UpstreamModel
        {
            get { return m_parentModel; }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="HierarchicalModelBase"/> class.
        /// </summary>
        /// <param name="parent">The parent model; null for a root.</param>
        protected HierarchicalModelBase(IModel parent)
        {
            m_parentModel = parent;
        }
        #endregion // Constructor(s)
    } // HierarchicalModelBase
} // LORVIVIO.Base.Editor

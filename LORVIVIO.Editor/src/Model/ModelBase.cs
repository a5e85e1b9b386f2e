using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// Provides a base class for model objects: a parent in the model hierarchy, the undo engine
    /// inherited from it, cloning and equality.
    /// </summary>
    public abstract class ModelBase :
        NotifyPropertyChangedBase, IModel, IUndoEngineProvider, ICloneable, IEquatable<IModel>
    {
        #region Fields
        private IModel _parent;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="ModelBase"/> class.
        /// </summary>
        /// <param name="parent">
        /// The model that owns this one, or null for a root model.
        /// </param>
        protected ModelBase(IModel parent)
        {
            _parent = parent;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the model that owns this one.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public IModel Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Gets the undo engine of this model, which by default is its parent's.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public virtual UndoEngine UndoEngine
        {
            get { return (_parent as IUndoEngineProvider)?.UndoEngine; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Moves this model under the specified parent.
        /// </summary>
        public void ChangeParent(IModel parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Creates a deep copy of this model.
        /// </summary>
        public object Clone()
        {
            return this.DeepClone();
        }

        /// <summary>
        /// When overridden creates a deep copy of this model.
        /// </summary>
        public abstract object DeepClone();

        /// <summary>
        /// Determines whether this model equals the specified one.
        /// </summary>
        public bool Equals(IModel other)
        {
            return this.EqualsCore(other);
        }

        /// <summary>
        /// Resets the model to its initial values.
        /// </summary>
        public virtual void Reset()
        {
        }

        /// <summary>
        /// When overridden determines whether this model equals the specified one.
        /// </summary>
        protected abstract bool EqualsCore(IModel other);
        #endregion
    } // LORVIVIO.Editor.Model.ModelBase {Class}
} // LORVIVIO.Editor.Model {Namespace}

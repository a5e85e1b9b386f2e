using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using LORVIVIO.Base.Editor.Command;

namespace LORVIVIO.Base.Editor
{
    /// <summary>
    /// Base class for editor models. Properties are set through SetPropertyValue, which raises
    /// PropertyChanging/PropertyChanged, marks the model (and the models above it) modified and,
    /// for the form that takes a setter, hands an undo/redo command to the command manager the
    /// model is paired with (see <see cref="ModelCommandManagerPair"/>).
    /// 
    /// The property attributes in LORVIVIO.Base.Editor.Command steer this:
    ///  - DontRegister: the change is not registered for undo/redo.
    ///  - CollapsableProperty: consecutive changes of the property merge into one undo step when
    ///    the attribute's Collapse agrees.
    ///  - NotDirtyProperty: the change does not mark the model modified.
    ///  - UndoableProperty / UndoableCollectionProperty on a model collection property: changes
    ///    to the collection's contents are registered for undo/redo.
    /// </summary>
    [Serializable]
    public abstract class ModelBase : IModel, IModelCommandManager, IModelUndoRedoProperties
    {
        #region Events
        /// <summary>
        /// Raised before a property changes.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Raised after a property changes, and for collection changes, undo/redo and completed
        /// undo/redo blocks (see the Editor*EventArgs classes).
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when <see cref="IsModified"/> changes.
        /// </summary>
        [field: NonSerialized]
        public event ModifiedStateChangedEventHandler ModifiedStateChanged;
        #endregion // Events

        #region Member Data
        /// <summary>
        /// The private field used for the <see cref="IsModified"/> property.
        /// </summary>
        private bool m_isModified;

        /// <summary>
        /// The command manager callback set by <see cref="ModelCommandManagerPair"/>.
        /// </summary>
        [NonSerialized]
        private NotifyUndoCommand m_notifyCommand;

        /// <summary>
        /// The undo/redo blocks open on this model, innermost on top.
        /// </summary>
        [NonSerialized]
        private Stack<CompositeUndoRedoCommand> m_openBlocks;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Indicates whether the model has been modified since the last save operation.
        /// </summary>
        [Browsable(false)]
        public bool IsModified
        {
            get { return m_isModified; }
            set
            {
                if (m_isModified == value)
                    return;

                m_isModified = value;
                this.SendModifiedStateChangedEvent(new ModifiedStateChangedEventArgs(value));
            }
        }

        /// <summary>
        /// Indicates whether an undo/redo block is open on the model.
        /// </summary>
        [Browsable(false)]
        public virtual bool IsBatching
        {
            get { return m_openBlocks != null && m_openBlocks.Count > 0; }
        }

        /// <summary>
        /// The model above this one, which is marked modified with it and receives its undo/redo
        /// commands when it is not paired with a command manager itself; none for a plain model.
        /// </summary>
        internal virtual IModel UpstreamModel
        {
            get { return null; }
        }

        /// <summary>
        /// The command manager callback, set when the model is paired with a manager.
        /// </summary>
        NotifyUndoCommand IModelCommandManager.NotifyCommand
        {
            get { return m_notifyCommand; }
            set { m_notifyCommand = value; }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="ModelBase"/> class, unmodified.
        /// </summary>
        protected ModelBase()
        {
        }
        #endregion // Constructor(s)

        #region IModel Methods
        /// <summary>
        /// Sends off an PropertyChangedEvent to all listeners
        /// </summary>
        public void SendPropertyChangedEvent(EditorPropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Sends off an CompositeChangedEvent to all listeners, through PropertyChanged.
        /// </summary>
        public void SendCompositePropertyChangedEvent(EditorCompositeChangedEventArgs e)
        {
            this.SendPropertyChangedEvent(e);
        }

        /// <summary>
        /// Sends off an CollectionChangedEvent to all listeners, through PropertyChanged.
        /// </summary>
        public void SendCollectionChangedEvent(EditorCollectionChangedEventArgs e)
        {
            this.SendPropertyChangedEvent(e);
        }

        /// <summary>
        /// Sends off an ModifiedStateChanged event to all listeners
        /// </summary>
        public void SendModifiedStateChangedEvent(ModifiedStateChangedEventArgs e)
        {
            ModifiedStateChangedEventHandler handler = this.ModifiedStateChanged;
            if (handler != null)
                handler(this, e);
        }
        #endregion // IModel Methods

        #region IModelUndoRedoProperties Methods
        /// <summary>
        /// Opens an undo/redo block: commands issued until the matching FinishUndoRedoBlock are
        /// undone and redone as one step. Blocks nest.
        /// </summary>
        void IModelUndoRedoProperties.StartUndoRedoBlock(string tag)
        {
            if (m_openBlocks == null)
                m_openBlocks = new Stack<CompositeUndoRedoCommand>();
            m_openBlocks.Push(new CompositeUndoRedoCommand(this, tag));
        }

        /// <summary>
        /// Closes the innermost block. An empty block is dropped, a nested one becomes one step of
        /// the block around it, and an outermost one is issued as a command and announced with a
        /// composite change.
        /// </summary>
        void IModelUndoRedoProperties.FinishUndoRedoBlock()
        {
            CompositeUndoRedoCommand block = m_openBlocks.Pop();
            if (block.Children.Count == 0)
                return;

            if (m_openBlocks.Count > 0)
            {
                m_openBlocks.Peek().Children.Push(block);
                return;
            }

            this.NotifyUndoRedoCommand(block, false);
            this.SendCompositePropertyChangedEvent(new EditorCompositeChangedEventArgs(this, block));
        }
        #endregion // IModelUndoRedoProperties Methods

        #region Protected Methods
        /// <summary>
        /// Sets a property through its setter delegate and registers the change for undo/redo; the
        /// previous value is read from the property.
        /// </summary>
        /// <param name="newValue">The value to set.</param>
        /// <param name="property">The property, as () => this.Property.</param>
        /// <param name="setter">Writes the property's backing field; also used by undo/redo.</param>
        protected void SetPropertyValue<T>(T newValue, Expression<Func<T>> property, PropertySetDelegate setter)
        {
            PropertyInfo info = GetPropertyInfo(property);
            this.SetPropertyValue(newValue, (T)info.GetValue(this, null), info, setter);
        }

        /// <summary>
        /// Sets a property through its setter delegate and registers the change for undo/redo,
        /// with the previous value given by the caller.
        /// </summary>
        /// <param name="newValue">The value to set.</param>
        /// <param name="oldValue">The property's current value.</param>
        /// <param name="property">The property, as () => this.Property.</param>
        /// <param name="setter">Writes the property's backing field; also used by undo/redo.</param>
        protected void SetPropertyValue<T>(T newValue, T oldValue, Expression<Func<T>> property, PropertySetDelegate setter)
        {
            this.SetPropertyValue(newValue, oldValue, GetPropertyInfo(property), setter);
        }

        /// <summary>
        /// Sets a backing field and raises the change for each of the named properties (the
        /// first is the property being set, the others depend on it). This form has no setter
        /// delegate, so it is not registered for undo/redo.
        /// </summary>
        /// <returns>False when the field already held the value, and nothing was done.</returns>
        protected bool SetPropertyValue<T>(ref T field, T value, params string[] propertyNames)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            T oldValue = field;
            foreach (string propertyName in propertyNames)
                this.OnPropertyChanging(propertyName);

            field = value;

            PropertyInfo info = (propertyNames.Length > 0 ? this.FindProperty(propertyNames[0]) : null);
            if (info == null || !info.IsDefined(typeof(NotDirtyProperty), true))
                this.MarkModified();

            for (int i = 0; i < propertyNames.Length; ++i)
            {
                if (i == 0)
                    this.SendPropertyChangedEvent(new ModelPropertyChangedEventArgs<T>(this, propertyNames[0], oldValue, value));
                else
                    this.OnPropertyChanged(propertyNames[i]);
            }
            return true;
        }

        /// <summary>
        /// Raises PropertyChanged for a property whose value changed outside SetPropertyValue.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            this.SendPropertyChangedEvent(new EditorPropertyChangedEventArgs(this, propertyName));
        }
        #endregion // Protected Methods

        #region Internal Methods
        /// <summary>
        /// Called by a model collection this model owns after its contents changed: marks the
        /// model modified, registers the change for undo/redo when the collection property is
        /// marked undoable, and raises the collection change.
        /// </summary>
        /// <param name="propertyName">The collection's property name on this model.</param>
        /// <param name="before">The contents before the change.</param>
        /// <param name="after">The contents after the change.</param>
        /// <param name="restore">Puts given contents back into the collection.</param>
        /// <param name="e">The change as the collection reported it.</param>
        internal void OnModelCollectionChanged(string propertyName, object before, object after,
            PropertySetDelegate restore, NotifyCollectionChangedEventArgs e)
        {
            PropertyInfo info = this.FindProperty(propertyName);
            if (info == null || !info.IsDefined(typeof(NotDirtyProperty), true))
                this.MarkModified();

            if (info != null && (info.IsDefined(typeof(UndoableProperty), true) || info.IsDefined(typeof(UndoableCollectionProperty), true)))
                this.NotifyUndoRedoCommand(new AtomicUndoRedoCommand(this, info, restore, before, after), false);

            this.SendCollectionChangedEvent(new EditorCollectionChangedEventArgs(this, propertyName, e));
        }

        /// <summary>
        /// Hands an undo/redo command on: into the innermost open block, else to the paired
        /// command manager (with the model's modified state), else to the model above.
        /// </summary>
        internal void NotifyUndoRedoCommand(IUndoRedoCommand command, bool collapsable)
        {
            if (m_openBlocks != null && m_openBlocks.Count > 0)
            {
                m_openBlocks.Peek().Children.Push(command);
                return;
            }

            if (m_notifyCommand != null)
            {
                command.ModifiedState = this.IsModified;
                m_notifyCommand(this, command, collapsable);
                return;
            }

            IModel upstream = this.UpstreamModel;
            if (upstream is ModelBase)
            {
                (upstream as ModelBase).NotifyUndoRedoCommand(command, collapsable);
            }
            else if (upstream is IModelCommandManager && (upstream as IModelCommandManager).NotifyCommand != null)
            {
                command.ModifiedState = upstream.IsModified;
                (upstream as IModelCommandManager).NotifyCommand(upstream, command, collapsable);
            }
        }

        /// <summary>
        /// Gets the property a () => this.Property expression names.
        /// </summary>
        internal static PropertyInfo GetPropertyInfo<T>(Expression<Func<T>> property)
        {
            MemberExpression member = property.Body as MemberExpression;
            PropertyInfo info = (member == null ? null : member.Member as PropertyInfo);
            if (info == null)
                throw new ArgumentException("The expression must name a property, as () => this.Property.", "property");
            return info;
        }
        #endregion // Internal Methods

        #region Private Methods
        /// <summary>
        /// Shared body of the setter-delegate forms of SetPropertyValue.
        /// </summary>
        private void SetPropertyValue<T>(T newValue, T oldValue, PropertyInfo info, PropertySetDelegate setter)
        {
            if (EqualityComparer<T>.Default.Equals(oldValue, newValue))
                return;

            this.OnPropertyChanging(info.Name);
            setter(newValue);

            if (!info.IsDefined(typeof(NotDirtyProperty), true))
                this.MarkModified();

            if (!info.IsDefined(typeof(DontRegister), true))
            {
                CollapsableProperty collapsable = (CollapsableProperty)Attribute.GetCustomAttribute(info, typeof(CollapsableProperty), true);
                this.NotifyUndoRedoCommand(new AtomicUndoRedoCommand(this, info, setter, oldValue, newValue),
                    collapsable != null && collapsable.Collapse(oldValue, newValue));
            }

            this.SendPropertyChangedEvent(new ModelPropertyChangedEventArgs<T>(this, info.Name, oldValue, newValue));
        }

        /// <summary>
        /// Marks this model and every model above it modified.
        /// </summary>
        private void MarkModified()
        {
            IModel model = this;
            while (model != null)
            {
                model.IsModified = true;
                model = (model is ModelBase ? (model as ModelBase).UpstreamModel : null);
            }
        }

        /// <summary>
        /// Raises PropertyChanging.
        /// </summary>
        private void OnPropertyChanging(string propertyName)
        {
            PropertyChangingEventHandler handler = this.PropertyChanging;
            if (handler != null)
                handler(this, new PropertyChangingEventArgs(propertyName));
        }

        /// <summary>
        /// Finds a property of the model by name, the most derived one when a property is hidden.
        /// </summary>
        private PropertyInfo FindProperty(string propertyName)
        {
            return this.GetType()
                .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(p => p.Name == propertyName);
        }
        #endregion // Private Methods
    } // ModelBase
} // LORVIVIO.Base.Editor

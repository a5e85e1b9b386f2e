using System.Reflection;

namespace LORVIVIO.Base.Editor.Command
{
    /// <summary>
    /// Undo/redo step for one property change on one model. Undo writes PreviousValue back
    /// through the setter, redo writes NewValue.
    /// </summary>
    internal sealed class AtomicUndoRedoCommand : IAtomicUndoRedoCommand
    {
        #region Properties
        /// <summary>
        /// The property name.
        /// </summary>
        public string Tag
        {
            get { return this.Property.Name; }
        }

        /// <summary>
        /// The modified state of the model after the change.
        /// </summary>
        public bool ModifiedState { get; set; }

        /// <summary>
        /// The model whose property changed.
        /// </summary>
        public IModel Sender { get; private set; }

        /// <summary>
        /// The value before the change.
        /// </summary>
        public object PreviousValue { get; private set; }

        /// <summary>
        /// The value after the change.
        /// </summary>
        public object NewValue { get; private set; }

        /// <summary>
        /// The property that changed.
        /// </summary>
        public PropertyInfo Property { get; private set; }

        /// <summary>
        /// Writes a value to the property's storage without going through change tracking.
        /// </summary>
        public PropertySetDelegate Setter { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="AtomicUndoRedoCommand"/> class.
        /// </summary>
        public AtomicUndoRedoCommand(IModel sender, PropertyInfo property, PropertySetDelegate setter, object previousValue, object newValue)
        {
            this.Sender = sender;
            this.Property = property;
            this.Setter = setter;
            this.PreviousValue = previousValue;
            this.NewValue = newValue;
        }
        #endregion // Constructor(s)
    } // AtomicUndoRedoCommand
} // LORVIVIO.Base.Editor.Command

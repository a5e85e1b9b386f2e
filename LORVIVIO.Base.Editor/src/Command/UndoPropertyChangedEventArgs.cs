namespace LORVIVIO.Base.Editor.Command
{
    /// <summary>
    /// Untyped property change raised by a model when an undo or redo writes a property back.
    /// OldValue is the value the undo/redo replaced and NewValue the value it wrote.
    /// </summary>
    public class UndoPropertyChangedEventArgs : EditorPropertyChangedEventArgs
    {
        #region Properties
        /// <summary>
        /// The value before the undo/redo.
        /// </summary>
        public object OldValue { get; private set; }

        /// <summary>
        /// The value the undo/redo wrote.
        /// </summary>
        public object NewValue { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="UndoPropertyChangedEventArgs"/> class.
        /// </summary>
        public UndoPropertyChangedEventArgs(IModel model, string propertyName, object oldValue, object newValue)
            : base(model, propertyName)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }
        #endregion // Constructor(s)
    } // UndoPropertyChangedEventArgs
} // LORVIVIO.Base.Editor.Command

using System.ComponentModel;

namespace LORVIVIO.Base.Editor
{
    /// <summary>
    /// Property change arguments raised through <see cref="INotifyPropertyChanged.PropertyChanged"/>
    /// by editor models; they name the model the change was made on, so listeners hooked to a whole
    /// tree can tell where it came from. The more specific editor changes (typed values, undo/redo,
    /// collections, composite blocks) derive from this class.
    /// </summary>
    public class EditorPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        #region Properties
        /// <summary>
        /// The model whose property changed.
        /// </summary>
        public IModel Model { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="EditorPropertyChangedEventArgs"/> class.
        /// </summary>
        /// <param name="model">The model whose property changed.</param>
        /// <param name="propertyName">The name of the changed property.</param>
        public EditorPropertyChangedEventArgs(IModel model, string propertyName)
            : base(propertyName)
        {
            this.Model = model;
        }
        #endregion // Constructor(s)
    } // EditorPropertyChangedEventArgs
} // LORVIVIO.Base.Editor

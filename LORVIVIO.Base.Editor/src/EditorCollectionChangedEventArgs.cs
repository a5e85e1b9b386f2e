using System.Collections.Specialized;

namespace LORVIVIO.Base.Editor
{
    /// <summary>
    /// Raised on the owning model when the contents of one of its model collections change; the
    /// property name is the collection's name on the owner.
    /// </summary>
    public class EditorCollectionChangedEventArgs : EditorPropertyChangedEventArgs
    {
        #region Properties
        /// <summary>
        /// The change as the collection reported it.
        /// </summary>
        public NotifyCollectionChangedEventArgs CollectionChangedArgs { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="EditorCollectionChangedEventArgs"/> class.
        /// </summary>
        /// <param name="model">The model that owns the collection.</param>
        /// <param name="propertyName">The name of the collection property on the owner.</param>
        /// <param name="collectionChangedArgs">The change as the collection reported it.</param>
        public EditorCollectionChangedEventArgs(IModel model, string propertyName, NotifyCollectionChangedEventArgs collectionChangedArgs)
            : base(model, propertyName)
        {
            this.CollectionChangedArgs = collectionChangedArgs;
        }
        #endregion // Constructor(s)
    } // EditorCollectionChangedEventArgs
} // LORVIVIO.Base.Editor

namespace LORVIVIO.Editor.Collections
{
    /// <summary>
    /// When implemented defines a generic collection interface that fires a event when the
    /// contained collection is about to change.
    /// </summary>
    public interface INotifyCollectionChanging
    {
        #region Events
        /// <summary>
        /// Occurs when the collection is about to change.
        /// </summary>
        event NotifyCollectionChangingEventHandler CollectionChanging;
        #endregion Events
    } // LORVIVIO.Editor.Collections.INotifyCollectionChanging {Interface}
} // LORVIVIO.Editor.Collections {Namespace}

namespace LORVIVIO.Base.Collections
{
    /// <summary>
    /// Defines a NotifyCollectionChanging event that occurs when the content of a 
    /// collection changes.
    /// </summary>
    internal interface INotifyCollectionChanging
    {
        /// <summary>
        /// Occurs when the content of the collection is about to change.
        /// </summary>
        event NotifyCollectionChangingEventHandler CollectionChanging;
    }
}

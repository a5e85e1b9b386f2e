namespace LORVIVIO.Base.Collections
{
    /// <summary>
    /// Describes the action that is going to occur when notifying of a collection changing.
    /// </summary>
    public enum NotifyCollectionChangingAction
    {
        /// <summary>
        /// One or more items are going to be added to the collection.
        /// </summary>
        Add = 0,
        
        /// <summary>
        /// One or more items are going to be removed to the collection.
        /// </summary>
        Remove = 1,
        
        /// <summary>
        /// One or more items are going to be replaced in the collection.
        /// </summary>
        Replace = 2,
        
        /// <summary>
        /// The contents of the collection are going to be cleared.
        /// </summary>
        Reset = 3
    }
}

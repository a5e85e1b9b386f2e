namespace LORVIVIO.Base.Collections
{
    using System;

    /// <summary>
    /// Represents the method that will handle the CollectionChanging event raised
    /// when adding or removing items from a collection.
    /// </summary>
    /// <param name="sender">
    /// The object that raised the event.
    /// </param>
    /// <param name="e">
    /// A NotifyCollectionChangingEventArgs that contains the event data.
    /// </param>
    public delegate void NotifyCollectionChangingEventHandler(
        Object sender, NotifyCollectionChangingEventArgs e);
}

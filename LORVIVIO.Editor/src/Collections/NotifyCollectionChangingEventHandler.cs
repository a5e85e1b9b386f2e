namespace LORVIVIO.Editor.Collections
{
    /// <summary>
    /// Represents the method that will handle the
    /// LORVIVIO.Editor.Collections.INotifyCollectionChanging.CollectionChanging event.
    /// </summary>
    /// <param name="sender">The object that raised the event.</param>
    /// <param name="e">Arguments associated with the event.</param>
    public delegate void NotifyCollectionChangingEventHandler(object sender, NotifyCollectionChangingEventArgs e);
} // LORVIVIO.Editor.Collections {Namespace}

namespace LORVIVIO.Base.Editor.Collections
{
    /// <summary>
    /// Defines the members that are expected to be supported in an editorcollection.
    /// </summary>
    public interface IModelObservableCollection
    {
        /// <summary>
        /// Add a range of items to the observablecollection starting at index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="collection"></param>
        void AddRange(int index, System.Collections.IEnumerable collection);

        /// <summary>
        /// Remove a range of items from the observablecollection starting at index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="collection"></param>
        void RemoveRange(int index, System.Collections.IEnumerable collection);
    }
}

using System.Collections.Specialized;

namespace LORVIVIO.Base.Editor.Collections
{
    /// <summary>
    /// Defines the members that are expected to be included by the editorcollection members.
    /// </summary>
    public interface IModelNotifyingCollection : INotifyCollectionChanged, INotifyCollectionChanging
    {

        /// <summary>
        /// Identifies the name of the collection as it appears in the owner model
        /// </summary>
        string PropertyName { get; set; }
    }
}

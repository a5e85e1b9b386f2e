/*
 * Declares a CollectionChanging event that reuses the standard collection-changed handler and
 * argument types.
 */
using System.Collections.Specialized;

namespace LORVIVIO.Base.Editor.Collections
{
    public interface INotifyCollectionChanging
    {
        event NotifyCollectionChangedEventHandler CollectionChanging;
    }
}

using System;

namespace LORVIVIO.Editor.View
{
    /// <summary>
    /// A collection whose change notifications can be held back while many changes are made,
    /// and raised once afterwards.
    /// </summary>
    public interface ISuspendableCollection
    {
        /// <summary>
        /// Holds back change notifications until the returned object is disposed.
        /// </summary>
        /// <returns>
        /// The object that ends the suspension when disposed.
        /// </returns>
        IDisposable SuspendChangeNotification();
    } // LORVIVIO.Editor.View.ISuspendableCollection {Interface}
} // LORVIVIO.Editor.View namespace

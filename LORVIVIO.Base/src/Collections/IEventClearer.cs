using System.Collections;

namespace LORVIVIO.Base.Collections
{

    /// <summary>
    /// Helper interface used to disable collection changed events on collections 
    /// that are never meant to use their event functionality.
    /// </summary>
    public interface IEventClearer
    {
        /// <summary>
        /// Removes all of the delegates currently subscribed to the
        /// collection changed event.
        /// </summary>
        /// <returns>
        /// The delegates that were removed.
        /// </returns>
        ArrayList RemoveAllHandlersOnCollectionChangedEvent();

        /// <summary>
        /// Adds a list of delegates to be become subscribed to the
        /// collection changed event.
        /// </summary>
        /// <param name="delegates">
        /// List of delegates that will become subscribed to the collection changed
        /// event.
        /// </param>
        void AddHandlersOnCollectionChangedEvent(System.Collections.ArrayList delegates);
    }

} // LORVIVIO.Base.Collections

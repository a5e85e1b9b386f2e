namespace LORVIVIO.Base.Collections
{
    /// <summary>
    /// Describes an interface that exposes basic support for notifying clients when a group
    /// of changes has been made.

    /// Usefull for deferring notifications of incremental changes to clients
    /// after the entire batch of modifications have been applied. For example, when
    /// updating a set you could avoid notifications until after the item to remove
    /// and the items to add have both been updated.
    /// </summary>
    public interface IBeginEndCollection
    {
        /// <summary>
        /// Notifies clients that multiple changes are starting.
        /// </summary>
        void BeginUpdate();

        /// <summary>
        /// Notifies clients that multiple changes occurred.
        /// </summary>
        void EndUpdate();
    }

} // LORVIVIO.Base.Collections

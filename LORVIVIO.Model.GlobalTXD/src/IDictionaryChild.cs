namespace LORVIVIO.Model.GlobalTXD
{
    /// <summary>
    /// Implemented by dictionaries that sit under a container in the global tree.
    /// </summary>
    internal interface IDictionaryChild
    {
        /// <summary>
        /// The parent container that this child is contained within
        /// </summary>
        IDictionaryContainer Parent { get; }

        /// <summary>
        /// The root object of the global txd tree.
        /// </summary>
        GlobalRoot Root { get; }
    }
} // LORVIVIO.GlobalTXD

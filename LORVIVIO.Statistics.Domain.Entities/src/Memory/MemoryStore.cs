namespace LORVIVIO.Statistics.Domain.Entities.Memory
{
    /// <summary>
    /// A streaming store of the game, by name.
    /// </summary>
    public class MemoryStore : GameAssets.GameAssetBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="MemoryStore"/> class.
        /// </summary>
        public MemoryStore()
            : base()
        {
        }
        #endregion // Constructor(s)
    } // MemoryStore
} // LORVIVIO.Statistics.Domain.Entities.Memory namespace

namespace LORVIVIO.Statistics.Domain.Entities.Memory
{
    /// <summary>
    /// A memory pool of the game, by name.
    /// </summary>
    public class MemoryPool : GameAssets.GameAssetBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="MemoryPool"/> class.
        /// </summary>
        public MemoryPool()
            : base()
        {
        }
        #endregion // Constructor(s)
    } // MemoryPool
} // LORVIVIO.Statistics.Domain.Entities.Memory namespace

namespace LORVIVIO.Statistics.Domain.Entities.Memory
{
    /// <summary>
    /// A memory heap of the game, by name.
    /// </summary>
    public class MemoryHeap : GameAssets.GameAssetBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="MemoryHeap"/> class.
        /// </summary>
        public MemoryHeap()
            : base()
        {
        }
        #endregion // Constructor(s)
    } // MemoryHeap
} // LORVIVIO.Statistics.Domain.Entities.Memory namespace

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// A variant of a mini game.
    /// </summary>
    public class MiniGameVariant : GameAssetBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="MiniGameVariant"/> class.
        /// </summary>
        public MiniGameVariant()
            : base()
        {
        }
        #endregion // Constructor(s)
    } // MiniGameVariant
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace

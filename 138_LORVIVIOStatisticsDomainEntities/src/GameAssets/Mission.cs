namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// A mission of the game.
    /// </summary>
    public class Mission : GameAssetBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="Mission"/> class.
        /// </summary>
        public Mission()
            : base()
        {
        }
        #endregion // Constructor(s)
    } // Mission
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace

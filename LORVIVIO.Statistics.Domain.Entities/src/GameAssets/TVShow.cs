namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// A TV show the game shows.
    /// </summary>
    public class TVShow : FriendlyGameAssetBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="TVShow"/> class.
        /// </summary>
        public TVShow()
            : base()
        {
        }
        #endregion // Constructor(s)
    } // TVShow
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace

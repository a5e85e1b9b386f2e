namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// A movie the game shows.
    /// </summary>
    public class Movie : GameAssetBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="Movie"/> class.
        /// </summary>
        public Movie()
            : base()
        {
        }
        #endregion // Constructor(s)
    } // Movie
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace

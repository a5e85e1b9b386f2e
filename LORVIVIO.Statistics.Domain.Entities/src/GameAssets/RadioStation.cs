namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// A radio station of the game.
    /// </summary>
    public class RadioStation : FriendlyGameAssetBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="RadioStation"/> class.
        /// </summary>
        public RadioStation()
            : base()
        {
        }
        #endregion // Constructor(s)
    } // RadioStation
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// A property the player can buy.
    /// </summary>
    public class Property : FriendlyGameAssetBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="Property"/> class.
        /// </summary>
        public Property()
            : base()
        {
        }
        #endregion // Constructor(s)
    } // Property
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace

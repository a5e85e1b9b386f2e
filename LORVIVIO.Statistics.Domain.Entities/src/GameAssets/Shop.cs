namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// A shop of the game.
    /// </summary>
    public class Shop : FriendlyGameAssetBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="Shop"/> class.
        /// </summary>
        public Shop()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// The kind of shop.
        /// </summary>
        public virtual EnumReference<LORVIVIO.Statistics.Common.ShopType> ShopType { get; set; }
        #endregion // Properties
    } // Shop
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// An item that a shop sells.
    /// </summary>
    public class ShopItem : FriendlyGameAssetBase
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="ShopItem"/> class.
        /// </summary>
        public ShopItem()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        public virtual string Category { get; set; }
        public virtual string SubCategory { get; set; }
        #endregion // Properties
    } // ShopItem
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace

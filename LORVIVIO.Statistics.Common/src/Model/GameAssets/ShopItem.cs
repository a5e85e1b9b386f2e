using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.GameAssets
{
    /// <summary>
    /// An item sold in the game's shops, with its category and sub-category (either may be null).
    /// </summary>
    [DataContract]
    public class ShopItem : FriendlyGameAsset
    {
        #region Properties
        [DataMember]
        public String Category { get; set; }

        [DataMember]
        public String SubCategory { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public ShopItem()
        {
        }

        public ShopItem(String gameName, String friendlyName, String category, String subCategory)
            : base(gameName, friendlyName)
        {
            this.Category = category;
            this.SubCategory = subCategory;
        }
        #endregion // Constructor(s)
    } // ShopItem
} // LORVIVIO.Statistics.Common.Model.GameAssets namespace

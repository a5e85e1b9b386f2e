/*
 * Game asset model for a shop, adding its ShopType to the names held by FriendlyGameAsset.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.GameAssets
{
    /// <summary>
    /// A shop in the game.
    /// </summary>
    [DataContract]
    public class Shop : FriendlyGameAsset
    {
        #region Properties
        [DataMember]
        public ShopType ShopType { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Leaves ShopType at the enum's default value.
        /// </summary>
        public Shop()
        {
        }

        /// <summary>
        /// The names are handled by the base constructor; only the shop type is stored here.
        /// </summary>
        public Shop(String gameName, String friendlyName, ShopType shopType)
            : base(gameName, friendlyName)
        {
            this.ShopType = shopType;
        }
        #endregion // Constructor(s)
    } // Shop
} // LORVIVIO.Statistics.Common.Model.GameAssets namespace

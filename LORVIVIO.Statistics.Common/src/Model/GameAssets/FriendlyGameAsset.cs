using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.GameAssets
{
    /// <summary>
    /// A game asset that also has a name to show to people.
    /// </summary>
    [DataContract]
    [KnownType(typeof(Shop))]
    [KnownType(typeof(ShopItem))]
    [KnownType(typeof(MiniGameVariant))]
    public class FriendlyGameAsset : GameAsset
    {
        #region Properties
        [DataMember]
        public String FriendlyName { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public FriendlyGameAsset()
        {
        }

        public FriendlyGameAsset(String gameName, String friendlyName)
            : base(gameName)
        {
            this.FriendlyName = friendlyName;
        }
        #endregion // Constructor(s)
    } // FriendlyGameAsset
} // LORVIVIO.Statistics.Common.Model.GameAssets namespace

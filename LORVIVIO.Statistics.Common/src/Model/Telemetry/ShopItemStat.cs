using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Stats for one item of a shop.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ShopItemStat
    {
    } // ShopItemStat
} // LORVIVIO.Statistics.Common.Model.Telemetry

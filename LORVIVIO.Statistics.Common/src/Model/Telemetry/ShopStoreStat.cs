using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using LORVIVIO.Model.Common.Report;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Holds the per-shop stats for a single day.
    /// </summary>
    [Serializable]
    [DataContract]
    [ReportType]
    public class ShopStoreStat
    {
        /// <summary>
        /// Hash identifying the shop this ShopStat is for.
        /// </summary>
        [DataMember]
        public UInt32 ShopHash { get; set; }

        [DataMember]
        public String ShopName { get; set; }

        [DataMember]
        public ShopType ShopType { get; set; }

        /// <summary>
        /// Per-item stats. 
        /// </summary>
        [DataMember]
        public List<ShopItemStat> Items { get; set; }

        /// <summary>
        /// Number of times this shop had 1 or more items purchased.
        /// </summary>
        [DataMember]
        public UInt64 TimesPurchased { get; set; }

        [DataMember]
        public UInt64 UniqueGamers { get; set; }

        [DataMember]
        public UInt64 TotalSpent { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ShopStoreStat()
        {
            // Starts empty so items can be added straight away. DataContract deserialization does
            // not run constructors, so a payload without Items leaves this null.
            this.Items = new List<ShopItemStat>();
        }

        /// <summary>
        /// Constructor, setting the shop name.
        /// </summary>
        public ShopStoreStat(String name)
            : this()
        {
            // Only the name is set here; ShopHash, ShopType and the counters keep their defaults
            // until the caller sets them.
            this.ShopName = name;
        }
    }

} // LORVIVIO.Statistics.Common.Model.Telemetry namespace

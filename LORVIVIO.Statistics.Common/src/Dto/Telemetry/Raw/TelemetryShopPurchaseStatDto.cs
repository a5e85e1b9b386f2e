using System;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Attributes;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// Telemetry stat; relating to shop purchase through cash, RP or some other
    /// currency.
    /// </summary>
    [DataContract]
    public class TelemetryShopPurchaseStatDto : TelemetryCoordStatDto
    {
        #region Properties
        /// <summary>
        /// No JSON key, so only ItemHash arrives from clients. ItemName stays null unless it is set
        /// later.
        /// </summary>
        [DataMember]
        public String ItemName { get; set; }

        [DataMember]
        [JsonValueProperty("id")]
        public uint ItemHash { get; set; }

        /// <summary>
        /// Amount spent, stored as sent in "as". No currency is recorded here.
        /// </summary>
        [DataMember]
        [JsonValueProperty("as")]
        public uint AmountSpent { get; set; }
        #endregion // Properties
    }

} // LORVIVIO.Statistics.Common.Dto.Telemetry.Raw

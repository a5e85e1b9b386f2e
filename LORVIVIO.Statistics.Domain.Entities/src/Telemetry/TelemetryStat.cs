using System;
using LORVIVIO.Statistics.Common;

namespace LORVIVIO.Statistics.Domain.Entities.Telemetry
{
    /// <summary>
    /// One stat of a telemetry stat packet. The stat's own fields differ per kind of stat, so
    /// they are kept as the stat's serialised form beside its kind.
    /// </summary>
    public class TelemetryStat : DomainEntityBase
    {
        #region Constructor(s)
        public TelemetryStat()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        public virtual TelemetryStatPacket Packet { get; set; }
        public virtual DateTime Timestamp { get; set; }
        public virtual TelemetryMetric Metric { get; set; }

        /// <summary>
        /// Name of the stat's data contract type.
        /// </summary>
        public virtual string StatType { get; set; }

        /// <summary>
        /// The stat, serialised by its data contract.
        /// </summary>
        public virtual string Data { get; set; }
        #endregion // Properties
    } // TelemetryStat
} // LORVIVIO.Statistics.Domain.Entities.Telemetry namespace

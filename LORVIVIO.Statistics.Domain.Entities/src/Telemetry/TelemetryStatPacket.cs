using System;
using System.Collections.Generic;

namespace LORVIVIO.Statistics.Domain.Entities.Telemetry
{
    /// <summary>
    /// One packet of a telemetry stat file: the submission-level fields shared by all of its
    /// stats.
    /// </summary>
    public class TelemetryStatPacket : DomainEntityBase
    {
        #region Constructor(s)
        public TelemetryStatPacket()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// The file this packet was read from.
        /// </summary>
        public virtual TelemetryStatFile StatFile { get; set; }

        /// <summary>
        /// Index of the packet in its file.
        /// </summary>
        public virtual long PacketIdx { get; set; }

        /// <summary>
        /// Submission date of the packet.
        /// </summary>
        public virtual DateTime Date { get; set; }

        public virtual long GamerId { get; set; }
        public virtual long BuildId { get; set; }
        public virtual EnumReference<LORVIVIO.Platform.Platform> Platform { get; set; }
        public virtual long LevelId { get; set; }

        /// <summary>
        /// Mission attempt the packet belongs to; null outside a mission attempt.
        /// </summary>
        public virtual ulong? AttemptIdentifier { get; set; }

        /// <summary>
        /// Multiplayer session the packet belongs to; null outside a multiplayer session.
        /// </summary>
        public virtual ulong? MultiplayerSessionId { get; set; }

        /// <summary>
        /// The stats of the packet.
        /// </summary>
        public virtual IList<TelemetryStat> Stats { get; set; }
        #endregion // Properties
    } // TelemetryStatPacket
} // LORVIVIO.Statistics.Domain.Entities.Telemetry namespace

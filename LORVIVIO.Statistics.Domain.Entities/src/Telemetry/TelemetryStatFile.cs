using System;

namespace LORVIVIO.Statistics.Domain.Entities.Telemetry
{
    /// <summary>
    /// A telemetry stat file that has been imported into the statistics server; its packets are
    /// held as <see cref="TelemetryStatPacket"/> rows.
    /// </summary>
    public class TelemetryStatFile : DomainEntityBase
    {
        #region Constructor(s)
        public TelemetryStatFile()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Path of the file the packets were read from; a file is known by its path.
        /// </summary>
        public virtual string FilePath { get; set; }

        /// <summary>
        /// Date of the earliest packet in the file.
        /// </summary>
        public virtual DateTime? Start { get; set; }

        /// <summary>
        /// Date of the latest packet in the file.
        /// </summary>
        public virtual DateTime? End { get; set; }

        /// <summary>
        /// Number of packets stored for the file.
        /// </summary>
        public virtual uint? PacketCount { get; set; }

        /// <summary>
        /// Number of submissions in the file.
        /// </summary>
        public virtual uint? SubmissionCount { get; set; }

        /// <summary>
        /// Platform the file was submitted from.
        /// </summary>
        public virtual EnumReference<LORVIVIO.Platform.Platform> Platform { get; set; }
        #endregion // Properties
    } // TelemetryStatFile
} // LORVIVIO.Statistics.Domain.Entities.Telemetry namespace

/*
 * Maps telemetry read from captured files: a stat file with its time span and counts, the packets
 * read from it, and the individual stats in each packet. A packet owns its stats through an
 * inverse, cascading bag, so saving or deleting a packet saves or deletes its stats. Packets point
 * at their file, with no collection mapped on the file side.
 */
using NHibernate.Mapping.ByCode;
using LORVIVIO.Statistics.Domain.Entities.Telemetry;

namespace LORVIVIO.Statistics.Domain.NHibernate
{
    #region Telemetry mappings
    public class TelemetryStatFileMap : DomainEntityBaseMap<TelemetryStatFile>
    {
        public TelemetryStatFileMap()
        {
            // Paths up to 1024 characters fit in this column.
            this.Property(x => x.FilePath, m => m.Length(1024));
            this.Property(x => x.Start);
            this.Property(x => x.End);
            this.Property(x => x.PacketCount);
            this.Property(x => x.SubmissionCount);
            this.ManyToOne(x => x.Platform, m => m.Column("PlatformId"));
        }
    }

    public class TelemetryStatPacketMap : DomainEntityBaseMap<TelemetryStatPacket>
    {
        public TelemetryStatPacketMap()
        {
            // A packet must have its StatFile set before it is saved.
            this.ManyToOne(x => x.StatFile, m => { m.Column("TelemetryStatFileId"); m.NotNullable(true); });
            this.Property(x => x.PacketIdx);
            this.Property(x => x.Date);
            this.Property(x => x.GamerId);
            this.Property(x => x.BuildId);
            this.ManyToOne(x => x.Platform, m => m.Column("PlatformId"));
            this.Property(x => x.LevelId);
            this.Property(x => x.AttemptIdentifier);
            this.Property(x => x.MultiplayerSessionId);
            this.Bag(x => x.Stats, m =>
            {
                m.Key(k => k.Column("TelemetryStatPacketId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
        }
    }

    public class TelemetryStatMap : DomainEntityBaseMap<TelemetryStat>
    {
        public TelemetryStatMap()
        {
            this.ManyToOne(x => x.Packet, m => m.Column("TelemetryStatPacketId"));
            this.Property(x => x.Timestamp);
            this.Property(x => x.Metric);
            this.Property(x => x.StatType);
            // Data is stored as a clob with length 16777215, so a payload is not held to an
            // ordinary string column's size.
            this.Property(x => x.Data, m => { m.Type(global::NHibernate.NHibernateUtil.StringClob); m.Length(16777215); });
        }
    }
    #endregion // Telemetry mappings
} // LORVIVIO.Statistics.Domain.NHibernate namespace

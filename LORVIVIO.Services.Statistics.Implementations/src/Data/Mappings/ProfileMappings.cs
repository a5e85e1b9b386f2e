/*
 * NHibernate by-code mappings for the profiling entities. A ProfileSession owns a tree of
 * ProfileSample rows: the session's bag holds only the top-level samples, and each sample's bag
 * holds its children. Both bags cascade, so saving a session saves the whole tree.
 * ExportProfileSession extends ProfileSession as a joined subclass that shares its key, with
 * platforms stored as plain values and exported files linked many-to-many. Table, column and
 * foreign-key names must match those that CreateSessionTables creates.
 */
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using NHibernate.Type;
using LORVIVIO.Services.Persistence.Mappings;
using LORVIVIO.Services.Statistics.Data.Entities;

namespace LORVIVIO.Services.Statistics.Data.Mappings
{
    /// <summary>
    /// Mapping of <see cref="ProfileSession"/> to the ProfileSession table. Saving a session
    /// saves its samples.
    /// </summary>
    public class ProfileSessionMap : DomainEntityBaseMap<ProfileSession>
    {
        public ProfileSessionMap()
        {
            this.ManyToOne(x => x.ApplicationSession, m => { m.Column("ApplicationSessionId"); m.ForeignKey("FK_ProfileSession_ApplicationSession"); });
            this.Property(x => x.SessionGuid);
            this.Property(x => x.ParentSessionGuid);
            this.Property(x => x.Name);
            // UtcDateTimeType makes the times come back with UTC kind.
            this.Property(x => x.StartTime, m => m.Type<UtcDateTimeType>());
            this.Property(x => x.EndTime, m => m.Type<UtcDateTimeType>());
            this.Bag(x => x.TopLevelSamples, c =>
                {
                    c.Key(k => { k.Column("ProfileSessionId"); k.ForeignKey("FK_ProfileSample_ProfileSession"); });
                    // Every sample carries ProfileSessionId, so without this filter the bag would
                    // also load child samples next to their parents.
                    c.Where("ParentSampleId IS NULL");
                    // Inverse: each sample's ProfileSession reference writes the link, not this
                    // collection. A sample added here without that reference is saved with a null
                    // ProfileSessionId.
                    c.Inverse(true);
                    c.Cascade(Cascade.All);
                },
                r => r.OneToMany());
        }
    }

    /// <summary>
    /// Mapping of <see cref="ExportProfileSession"/> to the ExportProfileSession table, joined
    /// to its ProfileSession row; its platforms and exported files have tables of their own.
    /// </summary>
    public class ExportProfileSessionMap : JoinedSubclassMapping<ExportProfileSession>
    {
        public ExportProfileSessionMap()
        {
            // The subclass row's primary key is the ProfileSession Id itself, and loading an
            // export session joins the two tables on it.
            this.Key(k => { k.Column("ProfileSessionId"); k.ForeignKey("FK_ExportProfileSession_ProfileSession"); });
            this.Property(x => x.IncredibuildEnabled);
            this.Property(x => x.IncredibuildStandalone);
            this.Property(x => x.IncredibuildForcedCPUCount);
            this.Property(x => x.PrivateBytesStart);
            this.Property(x => x.PrivateBytesEnd);
            this.Property(x => x.Success);
            this.Property(x => x.ToolsVersion);
            // Platforms are stored as enum values in the Platform column, one row per entry. A bag
            // keeps no order and allows duplicates.
            this.Bag(x => x.Platforms, c =>
                {
                    c.Table("ExportProfileSessionPlatform");
                    c.Key(k => { k.Column("ExportProfileSessionId"); k.ForeignKey("FK_ExportProfileSessionPlatform_Session"); });
                },
                r => r.Element(e => e.Column("Platform")));
            // Only the link rows belong to the session. No cascade is set, so new ExportFile
            // objects have to be saved on their own.
            this.Bag(x => x.ExportedFiles, c =>
                {
                    c.Table("ExportProfileSessionFile");
                    c.Key(k => { k.Column("ExportProfileSessionId"); k.ForeignKey("FK_ExportProfileSessionFile_Session"); });
                },
                r => r.ManyToMany(m => { m.Column("ExportFileId"); m.ForeignKey("FK_ExportProfileSessionFile_ExportFile"); }));
        }
    }

    /// <summary>
    /// Mapping of <see cref="ProfileSample"/> to the ProfileSample table. Saving a sample saves
    /// its children.
    /// </summary>
    public class ProfileSampleMap : DomainEntityBaseMap<ProfileSample>
    {
        public ProfileSampleMap()
        {
            this.ManyToOne(x => x.ProfileSession, m => { m.Column("ProfileSessionId"); m.ForeignKey("FK_ProfileSample_ProfileSession"); });
            // Null for a top-level sample, and the session's bag finds top-level samples by that
            // null.
            this.ManyToOne(x => x.ParentSample, m => { m.Column("ParentSampleId"); m.ForeignKey("FK_ProfileSample_ParentSample"); });
            this.Property(x => x.Metric);
            this.Property(x => x.StartTime, m => m.Type<UtcDateTimeType>());
            this.Property(x => x.EndTime, m => m.Type<UtcDateTimeType>());
            this.Bag(x => x.ChildSamples, c =>
                {
                    // This is the same column as ParentSample above, and the bag is inverse, so
                    // only the child's ParentSample reference sets it.
                    c.Key(k => { k.Column("ParentSampleId"); k.ForeignKey("FK_ProfileSample_ParentSample"); });
                    c.Inverse(true);
                    c.Cascade(Cascade.All);
                },
                r => r.OneToMany());
        }
    }

    /// <summary>
    /// Mapping of <see cref="ExportFile"/> to the ExportFile table.
    /// </summary>
    public class ExportFileMap : DomainEntityBaseMap<ExportFile>
    {
        public ExportFileMap()
        {
            this.Property(x => x.Filepath);
        }
    }
} // LORVIVIO.Services.Statistics.Data.Mappings namespace

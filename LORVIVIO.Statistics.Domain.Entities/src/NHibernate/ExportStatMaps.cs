/*
 * Maps map export records and their timed steps to tables with NHibernate mapping-by-code. An
 * export and a network export each link to map sections through a join table. The step maps share
 * Start, End and Success through MapExportStepStatMap, and each step adds a many-to-one back to
 * its export, or, for sub-steps, to its section export step.
 */
using NHibernate.Mapping.ByCode;
using LORVIVIO.Statistics.Domain.Entities.ExportStats;

namespace LORVIVIO.Statistics.Domain.NHibernate
{
    #region Map export stat mappings
    /// <summary>
    /// A map export; its sections and platforms are linked through tables of their own.
    /// </summary>
    public class MapExportStatMap : DomainEntityBaseMap<MapExportStat>
    {
        public MapExportStatMap()
        {
            // Start and End are reserved words in SQL, so the backticks make NHibernate quote
            // these column names; without them the generated statements could fail to parse.
            this.Property(x => x.Start, m => m.Column("`Start`"));
            this.Property(x => x.End, m => m.Column("`End`"));
            this.Property(x => x.Success);
            this.Property(x => x.Username);
            this.Property(x => x.MachineName);
            this.Property(x => x.ExportType);
            this.Property(x => x.ToolsVersion);
            this.Property(x => x.XGEEnabled);
            this.Property(x => x.XGEStandalone);
            this.Property(x => x.XGEForceCPUCount);
            this.Property(x => x.ExportNumber);
            this.Property(x => x.ProcessorName);
            this.Property(x => x.ProcessorCores);
            this.Property(x => x.InstalledMemory);
            this.Property(x => x.PrivateBytesStart);
            this.Property(x => x.PrivateBytesEnd);
            // Neither link bag is inverse or cascading, so this side writes the join rows, and the
            // map sections and platform rows must already be stored before the export is saved.
            this.Bag(x => x.MapSections, m =>
            {
                m.Table("`MapExportStat_MapSection`");
                m.Key(k => k.Column("MapExportStatId"));
            }, r => r.ManyToMany(p => p.Column("MapSectionId")));
            // Platforms are EnumReference rows, so the join table holds PlatformId values that
            // point into the Platform enum table from PlatformMap.
            this.Bag(x => x.Platforms, m =>
            {
                m.Table("`MapExportStat_Platform`");
                m.Key(k => k.Column("MapExportStatId"));
            }, r => r.ManyToMany(p => p.Column("PlatformId")));
        }
    }

    public class MapNetworkExportStatMap : DomainEntityBaseMap<MapNetworkExportStat>
    {
        public MapNetworkExportStatMap()
        {
            this.Property(x => x.JobId);
            this.Property(x => x.Username);
            this.Property(x => x.MachineName);
            this.Property(x => x.ExportType);
            this.Property(x => x.JobCreationNumber);
            // Uses a join table of its own, so a map section can be linked to both kinds of export
            // without their link rows mixing.
            this.Bag(x => x.MapSections, m =>
            {
                m.Table("`MapNetworkExportStat_MapSection`");
                m.Key(k => k.Column("MapNetworkExportStatId"));
            }, r => r.ManyToMany(p => p.Column("MapSectionId")));
        }
    }

    /// <summary>
    /// Mapping of a timed step of a map export.
    /// </summary>
    public abstract class MapExportStepStatMap<T> : DomainEntityBaseMap<T>
        where T : MapExportStepStatBase
    {
        protected MapExportStepStatMap()
        {
            // Applies the same quoting as MapExportStatMap, once here for every step kind.
            this.Property(x => x.Start, m => m.Column("`Start`"));
            this.Property(x => x.End, m => m.Column("`End`"));
            this.Property(x => x.Success);
        }
    }

    public class MapExportMapCheckStatMap : MapExportStepStatMap<MapExportMapCheckStat>
    {
        public MapExportMapCheckStatMap()
        {
            this.ManyToOne(x => x.MapExportStat, m => m.Column("MapExportStatId"));
        }
    }

    public class MapExportImageBuildStatMap : MapExportStepStatMap<MapExportImageBuildStat>
    {
        public MapExportImageBuildStatMap()
        {
            this.ManyToOne(x => x.MapExportStat, m => m.Column("MapExportStatId"));
            // The image build step keeps its own list of map sections through a third join table,
            // separate from the export's list.
            this.Bag(x => x.MapSections, m =>
            {
                m.Table("`MapExportImageBuildStat_MapSection`");
                m.Key(k => k.Column("MapExportImageBuildStatId"));
            }, r => r.ManyToMany(p => p.Column("MapSectionId")));
        }
    }

    public class MapExportSectionExportStatMap : MapExportStepStatMap<MapExportSectionExportStat>
    {
        public MapExportSectionExportStatMap()
        {
            this.ManyToOne(x => x.MapExportStat, m => m.Column("MapExportStatId"));
            this.ManyToOne(x => x.MapSection, m => m.Column("MapSectionId"));
        }
    }

    public class MapExportSectionExportSubStatMap : MapExportStepStatMap<MapExportSectionExportSubStat>
    {
        public MapExportSectionExportSubStatMap()
        {
            // A sub-step hangs off a section export step rather than off the export, and
            // ExportSubTaskId refers to its sub-task row.
            this.ManyToOne(x => x.SectionExportStat, m => m.Column("SectionExportStatId"));
            this.ManyToOne(x => x.ExportSubTask, m => m.Column("ExportSubTaskId"));
        }
    }

    public class SectionExportSubTaskMap : EnumReferenceMap<LORVIVIO.Statistics.Common.SectionExportSubTask> { }
    #endregion // Map export stat mappings
} // LORVIVIO.Statistics.Domain.NHibernate namespace

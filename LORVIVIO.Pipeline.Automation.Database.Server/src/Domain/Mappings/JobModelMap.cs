/*
 * Maps the job, job result and job log entities to database tables with NHibernate by-code
 * mappings. JobModel and AssetBuilderJobModel share the Jobs table, and the JobType column value
 * of each row decides which class is loaded. Jobs and job results keep their change history as
 * value components in child tables keyed by JobId, and ChangeMap supplies the change columns for
 * both. Every mapping loads eagerly and uses application-assigned identifiers, so IDs must be set
 * before an entity is saved.
 */
using NHibernate;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.JobResults;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Jobs;
using LORVIVIO.Pipeline.Automation.Database.Domain.Entities.Logs;

namespace LORVIVIO.Pipeline.Automation.Database.Domain.Mappings
{
    /// <summary>
    /// Jobs: one table for all job types, told apart by the JobType column; their changes in
    /// JobChanges.
    /// </summary>
    public class JobModelMap : ClassMapping<JobModel>
    {
        public JobModelMap()
        {
            Table("Jobs");
            // Lazy(false) turns off proxies, so a loaded job is always the real object and never a
            // placeholder.
            Lazy(false);
            // With Generators.Assigned NHibernate never creates the ID; the value already on the
            // entity is written as the key.
            Id(j => j.ID, m => m.Generator(Generators.Assigned));
            Discriminator(d => d.Column("JobType"));
            // Rows saved for a plain JobModel get "Job" in JobType; subclass mappings write their
            // own value there.
            DiscriminatorValue("Job");
            Property(j => j.CreatedAt);
            Property(j => j.Server);
            Property(j => j.ProcessingHost);
            Property(j => j.State);
            // Changes are stored as components with no identity of their own, and as a bag they
            // may hold duplicates in any order.
            Bag(j => j.Changes, c =>
            {
                c.Table("JobChanges");
                c.Key(k => k.Column("JobId"));
                // NoLazy loads the change rows together with the job.
                c.Lazy(CollectionLazy.NoLazy);
            }, r => r.Component(ChangeMap.Map));
        }
    } // JobModelMap

    /// <summary>
    /// Asset builder jobs.
    /// </summary>
    public class AssetBuilderJobModelMap : SubclassMapping<AssetBuilderJobModel>
    {
        public AssetBuilderJobModelMap()
        {
            Lazy(false);
            // This value must match what JobType holds for asset builder rows, or those rows are
            // not loaded as AssetBuilderJobModel.
            DiscriminatorValue("AssetBuilder");
        }
    } // AssetBuilderJobModelMap

    /// <summary>
    /// Job results, keyed by job id; their changes in JobResultChanges.
    /// </summary>
    public class JobResultModelMap : ClassMapping<JobResultModel>
    {
        public JobResultModelMap()
        {
            Table("JobResults");
            Lazy(false);
            // The key is the job's ID, so each job has at most one result row.
            Id(r => r.JobId, m => m.Generator(Generators.Assigned));
            Property(r => r.Succeeded);
            Bag(r => r.Changes, c =>
            {
                c.Table("JobResultChanges");
                c.Key(k => k.Column("JobId"));
                c.Lazy(CollectionLazy.NoLazy);
            }, r => r.Component(ChangeMap.Map));
        }
    } // JobResultModelMap

    /// <summary>
    /// Log messages of jobs.
    /// </summary>
    public class MessageModelMap : ClassMapping<MessageModel>
    {
        public MessageModelMap()
        {
            Table("JobMessages");
            Lazy(false);
            Id(m => m.ID, m => m.Generator(Generators.Assigned));
            // The index serves lookups of all messages belonging to one job.
            Property(m => m.JobId, p => p.Index("IX_JobMessages_JobId"));
            Property(m => m.Timestamp);
            Property(m => m.Level);
            Property(m => m.Context);
            Property(m => m.Message, p => p.Type(NHibernateUtil.StringClob));
        }
    } // MessageModelMap

    /// <summary>
    /// Columns of a change.
    /// </summary>
    internal static class ChangeMap
    {
        public static void Map(IComponentElementMapper<Change> component)
        {
            component.Property(c => c.Property);
            // Old and new values are stored as CLOBs, so long values are not cut to a string
            // column's length.
            component.Property(c => c.OldValue, p => p.Type(NHibernateUtil.StringClob));
            component.Property(c => c.NewValue, p => p.Type(NHibernateUtil.StringClob));
            component.Property(c => c.ChangedAt);
        }
    } // ChangeMap
} // LORVIVIO.Pipeline.Automation.Database.Domain.Mappings

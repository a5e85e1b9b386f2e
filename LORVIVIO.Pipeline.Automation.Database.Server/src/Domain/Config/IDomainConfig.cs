namespace LORVIVIO.Pipeline.Automation.Database.Domain.Config
{
    /// <summary>
    /// NHibernate configuration of the job database.
    /// </summary>
    public interface IDomainConfig
    {
        /// <summary>
        /// NHibernate configuration (connection and mappings).
        /// </summary>
        NHibernate.Cfg.Configuration NHibernateConfig { get; }
    } // IDomainConfig
} // LORVIVIO.Pipeline.Automation.Database.Domain.Config

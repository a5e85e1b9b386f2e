using NHibernate;

namespace LORVIVIO.Statistics.Domain.Config
{
    /// <summary>
    /// The statistics database of one server, as NHibernate sees it.
    /// </summary>
    public interface IDomainConfig
    {
        #region Properties
        /// <summary>
        /// The factory of the sessions on the server's database.
        /// </summary>
        ISessionFactory SessionFactory { get; }
        #endregion // Properties
    } // IDomainConfig
} // LORVIVIO.Statistics.Domain.Config namespace

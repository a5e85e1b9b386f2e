using System;
using NHibernate;
using LORVIVIO.Statistics.Domain.Config;

namespace LORVIVIO.Statistics.Server.TransManager
{
    /// <summary>
    /// Creates the transaction managers of the services.
    /// </summary>
    public interface ITransManagerFactory
    {
        /// <summary>
        /// Creates a manager over a new session.
        /// </summary>
        ITransManager CreateManager(bool readOnly);
    } // ITransManagerFactory

    /// <summary>
    /// Creates transaction managers over sessions on the domain's database.
    /// </summary>
    public class TransManagerFactory : ITransManagerFactory
    {
        #region Member Variables
        private readonly IDomainConfig m_domainConfig;
        #endregion // Member Variables

        #region Constructor(s)
        public TransManagerFactory(IDomainConfig domainConfig)
        {
            this.m_domainConfig = domainConfig;
        }
        #endregion // Constructor(s)

        #region ITransManagerFactory Implementation
        public ITransManager CreateManager(bool readOnly)
        {
            ISession session = this.m_domainConfig.SessionFactory.OpenSession();
            if (readOnly)
            {
                // A read only session loads entities read only and never writes them back.
                session.DefaultReadOnly = true;
                session.FlushMode = FlushMode.Manual;
            }

            return new TransManager(session);
        }
        #endregion // ITransManagerFactory Implementation
    } // TransManagerFactory
} // LORVIVIO.Statistics.Server.TransManager namespace

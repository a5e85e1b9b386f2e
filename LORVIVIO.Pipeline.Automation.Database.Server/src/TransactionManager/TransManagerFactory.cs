/*
 * Builds one NHibernate session factory from the domain config and opens a new session for each
 * transaction manager it creates. A factory-wide read-only flag overrides the per-call request.
 */
using System;
using NHibernate;
using LORVIVIO.Pipeline.Automation.Database.Domain.Config;

namespace LORVIVIO.Pipeline.Automation.Database.Server.TransactionManager
{
    /// <summary>
    /// Factory for creating Transaction Managers.
    /// </summary>
    public class TransManagerFactory : ITransactionManagerFactory
    {
        #region Members
        /// <summary>
        /// Built once and shared by every manager this factory creates.
        /// </summary>
        private ISessionFactory _sessionFactory;
        /// <summary>
        /// When true, every session is read-only, whatever CreateManager is given.
        /// </summary>
        private Boolean _readOnly;
        #endregion // Members

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public TransManagerFactory(IDomainConfig config, bool readOnlyMode)
        {
            _sessionFactory = config.NHibernateConfig.BuildSessionFactory();
            _readOnly = readOnlyMode;
        }
        #endregion // Constructors

        #region Public Methods
        public ITransactionManager CreateManager(bool readOnly)
        {
            ISession session = _sessionFactory.OpenSession();
            // For example, factory false and call true gives read-only; factory true and call
            // false is still read-only.
            session.DefaultReadOnly = (_readOnly) ? true : readOnly;
            return new TransManager(LORVIVIO.Base.Logging.LogFactory.ApplicationLog, session);
        }
        #endregion // Public Methods
    } // TransManagerFactory
} // LORVIVIO.Pipeline.Automation.Database.Server.TransactionManager

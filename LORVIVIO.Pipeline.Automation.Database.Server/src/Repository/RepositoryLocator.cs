/*
 * Runs all finds and stores through the one NHibernate session it is given. TransManager builds
 * one over its own session and passes it to each command, so every query and write joins that
 * manager's current transaction; this class never begins or commits one itself.
 */
using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;

namespace LORVIVIO.Pipeline.Automation.Database.Server.Repository
{
    /// <summary>
    /// Finds and stores entities in one NHibernate session.
    /// </summary>
    public class RepositoryLocator : IRepositoryLocator
    {
        #region Member Data
        private readonly ISession m_session;
        #endregion // Member Data

        #region Constructor(s)
        public RepositoryLocator(ISession session)
        {
            this.m_session = session;
        }
        #endregion // Constructor(s)

        #region IRepositoryLocator Implementation
        public IList<T> FindAll<T>() where T : class
        {
            return this.m_session.CreateCriteria<T>().List<T>();
        }

        public IList<T> FindAll<T>(DetachedCriteria criteria) where T : class
        {
            // The detached criteria is bound to this session only here, so it can be built without
            // a session.
            return criteria.GetExecutableCriteria(this.m_session).List<T>();
        }

        public T FindOne<T>(DetachedCriteria criteria) where T : class
        {
            // UniqueResult gives null when no row matches and throws when more than one does.
            return criteria.GetExecutableCriteria(this.m_session).UniqueResult<T>();
        }

        public void Save<T>(T entity) where T : class
        {
            this.m_session.Save(entity);
        }

        public void SaveOrUpdate<T>(T entity) where T : class
        {
            this.m_session.SaveOrUpdate(entity);
        }

        public void Update<T>(T entity) where T : class
        {
            this.m_session.Update(entity);
        }
        #endregion // IRepositoryLocator Implementation
    } // RepositoryLocator
} // LORVIVIO.Pipeline.Automation.Database.Server.Repository

using System.Collections.Generic;
using NHibernate.Criterion;

namespace LORVIVIO.Pipeline.Automation.Database.Server.Repository
{
    /// <summary>
    /// Finds and stores entities in the session of one transaction manager.
    /// </summary>
    public interface IRepositoryLocator
    {
        /// <summary>
        /// All stored entities of a type.
        /// </summary>
        IList<T> FindAll<T>() where T : class;

        /// <summary>
        /// The entities that match a criteria.
        /// </summary>
        IList<T> FindAll<T>(DetachedCriteria criteria) where T : class;

        /// <summary>
        /// The entity that matches a criteria; null if none does.
        /// </summary>
        T FindOne<T>(DetachedCriteria criteria) where T : class;

        /// <summary>
        /// Stores a new entity.
        /// </summary>
        void Save<T>(T entity) where T : class;

        /// <summary>
        /// Stores an entity, new or not.
        /// </summary>
        void SaveOrUpdate<T>(T entity) where T : class;

        /// <summary>
        /// Stores the new state of a stored entity.
        /// </summary>
        void Update<T>(T entity) where T : class;
    } // IRepositoryLocator
} // LORVIVIO.Pipeline.Automation.Database.Server.Repository

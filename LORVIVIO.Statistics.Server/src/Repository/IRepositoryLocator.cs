/*
 * Declares one entry point to every entity store over a shared Session. It offers two kinds of
 * operation. The generic write, find and count methods take the entity type as a type argument.
 * GetRepository hands out the typed store itself. Text queries go straight to the session for work
 * the criteria methods cannot express.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using LORVIVIO.Statistics.Domain.Entities;

namespace LORVIVIO.Statistics.Server.Repository
{
    /// <summary>
    /// Finds the repository of each entity type over one session.
    /// </summary>
    public interface IRepositoryLocator
    {
        #region Properties
        /// <summary>
        /// The session that the repositories use.
        /// </summary>
        ISession Session { get; }
        #endregion // Properties

        #region Methods
        T Save<T>(T instance) where T : class, IDomainEntity;
        void Update<T>(T instance) where T : class, IDomainEntity;
        void SaveOrUpdate<T>(T instance) where T : class, IDomainEntity;
        void Delete<T>(T instance) where T : class, IDomainEntity;
        /// <summary>
        /// Looks an entity up by its numeric id.
        /// </summary>
        T GetById<T>(long id) where T : class, IDomainEntity;
        T FindOne<T>(DetachedCriteria criteria) where T : class, IDomainEntity;
        T FindFirst<T>(DetachedCriteria criteria) where T : class, IDomainEntity;
        T FindFirst<T>(DetachedCriteria criteria, Order order) where T : class, IDomainEntity;
        IQueryable<T> FindAll<T>() where T : class, IDomainEntity;
        IList<T> FindAll<T>(DetachedCriteria criteria) where T : class, IDomainEntity;
        /// <summary>
        /// In these overloads TEntity is the type being queried and TResult is the row type
        /// returned, for criteria whose projection yields dtos rather than entities.
        /// </summary>
        IList<TResult> FindAll<TEntity, TResult>(DetachedCriteria criteria) where TEntity : class, IDomainEntity;
        IList<T> FindAll<T>(DetachedCriteria criteria, params Order[] orders) where T : class, IDomainEntity;
        IList<TResult> FindAll<TEntity, TResult>(DetachedCriteria criteria, params Order[] orders) where TEntity : class, IDomainEntity;
        /// <summary>
        /// firstResult and numberOfResults page the ordered rows; in the shown Repository a
        /// numberOfResults of zero means no limit.
        /// </summary>
        IList<T> FindAll<T>(DetachedCriteria criteria, int firstResult, int numberOfResults, params Order[] orders) where T : class, IDomainEntity;
        IList<TResult> FindAll<TEntity, TResult>(DetachedCriteria criteria, int firstResult, int numberOfResults, params Order[] orders) where TEntity : class, IDomainEntity;
        long Count<T>(DetachedCriteria criteria) where T : class, IDomainEntity;
        /// <summary>
        /// Builds a query from query text on the Session, without going through a typed repository.
        /// </summary>
        IQuery CreateUnmanagedHQLQuery(String sql);
        ISQLQuery CreateUnmanagedSQLQuery(String sql);
        IRepository<T> GetRepository<T>() where T : class, IDomainEntity;
        /// <summary>
        /// alias defaults to null, which Repository.CreateCriteria treats as a criteria with no
        /// alias.
        /// </summary>
        ICriteria CreateCriteria<T>(string alias = null) where T : class, IDomainEntity;
        #endregion // Methods
    } // IRepositoryLocator
} // LORVIVIO.Statistics.Server.Repository namespace

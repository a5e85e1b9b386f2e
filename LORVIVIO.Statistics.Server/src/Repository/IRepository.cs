/*
 * Declares the store for one entity type: writes on a single instance, lookup by id, criteria
 * queries with optional ordering and paging, a row count, and a new criteria rooted at the entity
 * type.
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
    /// Stores and finds the domain entities of one type.
    /// </summary>
    public interface IRepository<T> where T : class, IDomainEntity
    {
        #region Methods
        T Save(T instance);
        void Update(T instance);
        void SaveOrUpdate(T instance);
        void Delete(T instance);
        T GetById(long id);
        T FindOne(DetachedCriteria criteria);
        T FindFirst(DetachedCriteria criteria);
        T FindFirst(DetachedCriteria criteria, Order order);
        IQueryable<T> FindAll();
        /// <summary>
        /// TResult may differ from T, so a criteria with a projection and result transformer can
        /// return dto rows instead of entities.
        /// </summary>
        IList<TResult> FindAll<TResult>(DetachedCriteria criteria);
        IList<TResult> FindAll<TResult>(DetachedCriteria criteria, params Order[] orders);
        IList<TResult> FindAll<TResult>(DetachedCriteria criteria, int firstResult, int numberOfResults, params Order[] orders);
        /// <summary>
        /// Counts the rows the criteria matches rather than loading them.
        /// </summary>
        long Count(DetachedCriteria criteria);
        ICriteria CreateCriteria(string alias);
        #endregion // Methods
    } // IRepository<T>
} // LORVIVIO.Statistics.Server.Repository namespace

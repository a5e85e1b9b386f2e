/*
 * Implements the per-type store on one NHibernate ISession, passed in at construction and never
 * replaced. Every query turns a DetachedCriteria into an executable one bound to that session,
 * then applies ordering, paging or a projection before listing. Writes go straight to the session.
 * Whether and when they reach the database depends on how the caller flushes or commits that
 * session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using LORVIVIO.Statistics.Domain.Entities;

namespace LORVIVIO.Statistics.Server.Repository
{
    /// <summary>
    /// Stores and finds the domain entities of one type through an NHibernate session.
    /// </summary>
    public class Repository<T> : IRepository<T> where T : class, IDomainEntity
    {
        #region Properties
        /// <summary>
        /// The session this repository works in.
        /// </summary>
        protected ISession Session { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// The session is kept as given; every method of this instance uses it.
        /// </summary>
        public Repository(ISession session)
        {
            this.Session = session;
        }
        #endregion // Constructor(s)

        #region IRepository<T> Implementation
        public T Save(T instance)
        {
            this.Session.Save(instance);
            // Returns the same object it received, now associated with the session.
            return instance;
        }

        public void Update(T instance)
        {
            this.Session.Update(instance);
        }

        public void SaveOrUpdate(T instance)
        {
            this.Session.SaveOrUpdate(instance);
        }

        public void Delete(T instance)
        {
            this.Session.Delete(instance);
        }

        public T GetById(long id)
        {
            return this.Session.Get<T>(id);
        }

        public T FindOne(DetachedCriteria criteria)
        {
            // UniqueResult gives null when nothing matches and throws when more than one row
            // matches, so this is only for criteria that identify a single entity.
            return criteria.GetExecutableCriteria(this.Session).UniqueResult<T>();
        }

        public T FindFirst(DetachedCriteria criteria)
        {
            // SetMaxResults(1) limits the query to one row; FirstOrDefault then gives null when no
            // row matches, never an exception.
            return criteria.GetExecutableCriteria(this.Session).SetMaxResults(1).List<T>().FirstOrDefault();
        }

        public T FindFirst(DetachedCriteria criteria, Order order)
        {
            return criteria.GetExecutableCriteria(this.Session).AddOrder(order).SetMaxResults(1).List<T>().FirstOrDefault();
        }

        public IQueryable<T> FindAll()
        {
            // The LINQ query is not run until it is enumerated, so the caller can add filters that
            // are translated into the same query.
            return this.Session.Query<T>();
        }

        public IList<TResult> FindAll<TResult>(DetachedCriteria criteria)
        {
            return criteria.GetExecutableCriteria(this.Session).List<TResult>();
        }

        public IList<TResult> FindAll<TResult>(DetachedCriteria criteria, params Order[] orders)
        {
            // 0, 0 starts at the first row and, by the rule below, takes every row, so only the
            // orders are applied.
            return this.FindAll<TResult>(criteria, 0, 0, orders);
        }

        public IList<TResult> FindAll<TResult>(DetachedCriteria criteria, int firstResult, int numberOfResults, params Order[] orders)
        {
            ICriteria executable = criteria.GetExecutableCriteria(this.Session);
            // Orders are added in array order, so the first one is the primary sort key and later
            // ones break ties.
            foreach (Order order in orders)
            {
                executable.AddOrder(order);
            }

            // Example: firstResult 20 with numberOfResults 10 returns the 21st to the 30th row of
            // the ordered result.
            executable.SetFirstResult(firstResult);
            // No count asks for every row from the first one on.
            if (numberOfResults > 0)
            {
                executable.SetMaxResults(numberOfResults);
            }

            return executable.List<TResult>();
        }

        public long Count(DetachedCriteria criteria)
        {
            // The RowCountInt64 projection makes the query yield one boxed number; Convert.ToInt64
            // unboxes it into the long returned.
            return Convert.ToInt64(criteria.GetExecutableCriteria(this.Session)
                .SetProjection(Projections.RowCountInt64()).UniqueResult());
        }

        public ICriteria CreateCriteria(string alias)
        {
            // A null alias picks the overload without one, so callers that need no alias need not
            // pass a name.
            return (alias == null) ? this.Session.CreateCriteria<T>() : this.Session.CreateCriteria<T>(alias);
        }
        #endregion // IRepository<T> Implementation
    } // Repository<T>
} // LORVIVIO.Statistics.Server.Repository namespace

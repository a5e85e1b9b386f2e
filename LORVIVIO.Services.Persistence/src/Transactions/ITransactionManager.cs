using System;
using NHibernate;

namespace LORVIVIO.Services.Persistence.Transactions
{
    /// <summary>
    /// Object that manages a transaction (constructs it if one is required,
    /// begins it, and ends it).
    /// </summary>
    public interface ITransactionManager : IDisposable
    {
        /// <summary>
        /// Executes the specified action inside the transactional context.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        void ExecuteAction(Action<ISession> action);

        /// <summary>
        /// Executes the specified action inside the transactional context and returns
        /// a result to the caller.
        /// </summary>
        /// <typeparam name="T">The result type.</typeparam>
        /// <param name="action">The action to execute.</param>
        /// <returns>Action result.</returns>
        T ExecuteAction<T>(Func<ISession, T> action);
    }
}

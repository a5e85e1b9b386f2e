using System;
using LORVIVIO.Pipeline.Automation.Database.Common.Async;
using LORVIVIO.Pipeline.Automation.Database.Server.Repository;

namespace LORVIVIO.Pipeline.Automation.Database.Server.TransactionManager
{
    /// <summary>
    /// Runs commands against the repositories in transactions; disposing it ends its session.
    /// </summary>
    public interface ITransactionManager : IDisposable
    {
        /// <summary>
        /// Results of the last command run in the background.
        /// </summary>
        IAsyncCommandResult AsyncTaskResults { get; }

        /// <summary>
        /// Runs a command in a transaction: committed if it returns, rolled back if it throws.
        /// </summary>
        void ExecuteCommand(Action<IRepositoryLocator> command);

        /// <summary>
        /// Runs a command in a transaction and returns its result.
        /// </summary>
        T ExecuteCommand<T>(Func<IRepositoryLocator, T> command);

        /// <summary>
        /// Starts a command in the background; its progress and result are kept in the returned
        /// object.
        /// </summary>
        IAsyncCommandResult ExecuteAsyncCommand<T>(Func<IRepositoryLocator, IAsyncCommandResult, T> command);
    } // ITransactionManager
} // LORVIVIO.Pipeline.Automation.Database.Server.TransactionManager

using System;
using LORVIVIO.Statistics.Common.Async;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.TransManager
{
    /// <summary>
    /// Runs commands against the repositories in a transaction of its own session.
    /// </summary>
    public interface ITransManager : IDisposable
    {
        #region Properties
        /// <summary>
        /// The results of the asynchronous command last started.
        /// </summary>
        IAsyncCommandResult AsyncTaskResults { get; }
        #endregion // Properties

        #region Methods
        void ExecuteCommand(Action<IRepositoryLocator> command);
        T ExecuteCommand<T>(Func<IRepositoryLocator, T> command);
        IAsyncCommandResult ExecuteAsyncCommand<T>(Func<IRepositoryLocator, IAsyncCommandResult, T> command);
        #endregion // Methods
    } // ITransManager
} // LORVIVIO.Statistics.Server.TransManager namespace

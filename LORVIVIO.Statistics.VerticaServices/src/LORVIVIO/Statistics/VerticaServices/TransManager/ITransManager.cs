using System;
using LORVIVIO.Statistics.Common.Async;
using LORVIVIO.Statistics.VerticaServices.DataAccess;

namespace LORVIVIO.Statistics.VerticaServices.TransManager
{
    /// <summary>
    /// Runs commands on a database session inside a transaction.
    /// </summary>
    internal interface ITransManager : IDisposable
    {
        /// <summary>
        /// Result of the asynchronous command this manager runs, if any.
        /// </summary>
        IAsyncCommandResult AsyncTaskResults { get; }

        void ExecuteCommand(Action<ISession> command);

        T ExecuteCommand<T>(Func<ISession, T> command);

        IAsyncCommandResult ExecuteAsyncCommand<T>(Func<ISession, IAsyncCommandResult, T> command);
    } // ITransManager
} // LORVIVIO.Statistics.VerticaServices.TransManager

using System;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Async;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// A service that runs commands in the background and answers queries on their state.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(AsyncCommandResult))]
    public interface IQueryAsyncService
    {
        #region Methods
        /// <summary>
        /// Returns the state of the background command with the given task identifier.
        /// </summary>
        [OperationContract]
        IAsyncCommandResult Query(String guid);
        #endregion // Methods
    } // IQueryAsyncService
} // LORVIVIO.Statistics.Common.ServiceContract namespace

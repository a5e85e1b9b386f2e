/*
 * Server-side contract for recording sessions: AddSession records a start and SetSessionExitInfo
 * records the matching exit, linked by SessionGuid. Both are one-way, so the caller receives
 * neither a result nor a service fault.
 */
using System.ServiceModel;
using LORVIVIO.Configuration;
using LORVIVIO.Platform;
using LORVIVIO.Services.Statistics.Contracts.DataContracts;

namespace LORVIVIO.Services.Statistics.Contracts.ServiceContracts.Server
{
    /// <summary>
    /// Server service contract for the application session service.
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.toolsuite.example/2015/services/Statistics")]
    public interface IApplicationSessionService
    {
        [OperationContract(IsOneWay = true)]
        void AddSession(LORVIVIO.Services.Statistics.Contracts.DataContracts.ApplicationSession applicationSessionDto);
        /// <summary>
        /// Finds its session only through the exit's SessionGuid.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SetSessionExitInfo(LORVIVIO.Services.Statistics.Contracts.DataContracts.ApplicationSessionExit applicationSessionExitDto);
    }

} // LORVIVIO.Services.Statistics.Contracts.ServiceContracts.Server namespace

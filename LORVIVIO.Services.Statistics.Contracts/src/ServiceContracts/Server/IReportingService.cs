/*
 * Server-side request-reply contract for reading collected statistics: basic launch counts,
 * complete sessions and detailed launch data for one application. The client contract inherits it
 * and adds async versions whose explicit actions match these default ones.
 */
using System;
using System.ServiceModel;
using LORVIVIO.Services.Statistics.Contracts.DataContracts;

namespace LORVIVIO.Services.Statistics.Contracts.ServiceContracts.Server
{
    /// <summary>
    /// Server service contract for the reporting service.
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.toolsuite.example/2015/services/Statistics")]
    public interface IReportingService
    {
        [OperationContract]
        BasicApplicationLaunchData[] GetBasicApplicationLaunchData(
            DateTime? startDate, DateTime? endDate);

        /// <summary>
        /// Unlike the other two operations, its dates are not nullable, and maxCount caps how many
        /// sessions come back.
        /// </summary>
        [OperationContract]
        CompleteApplicationSession[] GetCompleteApplicationSessionData(
            String applicationName, String parentApplicationName,
            DateTime startDate, DateTime endDate, int maxCount);

        [OperationContract]
        DetailedApplicationLaunchData GetDetailedApplicationLaunchData(
            String applicationName, String parentApplicationName, DateTime? startDate,
            DateTime? endDate);
    }

} // LORVIVIO.Services.Statistics.Contracts.ServiceContracts.Server namespace

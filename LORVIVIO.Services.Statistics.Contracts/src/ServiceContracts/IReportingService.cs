using System;
using System.Threading.Tasks;
using System.ServiceModel;
using LORVIVIO.Services.Statistics.Contracts.DataContracts;

namespace LORVIVIO.Services.Statistics.Contracts.ServiceContracts
{
    /// <summary>
    /// Reporting service communication interface.
    /// </summary>
    [ServiceContract(Namespace="http://schemas.toolsuite.example/2015/services/Statistics")]
    public interface IReportingService :
        LORVIVIO.Services.Statistics.Contracts.ServiceContracts.Server.IReportingService
    {
        #region Service Methods
        /// <summary>
        /// Return basic launch data for a range of dates.
        /// </summary>
        /// <param name="startDate">
        /// Start date/time to return data for.
        /// </param>
        /// <param name="endDate">
        /// End date/time to return data for.
        /// </param>
        /// <returns></returns>
        [OperationContract(Action = "http://schemas.toolsuite.example/2015/services/Statistics/IReportingService/GetBasicApplicationLaunchData",
            ReplyAction = "http://schemas.toolsuite.example/2015/services/Statistics/IReportingService/GetBasicApplicationLaunchDataResponse")]
        Task<BasicApplicationLaunchData[]> GetBasicApplicationLaunchDataAsync(
            DateTime? startDate, DateTime? endDate);

        /// <summary>
        /// Return complete application session information.
        /// </summary>
        /// <param name="applicationName">
        /// Application name filter; * is a wildcard.
        /// </param>
        /// <param name="parentApplicationName">
        /// Parent application name filter; * is a wildcard; if null filter is ignored.
        /// </param>
        /// <param name="startDate">
        /// Start date/time to return data for.
        /// </param>
        /// <param name="endDate">
        /// End date/time to return data for.
        /// </param>
        /// <param name="maxCount">
        /// Maximum count of sessions to return.
        /// </param>
        /// <returns></returns>
        [OperationContract(Action = "http://schemas.toolsuite.example/2015/services/Statistics/IReportingService/GetCompleteApplicationSessionData",
            ReplyAction = "http://schemas.toolsuite.example/2015/services/Statistics/IReportingService/GetCompleteApplicationSessionDataResponse")]
        Task<CompleteApplicationSession[]> GetCompleteApplicationSessionDataAsync(
            String applicationName, String parentApplicationName, DateTime startDate, DateTime endDate, 
            int maxCount);

        /// <summary>
        /// Return detailed launch data for a single application.
        /// </summary>
        /// <param name="applicationName">
        /// Application name filter; * is a wildcard.
        /// </param>
        /// <param name="parentApplicationName">
        /// Parent application name filter; * is a wildcard; if null filter is ignored.
        /// </param>
        /// <param name="startDate">
        /// Start date/time to return data for.
        /// </param>
        /// <param name="endDate">
        /// End date/time to return data for.
        /// </param>
        /// <returns></returns>
        [OperationContract(Action = "http://schemas.toolsuite.example/2015/services/Statistics/IReportingService/GetDetailedApplicationLaunchData",
            ReplyAction = "http://schemas.toolsuite.example/2015/services/Statistics/IReportingService/GetDetailedApplicationLaunchDataResponse")]
        Task<DetailedApplicationLaunchData> GetDetailedApplicationLaunchDataAsync(
            String applicationName, String parentApplicationName, 
            DateTime? startDate, DateTime? endDate);
        #endregion // Service Methods
    }

} // LORVIVIO.Services.Statistics.Contracts.ServiceContracts namespace

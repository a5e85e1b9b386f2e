using System;
using System.Threading.Tasks;
using LORVIVIO.Base.Logging;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Configuration.ServiceModel;
using LORVIVIO.Services.Statistics.Contracts.DataContracts;
using LORVIVIO.Services.Statistics.Contracts.ServiceContracts;
using ServerContracts = LORVIVIO.Services.Statistics.Contracts.ServiceContracts.Server;

namespace LORVIVIO.Services.Statistics.Clients
{

    /// <summary>
    /// Communication client for the Statistics service.
    /// </summary>
    public class ReportingClient : ConfigClientBase<IReportingService>, IReportingService, ServerContracts.IReportingService
    {
        #region Constructor(s)
        
        /// <summary>
        /// Default constructor. Retrieves the default url from configuration
        /// system.
        /// </summary>
        /// <param name="server"></param>
        /// <param name="uriScheme"></param>
        /// <param name="log"></param>
        public ReportingClient(IServer server, String uriScheme, ILog log)
            : base(server, uriScheme, log)
        {
        }

        #endregion // Constructor(s)

        #region Implemented Methods

        /// <summary>
        /// Retrieves basic application launch data for the given date range.
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public BasicApplicationLaunchData[] GetBasicApplicationLaunchData(DateTime? startDate, DateTime? endDate)
        {
            // The blocking call is made through the server contract, so the channel is cast to it.
            return base.ExecuteClientAction<BasicApplicationLaunchData[]>(
                channel => ((ServerContracts.IReportingService)channel).GetBasicApplicationLaunchData(startDate, endDate));
        }
        
        /// <summary>
        /// Retrieves basic application launch data for the given date range async.
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        async public Task<BasicApplicationLaunchData[]> GetBasicApplicationLaunchDataAsync(DateTime? startDate, DateTime? endDate)
        {
            // The async path calls the channel's async operation directly, without the cast the
            // blocking call needs.
            return await base.ExecuteAsyncClientAction<BasicApplicationLaunchData[]>(
                channel => channel.GetBasicApplicationLaunchDataAsync(startDate, endDate));
        }

        /// <summary>
        /// Retrieves complete application sessions for an application.
        /// </summary>
        /// <param name="applicationName"></param>
        /// <param name="parentApplicationName"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="maxCount"></param>
        /// <returns></returns>
        public CompleteApplicationSession[] GetCompleteApplicationSessionData(string applicationName, string parentApplicationName, DateTime startDate, DateTime endDate, int maxCount)
        {
            // Dates and the count limit are passed to the service unchanged; how they are applied
            // is decided there.
            return base.ExecuteClientAction<CompleteApplicationSession[]>(
                channel => ((ServerContracts.IReportingService)channel).GetCompleteApplicationSessionData(applicationName, parentApplicationName, startDate, endDate, maxCount));
        }

        /// <summary>
        /// Retrieves complete application sessions for an application async.
        /// </summary>
        /// <param name="applicationName"></param>
        /// <param name="parentApplicationName"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="maxCount"></param>
        /// <returns></returns>
        async public Task<CompleteApplicationSession[]> GetCompleteApplicationSessionDataAsync(string applicationName, string parentApplicationName, DateTime startDate, DateTime endDate, int maxCount)
        {
            // Calls the channel's async operation directly, matching the blocking version's
            // arguments.
            return await base.ExecuteAsyncClientAction<CompleteApplicationSession[]>(
                channel => channel.GetCompleteApplicationSessionDataAsync(applicationName, parentApplicationName, startDate, endDate, maxCount));
        }

        /// <summary>
        /// Retrieves detailed launch data for an application.
        /// </summary>
        /// <param name="applicationName"></param>
        /// <param name="parentApplicationName"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public DetailedApplicationLaunchData GetDetailedApplicationLaunchData(String applicationName, String parentApplicationName, DateTime? startDate, DateTime? endDate)
        {
            // The date range is nullable here and passed on as given, including null bounds.
            return base.ExecuteClientAction<DetailedApplicationLaunchData>(
                channel => ((ServerContracts.IReportingService)channel).GetDetailedApplicationLaunchData(applicationName, parentApplicationName, startDate, endDate));
        }
        
        /// <summary>
        /// Retrieves detailed launch data for an application async.
        /// </summary>
        /// <param name="applicationName"></param>
        /// <param name="parentApplicationName"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        async public Task<DetailedApplicationLaunchData> GetDetailedApplicationLaunchDataAsync(String applicationName, String parentApplicationName, DateTime? startDate, DateTime? endDate)
        {
            // Calls the channel's async operation directly, matching the blocking version's
            // arguments.
            return await base.ExecuteAsyncClientAction<DetailedApplicationLaunchData>(
                channel => channel.GetDetailedApplicationLaunchDataAsync(applicationName, parentApplicationName, startDate, endDate));
        }

        #endregion // Implemented Methods
    }
}

using System;
using System.Threading.Tasks;
using System.ServiceModel;
using LORVIVIO.Configuration;

namespace LORVIVIO.Services.Statistics.Contracts.ServiceContracts
{
    /// <summary>
    /// Application session tracking service communication interface.
    /// </summary>
    [ServiceContract(Namespace="http://schemas.toolsuite.example/2015/services/Statistics")]
    public interface IApplicationSessionService :
        LORVIVIO.Services.Statistics.Contracts.ServiceContracts.Server.IApplicationSessionService
    {
        #region Client Methods
        /// <summary>
        /// Track application session (start)
        /// </summary>
        /// <param name="applicationSessionDto">
        /// Application session start information.
        /// </param>
        [OperationContract(Action = "http://schemas.toolsuite.example/2015/services/Statistics/IApplicationSessionService/AddSession", IsOneWay = true)]
        Task AddSessionAsync(LORVIVIO.Services.Statistics.Contracts.DataContracts.
            ApplicationSession applicationSessionDto);

        /// <summary>
        /// Track application session exit code (end)
        /// </summary>
        /// <param name="applicationSessionExitDto">
        /// Application session exit information.
        /// </param>
        [OperationContract(Action = "http://schemas.toolsuite.example/2015/services/Statistics/IApplicationSessionService/SetSessionExitInfo", IsOneWay = true)]
        Task SetSessionExitInfoAsync(LORVIVIO.Services.Statistics.Contracts.DataContracts.
            ApplicationSessionExit applicationSessionExitDto);

		/// <summary>
		/// A local convenience with no OperationContract, so it is never exposed as a service
		/// operation.
		/// </summary>
		void TrackApplicationSession(Guid sessionGuid, Guid? parentSessionGuid, String applicationName,
			String version, String launchLocation, DateTime timestamp, IProject project);

		/// <summary>
		/// Local helper as well; it maps onto the one-way exit-info call and is not sent itself.
		/// </summary>
		void TrackApplicationExit(Guid sessionGuid, Int32 exitCode, DateTime timestamp, Int64 peakWorkingSet,
			Int64 totalProcessTime);
        #endregion // Client Methods
    }

} // LORVIVIO.Services.Statistics.Contracts.ServiceContracts namespace

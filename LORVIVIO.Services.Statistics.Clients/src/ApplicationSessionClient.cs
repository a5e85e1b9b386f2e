using System;
using System.Threading.Tasks;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Interop.Microsoft.Windows.SystemSpecs;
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
    public class ApplicationSessionClient : 
        ConfigClientBase<IApplicationSessionService>, 
        IApplicationSessionService,
        ServerContracts.IApplicationSessionService
    {
        #region Constructor(s)
        
        /// <summary>
        /// Default constructor. Retrieves the default url from configuration
        /// system.
        /// </summary>
        /// <param name="server"></param>
        /// <param name="uriScheme"></param>
        /// <param name="log"></param>
        public ApplicationSessionClient(IServer server, string uriScheme, ILog log)
            : base(server, uriScheme, log)
        {
        }

        #endregion // Constructor(s)

        #region IApplicationSessionService Implementation

        /// <summary>
        /// Add an application session to the database.
        /// </summary>
        /// <param name="applicationSessionDto"></param>
        public void AddSession(ApplicationSession applicationSessionDto)
        {
            // The synchronous call goes through the server-side contract, so the channel is cast
            // to it; the client contract is used only for the async calls.
            base.ExecuteClientAction(
                channel => ((ServerContracts.IApplicationSessionService)channel).AddSession(applicationSessionDto));
        }
        
        /// <summary>
        /// Add an application session to the database async.
        /// </summary>
        /// <param name="applicationSessionDto"></param>
        /// <returns></returns>
        async public Task AddSessionAsync(ApplicationSession applicationSessionDto)
        {
            // The async path uses the channel's own async operation instead of the server contract
            // cast used by the blocking call.
            await base.ExecuteAsyncClientAction(channel => channel.AddSessionAsync(applicationSessionDto));
        }

        /// <summary>
        /// Set the exit info required for an application session.
        /// </summary>
        /// <param name="applicationSessionExitDto"></param>
        public void SetSessionExitInfo(ApplicationSessionExit applicationSessionExitDto)
        {
            // Cast to the server contract for the blocking call, matching AddSession.
            base.ExecuteClientAction(
                channel => ((ServerContracts.IApplicationSessionService)channel).SetSessionExitInfo(applicationSessionExitDto));
        }

        /// <summary>
        /// Set the exit info required for an application session async.
        /// </summary>
        /// <param name="applicationSessionExitDto"></param>
        /// <returns></returns>
        async public Task SetSessionExitInfoAsync(ApplicationSessionExit applicationSessionExitDto)
        {
            await base.ExecuteAsyncClientAction(channel => channel.SetSessionExitInfoAsync(applicationSessionExitDto));
        }

        #endregion // IApplicationSessionService Implementation

        #region Public Methods to make Easier Calls

        /// <summary>
        /// Builds an application session from the application, user and machine details and sends it to the service.
        /// </summary>
        /// <param name="sessionGuid"></param>
        /// <param name="parentSessionGuid"></param>
        /// <param name="applicationName"></param>
        /// <param name="version"></param>
        /// <param name="launchLocation"></param>
        /// <param name="timestamp"></param>
        /// <param name="project"></param>
        public void TrackApplicationSession(Guid sessionGuid, Guid? parentSessionGuid, String applicationName, String version, String launchLocation, DateTime timestamp,
            IProject project)
        {
            // The open timestamp is converted to UTC so sessions from different time zones compare
            // on one clock; a Local or Unspecified kind is treated as local time by
            // ToUniversalTime.
            ApplicationSession session = new ApplicationSession();
            session.SessionGuid = sessionGuid;
            session.ParentSessionGuid = parentSessionGuid;
            session.OpenTimestamp = timestamp.ToUniversalTime();

            Application app = new Application();
            app.ApplicationName = applicationName;
            app.Version = version;
            // The project must not be null, and neither may its Config or CurrentStudio, or
            // building the session throws before anything is sent.
            app.Project = project.Name;
            app.ToolsRoot = project.Config.ToolsRootDirectory;
            app.LaunchLocation = launchLocation;

            User user = new User();
            // User and machine details come from the current process and machine, not from the
            // caller, so the session always describes where this code runs.
            user.UserName = Environment.UserName;
            user.Studio = project.Config.CurrentStudio.Name;

            Machine machine = new Machine();
            machine.MachineName = Environment.MachineName;
            // Hardware details are read at the moment of tracking, so each session records the
            // machine state it was launched on.
            machine.ProcessorName = SystemInfo.Processor.Name;
            machine.LogicalProcessorCount = SystemInfo.Processor.NumberOfLogicalProcessors;
            machine.CoreCount = SystemInfo.Processor.NumberOfCores;
            machine.MemoryCapacity = SystemInfo.Memory.Capacity;
            machine.GraphicsCardName = SystemInfo.GraphicsCard.Name;
            
            session.Application = app;
            session.User = user;
            session.Machine = machine;

            // Sent synchronously, so the caller blocks until the service call completes and sees
            // any failure it raises.
            AddSession(session);
        }

        /// <summary>
        /// Sends the exit information for an application session to the service.
        /// </summary>
        /// <param name="sessionGuid"></param>
        /// <param name="exitCode"></param>
        /// <param name="timestamp"></param>
        /// <param name="peakWorkingSet"></param>
        /// <param name="totalProcessTime"></param>
        public void TrackApplicationExit(Guid sessionGuid, int exitCode, DateTime timestamp, long peakWorkingSet, long totalProcessTime)
        {
            ApplicationSessionExit session = new ApplicationSessionExit();
            // The close time is taken from the current UTC clock; the timestamp argument is not
            // used.
            session.CloseTimestamp = DateTime.UtcNow;
            session.ExitCode = exitCode;
            session.PeakWorkingSet = peakWorkingSet;
            session.SessionGuid = sessionGuid;
            // The total processor time is passed through unchanged in whatever unit the caller
            // supplies.
            session.TotalProcessorTime = totalProcessTime;
            
            // Sent synchronously, like TrackApplicationSession.
            SetSessionExitInfo(session);
        }

        #endregion

    } // ApplicationSessionClient
}

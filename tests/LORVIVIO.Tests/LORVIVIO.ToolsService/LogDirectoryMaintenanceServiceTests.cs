/*
 * Starts the log-folder maintenance service against the shared toolsroot config and checks which
 * log folders it removes. One folder is back-dated 30 days and the other is left new. A local
 * override written into the config's services folder sets Check Frequency to 1. The test pumps a
 * dispatcher frame for 2.5 seconds, then stops the service and checks which folder survived. The
 * finally block removes the override file and whatever folders remain.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Configuration;
using LORVIVIO.Tests.Configuration;
using LORVIVIO.ToolsService.Contracts;
using Xunit;

namespace LORVIVIO.Tests.ToolsService
{
    /// <summary>
    /// The tools service's own plug-in, as its MEF export is created: started on the toolsroot/ config with a
    /// local parameter override that checks every second, it deletes the log folders older than the log age.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class LogDirectoryMaintenanceServiceTests
    {
        [Fact]
        public void Start_DeletesOnlyLogFoldersOlderThanLogAge()
        {
            IConfig config = ToolsRoot.Config;
            string local = Path.Combine(config.ToolsConfigDirectory, "services", "LogDirectoryMaintenanceService.local.meta");
            string old = Path.Combine(config.ToolsLogsDirectory, "old_" + Guid.NewGuid().ToString("N"));
            string recent = Path.Combine(config.ToolsLogsDirectory, "recent_" + Guid.NewGuid().ToString("N"));
            try
            {
                File.WriteAllText(local, "<ParameterDictionary><Parameters><Item key=\"Check Frequency\" type=\"PODParameter\">" +
                    "<Type>Integer</Type><Value>1</Value></Item></Parameters></ParameterDictionary>");
                Directory.CreateDirectory(old);
                Directory.CreateDirectory(recent);
                Directory.SetLastWriteTime(old, DateTime.Now.AddDays(-30));

                // The type is loaded by its assembly-qualified name with throwOnError set, and
                // Activator's nonPublic flag allows a non-public constructor.
                Type type = Type.GetType("LORVIVIO.ToolsService.Services.LogDirectoryMaintenanceService, LORVIVIO.ToolsService", true);
                IToolsService service = (IToolsService)Activator.CreateInstance(type, true);
                IUniversalLog log = LogFactory.CreateUniversalLog("tools_service");
                service.Start(log, config);
                Assert.Equal(ServiceState.Running, service.Status);

                DispatcherFrame frame = new DispatcherFrame();
                // After 2.5 seconds the timer clears Continue, which ends PushFrame. Until then
                // this thread processes dispatcher work, which a plain sleep would not do.
                using (new Timer(_ => frame.Continue = false, null, 2500, Timeout.Infinite))
                    Dispatcher.PushFrame(frame);
                service.Stop(log);

                // The 30-day-old folder is gone and the new one remains, so the age cut-off lies
                // somewhere between now and 30 days ago.
                Assert.False(Directory.Exists(old));
                Assert.True(Directory.Exists(recent));
                Assert.Equal(ServiceState.Stopped, service.Status);
            }
            finally
            {
                File.Delete(local);
                // The service normally deletes old, so it is only still here to remove when the
                // test failed before that happened.
                if (Directory.Exists(old)) Directory.Delete(old, true);
                Directory.Delete(recent, true);
            }
        }
    }
}

/*
 * Enables the download-log command only while the data context allows downloading the selected
 * jobs' logs, then awaits the context's download, passing it the message box service.
 */
using System;
using LORVIVIO.Automation.ViewModel;
using LORVIVIO.Editor;

namespace LORVIVIO.Automation.Commands
{
    public class DownloadJobLogAction : ButtonAction<AutomationMonitorDataContext>
    {
        public DownloadJobLogAction(ParameterResolverDelegate<AutomationMonitorDataContext> resolver)
            : base(resolver)
        {
        }

        public override Boolean CanExecute(AutomationMonitorDataContext dc)
        {
            return dc.CanDownloadSelectedJobsLogs();
        }

        public async override void Execute(AutomationMonitorDataContext dc)
        {
            // Rechecks the CanExecute condition, so nothing is downloaded if the selection no
            // longer qualifies when the command runs.
            if (!dc.CanDownloadSelectedJobsLogs())
            {
                return;
            }

            IMessageBoxService msgService =
                GetService<IMessageBoxService>();
            await dc.OnDownloadJobLog(msgService);
        }
    } // DownloadJobLogAction
} // LORVIVIO.Automation.Commands

/*
 * Enables the download-output command only while the data context allows downloading the selected
 * jobs' output files, then awaits the context's download with the message box service.
 */
using System;
using LORVIVIO.Automation.ViewModel;
using LORVIVIO.Editor;

namespace LORVIVIO.Automation.Commands
{
    public class DownloadJobOutputAction : ButtonAction<AutomationMonitorDataContext>
    {
        public DownloadJobOutputAction(ParameterResolverDelegate<AutomationMonitorDataContext> resolver)
            : base(resolver)
        {
        }

        public override Boolean CanExecute(AutomationMonitorDataContext dc)
        {
            return dc.CanDownloadSelectedJobsOutput();
        }

        public async override void Execute(AutomationMonitorDataContext dc)
        {
            // Repeats the CanExecute test at run time; if the selected jobs no longer qualify, the
            // method returns without downloading.
            if (!dc.CanDownloadSelectedJobsOutput())
            {
                return;
            }

            IMessageBoxService msgService =
                GetService<IMessageBoxService>();
            await dc.OnDownloadJobOutput(msgService);
        }
    } // DownloadJobOutputAction
} // LORVIVIO.Automation.Commands

/*
 * Launches the automation console as a separate process for the selected automation service,
 * filling its argument template from that service's settings. The command is always enabled, so a
 * missing selection is reported in an error box instead.
 */
using System;
using System.Diagnostics;
using LORVIVIO.Automation.ViewModel;
using LORVIVIO.Base;
using LORVIVIO.Configuration;
using LORVIVIO.Editor;

namespace LORVIVIO.Automation.Commands
{
    public class OpenAutomationConsoleAction : ButtonAction<AutomationMonitorDataContext>
    {
        public OpenAutomationConsoleAction(ParameterResolverDelegate<AutomationMonitorDataContext> resolver)
            : base(resolver)
        {
        }

        public override Boolean CanExecute(AutomationMonitorDataContext dc)
        {
            return true;
        }

        public async override void Execute(AutomationMonitorDataContext dc)
        {
            IMessageBoxService msgService =
                GetService<IMessageBoxService>();

            if (dc.SelectedAutomationService == null)
            {
                msgService.ShowStandardErrorBox("No Automation Service selected.", dc.Title);
                return;
            }

            IEnvironment environment = ConfigFactory.CreateEnvironment();
            environment.Add(@"branch", dc.SelectedAutomationService.AutomationService.Console.BranchName);
            environment.Add(@"host", new Uri(dc.SelectedAutomationService.AutomationService.ServerHost).Host);

            String arguments = environment.Subst(dc.SelectedAutomationService.AutomationService.Console.Arguments);

            Process proc = new Process();
            // The path is built from the RS_TOOLSROOT environment variable; if that variable is
            // undefined, the placeholder stays in the path unexpanded.
            proc.StartInfo.FileName = Environment.ExpandEnvironmentVariables(@"%RS_TOOLSROOT%\ironlib\lib\LORVIVIO.Pipeline.Automation.Console.exe");
            proc.StartInfo.Arguments = arguments;
            proc.StartInfo.UseShellExecute = true;
            proc.Start();
        }
    } // OpenAutomationConsoleAction
} // LORVIVIO.Automation.Commands

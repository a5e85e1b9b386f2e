/*
 * Always-enabled button action that starts the automation monitor data context's asynchronous
 * refresh.
 */
using System;
using LORVIVIO.Automation.ViewModel;
using LORVIVIO.Editor;

namespace LORVIVIO.Automation.Commands
{
    public class RefreshAction : ButtonAction<AutomationMonitorDataContext>
    {
        public RefreshAction(ParameterResolverDelegate<AutomationMonitorDataContext> resolver)
            : base(resolver)
        {
        }

        public override Boolean CanExecute(AutomationMonitorDataContext dc)
        {
            return true;
        }

        public override void Execute(AutomationMonitorDataContext dc)
        {
            // The returned task is not awaited, so Execute does not wait for the refresh to
            // complete.
            dc.RefreshAsync();
        }
    } // RefreshAction
} // LORVIVIO.Automation.Commands

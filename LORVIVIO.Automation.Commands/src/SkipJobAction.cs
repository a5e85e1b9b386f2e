/*
 * Button action that is enabled only while the data context says the selected jobs can be skipped,
 * and then awaits the context's skip operation.
 */
using System;
using LORVIVIO.Automation.ViewModel;
using LORVIVIO.Editor;

namespace LORVIVIO.Automation.Commands
{
    public class SkipJobAction : ButtonAction<AutomationMonitorDataContext>
    {
        public SkipJobAction(ParameterResolverDelegate<AutomationMonitorDataContext> resolver)
            : base(resolver)
        {
        }

        public override Boolean CanExecute(AutomationMonitorDataContext dc)
        {
            return dc.CanSkipSelectedJobs();
        }

        public async override void Execute(AutomationMonitorDataContext dc)
        {
            // The condition is tested again at run time, so the skip is requested only while it
            // still holds.
            if (dc.CanSkipSelectedJobs())
            {
                await dc.OnSkipJobs();
            }
        }
    } // SkipJobAction
} // LORVIVIO.Automation.Commands

/*
 * Internal button action for the open-job-log command on the automation monitor; its CanExecute
 * returns true for every data context, so this action never disables the button.
 */
using System;
using LORVIVIO.Automation.ViewModel;
using LORVIVIO.Editor;

namespace LORVIVIO.Automation.Commands
{
    internal class OpenJobLogAction : ButtonAction<AutomationMonitorDataContext>
    {
        public OpenJobLogAction(ParameterResolverDelegate<AutomationMonitorDataContext> resolver)
            : base(resolver)
        {
        }

        public override Boolean CanExecute(AutomationMonitorDataContext dc)
        {
            return true;
        }

        public override void Execute(AutomationMonitorDataContext dc)
        {

        }
    } // OpenJobLogAction
} // LORVIVIO.Automation.Commands

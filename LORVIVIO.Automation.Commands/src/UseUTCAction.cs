/*
 * Toggle action that copies its toggle state into the UseUTC flag of the data context and of every
 * job view model, then starts a refresh without awaiting it.
 */
using System;
using LORVIVIO.Automation.ViewModel;
using LORVIVIO.Editor;

namespace LORVIVIO.Automation.Commands
{
    public class UseUTCAction : ToggleButtonAction<AutomationMonitorDataContext>
    {
        public UseUTCAction(ParameterResolverDelegate<AutomationMonitorDataContext> resolver)
            : base(resolver)
        {
        }

        public override void Execute(AutomationMonitorDataContext dc)
        {
            dc.UseUTC = base.IsToggled;
            foreach (JobViewModel jobViewModel in dc.Jobs)
            {
                jobViewModel.UseUTC = base.IsToggled;
            }
            dc.RefreshAsync();
        }

        protected override Boolean GetInitialToggleState(SolvitraRoutedCommand command)
        {
            // The button always starts untoggled, whatever command it is attached to.
            return false;
        }
    } // UseUTCAction
} // LORVIVIO.Automation.Commands

using LORVIVIO.Configuration.Automation;
using LORVIVIO.Configuration.Portal;

namespace LORVIVIO.ToolsPortal.ViewModels
{
    /// <summary>
    /// Model of a page showing one automation service of a project.
    /// </summary>
    public class AutomationViewModel : BaseViewModel
    {
        #region Properties
        /// <summary>
        /// The automation service shown.
        /// </summary>
        public IAutomationServiceViewConfig AutomationServiceView { get; private set; }

        /// <summary>
        /// The job to select on the page; null for none.
        /// </summary>
        public string JobId { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// A model for an automation service page.
        /// </summary>
        public AutomationViewModel(IPortalConfig portalConfig, IAutomationServiceViewConfig automationServiceView, string jobId = null)
            : base(portalConfig)
        {
            this.AutomationServiceView = automationServiceView;
            this.JobId = jobId;
        }
        #endregion // Constructor(s)
    }
} // LORVIVIO.ToolsPortal.ViewModels namespace

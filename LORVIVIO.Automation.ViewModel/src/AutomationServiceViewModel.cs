using System;
using System.ComponentModel;
using LORVIVIO.Pipeline.Automation.Common.Client;
using LORVIVIO.Base.Logging;
using LORVIVIO.Pipeline.Automation.Consumers;
using P4API;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Services.Messages;
using LORVIVIO.Base.IO;
using LORVIVIO.Base;
using LORVIVIO.Configuration.Automation;

namespace LORVIVIO.Automation.ViewModel
{
    /// <summary>
    /// View model for an automation service
    /// </summary>
    public class AutomationServiceViewModel : ViewModelBase
    {
        #region Privator Members

        /// <summary>
        /// Service info
        /// </summary>
        private IAutomationServiceConfig _automationService;

        private bool _isExpanded;

        #endregion // Privator Members

        #region Properties

        /// <summary>
        /// Display name
        /// </summary>
        public string DisplayName
        {
            get
            {
                // The host is upper-cased only for display; FriendlyName and ServerHost must both
                // be set or this getter throws.
                return String.Format("{0} [{1}]", _automationService.FriendlyName, new Uri(_automationService.ServerHost).Host.ToUpper());
            }
        }

        /// <summary>
        /// Service info instance associated with this workbench
        /// </summary>
        public IAutomationServiceConfig AutomationService
        {
            get { return _automationService; }
            // Setters are private, so the service and expanded state only change from within this
            // class.
            private set { SetProperty(ref _automationService, value); }
        }

        /// <summary>
        /// Flag that determines whether this service is expanded
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            private set { SetProperty(ref _isExpanded, value); }
        }

        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Constructor that takes a IAutomationServiceConfig instance
        /// </summary>
        public AutomationServiceViewModel(IAutomationServiceConfig service)
        {
            // The field is assigned directly, so no change notification is raised during
            // construction.
            _automationService = service;
        }

        #endregion // Constructor
    }
}

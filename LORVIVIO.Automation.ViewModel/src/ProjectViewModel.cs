using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Configuration.Automation;

namespace LORVIVIO.Automation.ViewModel
{
    /// <summary>
    /// View model for a project and the automation services configured for it.
    /// </summary>
    public class ProjectViewModel : ViewModelBase
    {
        #region Private Members

        private IProject _project;
        private bool _isExpanded;
        private ObservableCollection<AutomationServiceViewModel> _automationServices;

        #endregion // Private Members

        #region Properties

        /// <summary>
        /// Project this view model is for.
        /// </summary>
        public IProject Project
        {
            get { return _project; }
            private set { SetProperty(ref _project, value); }
        }

        /// <summary>
        /// Flag that determines whether this project is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetProperty(ref _isExpanded, value); }
        }

        /// <summary>
        /// One view model per automation service of the project.
        /// </summary>
        public ObservableCollection<AutomationServiceViewModel> AutomationServices
        {
            get { return _automationServices; }
            private set { SetProperty(ref _automationServices, value); }
        }

        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Constructor; project, its expanded state and its automation services.
        /// </summary>
        public ProjectViewModel(IProject project, bool isExpanded, IEnumerable<IAutomationServiceConfig> services)
        {
            _project = project;
            _isExpanded = isExpanded;
            _automationServices = new ObservableCollection<AutomationServiceViewModel>(
                services.Select(s => new AutomationServiceViewModel(s)));
        }

        #endregion // Constructor
    }
} // LORVIVIO.Automation.ViewModel namespace

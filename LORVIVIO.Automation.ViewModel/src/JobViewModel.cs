using System;
using System.Collections.Generic;
using LORVIVIO.Configuration.Automation;
using LORVIVIO.Interop.Bugstar.Organisation;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Triggers;

namespace LORVIVIO.Automation.ViewModel
{
    /// <summary>
    /// View model for a job of an automation service.
    /// </summary>
    public class JobViewModel : ViewModelBase
    {
        #region Private Members

        private IJob _job;
        private bool _useUTC;
        private Uri _automationAdminService;
        private Uri _fileTransferService;
        private Uri _fileBrowserUri;
        private IEnumerable<User> _users;

        #endregion // Private Members

        #region Properties

        /// <summary>
        /// Job shown.
        /// </summary>
        public IJob Job
        {
            get { return _job; }
        }

        /// <summary>
        /// Job identifier.
        /// </summary>
        public Guid Id
        {
            get { return _job.ID; }
        }

        /// <summary>
        /// Job state, as the server last reported it.
        /// </summary>
        public JobState State
        {
            get { return _job.State; }
        }

        /// <summary>
        /// What triggered the job.
        /// </summary>
        public ITrigger Trigger
        {
            get { return _job.Trigger; }
        }

        /// <summary>
        /// Administration service of the server the job is on.
        /// </summary>
        public Uri AutomationAdminService
        {
            get { return _automationAdminService; }
        }

        /// <summary>
        /// File transfer service of the server the job is on.
        /// </summary>
        public Uri FileTransferService
        {
            get { return _fileTransferService; }
        }

        /// <summary>
        /// Whether times are shown in Coordinated Universal Time (UTC).
        /// </summary>
        public bool UseUTC
        {
            get { return _useUTC; }
            set { SetProperty(ref _useUTC, value); }
        }

        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Constructor; the job's service, the job, the Perforce web server, the project users and
        /// whether times are shown in UTC.
        /// </summary>
        public JobViewModel(IAutomationServiceConfig service, IJob job, Uri fileBrowserUri, IEnumerable<User> users, bool useUTC)
        {
            _job = job;
            _fileBrowserUri = fileBrowserUri;
            _users = users;
            _useUTC = useUTC;
            // The server's automation and file transfer services, as the server host binds them.
            Uri serverHost = new Uri(service.ServerHost);
            _automationAdminService = new Uri(serverHost, "automation.svc");
            _fileTransferService = new Uri(String.Format("net.tcp://{0}:7010/FileTransfer.svc", serverHost.Host));
        }

        #endregion // Constructor
    }
} // LORVIVIO.Automation.ViewModel namespace

using System.Xml.Linq;
using LORVIVIO.Pipeline.Automation.Common.Jobs;

namespace LORVIVIO.ToolsPortal.ViewModels
{
    /// <summary>
    /// Model of the page showing a job's universal log.
    /// </summary>
    public class UlogViewModel : BaseViewModel
    {
        #region Properties
        /// <summary>
        /// Automation server host the job ran on.
        /// </summary>
        public string ServerHost { get; private set; }

        /// <summary>
        /// The job; null when it was not found.
        /// </summary>
        public Job Job { get; private set; }

        /// <summary>
        /// Show only the log's errors.
        /// </summary>
        public bool ErrorsOnly { get; private set; }

        /// <summary>
        /// The universal log document; null when it could not be read.
        /// </summary>
        public XDocument UlogDocument { get; private set; }

        /// <summary>
        /// The job has a build monitor file to download.
        /// </summary>
        public bool HasBuildMonitor { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// An empty model (no job asked for).
        /// </summary>
        public UlogViewModel()
        {
        }

        /// <summary>
        /// A model for a job's log.
        /// </summary>
        public UlogViewModel(string serverHost, Job job, bool errorsOnly, XDocument ulogDocument, bool hasBuildMonitor)
        {
            this.ServerHost = serverHost;
            this.Job = job;
            this.ErrorsOnly = errorsOnly;
            this.UlogDocument = ulogDocument;
            this.HasBuildMonitor = hasBuildMonitor;
        }
        #endregion // Constructor(s)
    }
} // LORVIVIO.ToolsPortal.ViewModels namespace

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Configuration.Automation;
using LORVIVIO.Configuration.Portal;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Consumers;

namespace LORVIVIO.ToolsPortal.Classes
{
    public class UlogClass
    {
        #region Constants
        private static readonly string LOG_CTX = "Portal's Ulog Helper Class";
        #endregion // Constants

        #region Members
        /// <summary>
        /// Private Universal Logging Object.
        /// </summary>
        private readonly IUniversalLog Log;
        #endregion // Members

        #region Properties
        /// <summary>
        /// TCP/HTTP Automation server host (derived in our web.config).
        /// </summary>
        public Uri ServerHostUri { get; private set; }
        /// <summary>
        /// File Transfer Server Host URI
        /// </summary>
        public Uri FileTransferServerHost { get; private set; }
        /// <summary>
        /// File Transfer object for getting the Job file list and file contents.
        /// </summary>
        public FileTransferServiceConsumer Filetransfer { get; private set; }
        /// <summary>
        ///  Dictionary of exceptions encountered by an instance.
        /// </summary>
        public Dictionary<String, Exception> Exceptions { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Builds the automation and file-transfer endpoints from web.config. Each instance
        /// collects its own failures in Exceptions instead of throwing them to the caller.
        /// </summary>
        public UlogClass(string serverHost)
        {
            // set up an empty exceptions dictionary.
            Exceptions = new Dictionary<String, Exception>();

            // init the logfactory and our ulog.
            LogFactory.Initialize(null, true);
            Log = LogFactory.CreateUniversalLog(LOG_CTX);

            // ServerHostTcpFormat must be a format string whose {0} takes the server host name.
            this.ServerHostUri = new Uri(String.Format(ConfigurationManager.AppSettings["ServerHostTcpFormat"], serverHost));
            // The relative FileTransferController value is resolved against ServerHostUri under
            // standard Uri rules. If the base path has no trailing slash, its last segment is
            // replaced rather than appended to.
            this.FileTransferServerHost = new Uri(ServerHostUri, ConfigurationManager.AppSettings["FileTransferController"]);

            this.Filetransfer = new FileTransferServiceConsumer(WebUtils.Config, FileTransferServerHost);
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Gets the job object for a job GUID from our Portal's Cached Automation Monitor Snapshot.
        /// </summary>
        /// <param name="jobID">Job GUID to search for.</param>
        /// <returns></returns>
        public Job GetJob(string jobID)
        {
            Job job = null;

            AutomationWrapper automationWrapper = new AutomationWrapper(ServerHostUri);
            try
            {
                job = automationWrapper.GetJobFromMonitor(jobID);
            }
            catch (Exception ex)
            {
                // Exceptions is keyed by the exception type name, so it holds at most one entry
                // per type. Dictionary.Add throws if that type name is already present.
                Exceptions.Add(ex.GetType().ToString(), ex);
            }

            // A null job comes either from a caught lookup failure or from the monitor not knowing
            // the ID. Both cases return null with an entry recorded.
            if (null == job)
            {
                // can't get far without a valid job, so add an exception to the exceptions dictionary and return a null.
                Exception ex = new Exception(String.Format("No Job Object for jobID='{0}' returned from the Automation Monitor '{1}'", jobID, automationWrapper.MonitorAdminServerHost));
                Exceptions[ex.GetType().ToString()] = ex;
            }

            return job;
        }

        /// <summary>
        /// Gets a Job object's universal log content as a string.
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public string GetUlogContent(IJob job)
        {
            string ulogContent = null;
            string ulogFilename = ConfigurationManager.AppSettings["UniversalLogFileName"];

            // A null job returns null before any timing starts, so no profiling row is written for
            // it.
            if (null == job)
            {
                return ulogContent;
            }

            Stopwatch stopwatch = Stopwatch.StartNew();

            // confirm in filetransferrer's returned list of filenames that the uLog is present, then grab it.
            string ulogRemoteFullFilepath = CheckFileAvailability(job, ulogFilename);
            if (null != ulogRemoteFullFilepath)
            {
                // now download the file on the filetransferrer into a string.
                ulogContent = GetFileContent(job, ulogRemoteFullFilepath);
            }
            else
            {
                // Reset zeroes the elapsed time, so a lookup where the log file is missing is
                // logged as 0 seconds rather than the time spent listing files.
                stopwatch.Reset();
                Exception ex = new FileNotFoundException(String.Format("No '{0}' found for '{1}' on '{2}'", ulogFilename, job.ID, FileTransferServerHost));
                Exceptions.Add(ex.GetType().ToString(),ex);
            }

            stopwatch.Stop();

            // write time profiling entry.
            StringBuilder headers = new StringBuilder();
            headers.Append("DateTime"); headers.Append(',');
            headers.Append("ServerHost"); headers.Append(',');
            headers.Append("Job ID"); headers.Append(',');
            headers.Append("Seconds");

            StringBuilder entry = new StringBuilder();
            // The "u" format gives a sortable UTC timestamp ending in 'Z' with no commas, so it
            // stays one CSV field.
            entry.Append(DateTime.UtcNow.ToString("u")); entry.Append(',');
            entry.Append(this.ServerHostUri);            entry.Append(',');
            entry.Append(job.ID);                        entry.Append(',');
            entry.Append(stopwatch.Elapsed.TotalSeconds);

            // The configured path is appended to the site root, so it must be relative and have no
            // leading separator. This needs a live HttpContext, so it only works within a request.
            string profilingFile = HttpContext.Current.Server.MapPath("~/") + ConfigurationManager.AppSettings["UniversalLogProfilingFullFilePath"];

            // Failures writing the profiling file are swallowed, so a timing problem never stops
            // the log content from being returned.
            try
            {
                // The header row is written only when the file is first created. Later calls just
                // append one row per lookup.
                if (!File.Exists(profilingFile))
                {
                    using (StreamWriter writer = File.CreateText(profilingFile)) { writer.WriteLine(headers.ToString()); }
                }
                using (StreamWriter writer = File.AppendText(profilingFile)) { writer.WriteLine(entry.ToString()); }
            }
            catch (Exception e)
            {
                int count = e.Message.Count();
            }

            return ulogContent;
        }

        /// <summary>
        /// Checks whether a file is present in a Job's local file directory.
        /// </summary>
        /// <param name="job"></param>
        /// <returns>The matching filename, or null if it is not present.</returns>
        public string CheckFileAvailability(IJob job, string filename)
        {
            string filepath = null;
            IEnumerable<string> jobFiles = new List<string>();
            try
            {
                // On a listing failure, jobFiles stays the empty list, so the method returns null
                // as if the file were absent.
                jobFiles = Filetransfer.FileAvailability(job);
            }
            catch (Exception ex)
            {
                Exceptions.Add(ex.GetType().ToString(),ex);
            }

            if (jobFiles.Count() > 0)
            {
                foreach (string existingFilename in jobFiles)
                {
                    // This is an exact, case-sensitive match against the listed names. The match
                    // returns the listed name itself, not a full path.
                    if (existingFilename == filename) { filepath = existingFilename; break; }
                }
            }

            return filepath;
        }

        /// <summary>
        /// Gets the file contents from a file on a FileTransferrer
        /// </summary>
        /// <param name="job"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string GetFileContent(IJob job, string remoteFilename)
        {
            string fileContent = null;
            string localFile = null;

            try
            {
                // DownloadJobFile returns null when the transfer reports failure. That null is
                // turned into an exception below so it is recorded like any other error.
                localFile = DownloadJobFile(job, remoteFilename);
                if (null != localFile)
                {
                    StreamReader sr = new StreamReader(localFile);
                    fileContent = sr.ReadToEnd();
                    sr.Close();
                }
                else { throw new Exception(String.Format("Could not Download file '{0}' from '{1}' to '{2}'", remoteFilename, FileTransferServerHost, localFile)); }
            }
            catch (Exception ex)
            {
                Exceptions.Add(ex.GetType().ToString(), ex);
            }
            finally
            {
                // The local copy is removed whether reading succeeded or not, so downloads never
                // pile up on the web server. When localFile is null, File.Exists returns false and
                // nothing is deleted.
                DeleteLocalFileIfExists(localFile);
            }

            return fileContent;
        }

        /// <summary>
        /// Download a file from a job directory on a FT to the local machine where this application is running.
        /// </summary>
        /// <param name="job"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string DownloadJobFile(IJob job, string remoteAndLocalFilename)
        {
            string localDownload = null;
            // The local path is derived from the client file directory plus the same file name
            // used remotely. It is only returned if DownloadFile reports success.
            string localFullFilepath = Path.Combine(Filetransfer.GetClientFileDirectory(job), remoteAndLocalFilename);
            byte[] fileBuffer = null;
            if (Filetransfer.DownloadFile(job, remoteAndLocalFilename, remoteAndLocalFilename, out fileBuffer))
            {
                localDownload = localFullFilepath;
            }
            return localDownload;
        }

        /// <summary>
        /// Read a Job object's ulog content into an Xml Document for further processing.
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public XDocument GetUlogXDocument(IJob job)
        {
            // Starts as an empty document, so a missing or unparseable log yields no elements
            // rather than null. Callers can query it without checks.
            XDocument xdoc = new XDocument();
            string rawUlog = GetUlogContent(job);
            if (null != rawUlog)
            {
                try
                {
                    xdoc = XDocument.Parse(rawUlog);
                }
                catch (System.Xml.XmlException ex) { this.Exceptions.Add(ex.GetType().ToString(), ex); }
            }
            return xdoc;
        }

        /// <summary>
        /// Get a generic list of error and exception entries from a job's ulog.
        /// </summary>
        /// <param name="job">The job of interest.</param>
        /// <returns>
        /// System.Collections.Generic.List<String> object with exception elements entered from a job's ulog content .
        /// </returns>
        public List<string> GetErrors(IJob job)
        {
            List<string> output = new List<string>();
            
            // Issue a new query for all of the 'like' message elements in a group.
            XDocument xdoc = GetUlogXDocument(job);
            {
                // Only direct children of each context element are examined. Deeper-nested entries
                // are not inspected.
                foreach (XElement contextElement in xdoc.Descendants("context"))
                {
                    foreach (XElement entryElement in contextElement.Elements())
                    {
                        // The log level is decided by the element's name, not its attributes. Only
                        // Error and Exception entries are kept, each as its text value.
                        LogLevel errorLevel = LogLevelUtils.GetLogLevelFromXmlElementName(entryElement.Name.ToString());
                        if (LogLevel.ToolException == errorLevel || LogLevel.Error == errorLevel)
                        {
                            output.Add(entryElement.Value);
                        }
                    }
                }
            }

            return output;
        }
        #endregion // Methods

        #region Private Methods
        /// <summary>
        /// Safely deletes a local file from the local slave's filesystem.
        /// </summary>
        /// <param name="localFile">string denoting the full path of a local file on the current slave.</param>
        public void DeleteLocalFileIfExists(string localFile)
        {
            try
            {
                // File.Exists returns false for null or invalid paths, so callers can pass an
                // unset path. Delete failures such as a locked file are recorded, not thrown.
                if (File.Exists(localFile))
                {
                    File.Delete(localFile);
                }
            }
            catch (Exception ex)
            {
                Exceptions.Add(ex.GetType().ToString(), ex);
            }
        }
        #endregion // Private Methods
    }
}

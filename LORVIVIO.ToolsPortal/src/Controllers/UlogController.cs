/*
 * Serves universal log views and downloads for one automation job, identified by a server host and
 * a job id. Every action builds a UlogClass for the host and loads the Job with GetJob. It then
 * reads errors, log content or a named job file through that same instance. Index renders the
 * parsed log document and reports the exceptions UlogClass recorded. The download actions turn log
 * text or a fetched job file into a file response.
 */
using System;
using System.Web.Mvc;
using LORVIVIO.Configuration.Portal;
using LORVIVIO.ToolsPortal.Classes;
using LORVIVIO.ToolsPortal.ViewModels;
using System.Text;
using System.Configuration;
using System.Collections.Generic;
using System.Xml.Linq;
using LORVIVIO.Pipeline.Automation.Common.Jobs;

namespace LORVIVIO.ToolsPortal.Controllers
{
    public class UlogController : ApplicationController
    {
        /// <summary>
        /// errorsOnly is passed to the view model. HasBuildMonitor records whether the file named
        /// by the BuildMonitorFilename setting is available for the job, so the page can offer it
        /// for download.
        /// </summary>
        public ActionResult Index(string serverHost, string jobId, bool errorsOnly = false)
        {
            // Missing parameters render the page with an empty model and a model-level error, and
            // no lookup is attempted.
            if (serverHost == null || jobId == null)
            {
                this.ModelState.AddModelError("", "Both ServerHost & JobId parameters must be provided");
                return View(new UlogViewModel());
            }

            UlogClass pUlogClass = new UlogClass(serverHost);
            Job pJob = pUlogClass.GetJob(jobId);

            XDocument pXDoc = pUlogClass.GetUlogXDocument(pJob);
            bool lHasBuildMonitor = false;

            if (pUlogClass.CheckFileAvailability(pJob, ConfigurationManager.AppSettings["BuildMonitorFilename"]) != null)
                lHasBuildMonitor = true;

            // Each exception UlogClass recorded during the calls above becomes a model error built
            // from its key followed by the exception's text. They are added only while no other
            // model error is present.
            if (this.ModelState.IsValid && pUlogClass.Exceptions.Count > 0)
            {
                foreach (KeyValuePair<string, Exception> pKVPair in pUlogClass.Exceptions)
                {
                    this.ModelState.AddModelError("", pKVPair.Key + pKVPair.Value);
                }
            }

            return View(new UlogViewModel(serverHost, pJob, errorsOnly, pXDoc, lHasBuildMonitor));
        }

        /// <summary>
        /// Returns the job's error lines from GetErrors as a JSON array of strings.
        /// </summary>
        public ActionResult Errors(string serverHost, string jobId)
        {
            UlogClass pUlogClass = new UlogClass(serverHost);
            Job pJob = pUlogClass.GetJob(jobId);

            List<String> pUlogErrors = pUlogClass.GetErrors(pJob);
            return Json(pUlogErrors, JsonRequestBehavior.AllowGet);
        }

        [HttpGet]
        public ActionResult GetULog(string serverHost, string jobId)
        {
            UlogClass pUlogClass = new UlogClass(serverHost);
            Job pJob = pUlogClass.GetJob(jobId);

            string pUlogData = pUlogClass.GetUlogContent(pJob);
            // A null log becomes an empty file rather than a failure. The MIME type and base file
            // name come from app settings, and jobId plus a dash is prefixed to the name.
            return File(new System.IO.MemoryStream(Encoding.UTF8.GetBytes(pUlogData ?? "")), ConfigurationManager.AppSettings["UniversalLogFileMimeType"],
                jobId + "-" + ConfigurationManager.AppSettings["UniversalLogFileName"]);
        }

        /// <summary>
        /// Produces the same output as GetULog, but only for a POST that carries a valid
        /// anti-forgery token.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DownloadULog(string serverHost, string jobId)
        {
            UlogClass pUlogClass = new UlogClass(serverHost);
            Job pJob = pUlogClass.GetJob(jobId);
            string pUlogContent = pUlogClass.GetUlogContent(pJob);

            return File(new System.IO.MemoryStream(Encoding.UTF8.GetBytes(pUlogContent ?? "")), ConfigurationManager.AppSettings["UniversalLogFileMimeType"],
                jobId + "-" + ConfigurationManager.AppSettings["UniversalLogFileName"]);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DownloadBuildMonitor(string serverHost, string jobId)
        {
            string pFilePath = null;
            
            UlogClass pUlogClass = new UlogClass(serverHost);
            Job pJob = pUlogClass.GetJob(jobId);

            string pFileName = ConfigurationManager.AppSettings["BuildMonitorFilename"];
            // CheckFileAvailability yields the job file's path when the file is available and null
            // otherwise; the download is attempted only for a non-null path.
            string pAvailablePath = pUlogClass.CheckFileAvailability(pJob, pFileName);

            if (pAvailablePath != null)
            {
                pFilePath = pUlogClass.DownloadJobFile(pJob, pAvailablePath);
            }

            // 404 covers both an unavailable file and a download that yielded no local path.
            if (pFilePath == null)
            {
                return HttpNotFound();
            }

            // The file is read fully into memory before the local copy is deleted, so the response
            // does not depend on a file that no longer exists.
            System.IO.MemoryStream pMemoryStream = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(pFilePath));
            pUlogClass.DeleteLocalFileIfExists(pFilePath);
            return File(pMemoryStream, ConfigurationManager.AppSettings["BuildMonitorMimeType"],
                jobId + "-" + pFileName);
        }
    }
} // LORVIVIO.ToolsPortal.Controllers namespace

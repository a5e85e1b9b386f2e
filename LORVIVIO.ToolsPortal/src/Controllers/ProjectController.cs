/*
 * Serves per-project portal pages and JSON endpoints for an automation service. Each action first
 * resolves the project's portal config from the route name. Project pages check the user's Bugstar
 * role membership directly, while automation actions go through GetAutomationServiceViewConfig,
 * which also resolves the service view by its id and skips the role check when that view allows
 * anonymous access. Actions that query live data wrap the view config in an AutomationWrapper, and
 * some check ServiceIsUp first. AutomationMonitorGroupedJobs stores the groups it fetches, and
 * AutomationMonitorGroupedJobsStatic reads the stored copy back instead of asking the service.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using System.Web.Security;
using System.Web.UI;
using LORVIVIO.Configuration.Portal;
using LORVIVIO.ToolsPortal.Classes;
using LORVIVIO.ToolsPortal.ViewModels;
using System.Text;
using System.ServiceModel;
using LORVIVIO.Interop.Bugstar;
using LORVIVIO.ShortcutMenu.Clients;
using System.Configuration;
using LORVIVIO.Pipeline.Automation.Common.Services;
using LORVIVIO.Pipeline.Automation.Common.Services.Messages;

namespace LORVIVIO.ToolsPortal.Controllers
{
    /// <summary>
    /// An unknown project, an unknown service alias and a refused user all get the same 404, so a
    /// caller cannot tell whether a project or view exists.
    /// </summary>
    public class ProjectController : ApplicationController
    {
        public ActionResult Index(string projectRouteName)
        {
            IPortalConfig projPortalConfig = WebUtils.GetProjectPortalConfig(projectRouteName);
            // The null test comes first so that the short-circuiting || never reads BugstarConfigs
            // from a missing config.
            if (projPortalConfig == null || 
                !IsUserAuthorised(projPortalConfig.BugstarConfigs, this.User.Identity.Name))
            {
                return HttpNotFound();
            }

            BaseViewModel model = new BaseViewModel(projPortalConfig);
            return View(model);
        }


        /// <summary>
        /// Asks a shortcut-menu service on the requesting client's own machine to run one shortcut
        /// item, identified by the GUID in id.
        /// </summary>
        public ActionResult SyncBuilds(string projectRouteName, string id)
        {
            IPortalConfig projPortalConfig = WebUtils.GetProjectPortalConfig(projectRouteName);
            if (projPortalConfig == null ||
                !IsUserAuthorised(projPortalConfig.BugstarConfigs, this.User.Identity.Name))
            {
                return HttpNotFound();
            }

            // Encode request under the 'NetTcpBinding' wire format
            var binding = new NetTcpBinding();
            // The app setting is a format string whose {0} receives the caller's IP address, so
            // the service must be listening on the caller's host; if the setting is absent,
            // string.Format throws ArgumentNullException.
            var endpoint = new EndpointAddress(string.Format(ConfigurationManager.AppSettings["ShortcutMenuServiceFormat"],
                this.Request.UserHostAddress));

            ShortcutMenuClient client = new ShortcutMenuClient(binding, endpoint);
            // new Guid throws FormatException for text that is not a GUID and
            // ArgumentNullException for null, and nothing here catches either.
            client.InvokeShortcutItem(new Guid(id));

            // An empty JSON object serves as the acknowledgement; AllowGet is required because
            // MVC's JsonResult otherwise rejects GET requests.
            return Json(new { }, JsonRequestBehavior.AllowGet);
        }

        public ActionResult AutomationStatus(string projectRouteName, string id = null)
        {
            IPortalConfig projPortalConfig = WebUtils.GetProjectPortalConfig(projectRouteName);
            if (projPortalConfig == null ||
                !IsUserAuthorised(projPortalConfig.BugstarConfigs, this.User.Identity.Name))
            {
                return HttpNotFound();
            }

            BaseViewModel model = new BaseViewModel(projPortalConfig);
            return View(model);
        }

        [HttpGet]
        public ActionResult AutomationAllJobs(string projectRouteName)
        {
            IPortalConfig projPortalConfig = WebUtils.GetProjectPortalConfig(projectRouteName);
            if (projPortalConfig == null ||
                !IsUserAuthorised(projPortalConfig.BugstarConfigs, this.User.Identity.Name))
            {
                return HttpNotFound();
            }

            BaseViewModel model = new BaseViewModel(projPortalConfig);
            return View(model);
        }

        /// <summary>
        /// GetAutomationServiceViewConfig returns null for a missing project config, so no separate
        /// project check is needed before it.
        /// </summary>
        [HttpGet]
        public ActionResult AutomationEvents(string projectRouteName, string id)
        {
            IPortalConfig projPortalConfig = WebUtils.GetProjectPortalConfig(projectRouteName);
            LORVIVIO.Configuration.Automation.IAutomationServiceViewConfig automationServiceViewConfig = GetAutomationServiceViewConfig(projPortalConfig, id);
            if (automationServiceViewConfig == null)
            {
                return HttpNotFound();
            }

            AutomationViewModel model = new AutomationViewModel(projPortalConfig, automationServiceViewConfig);
            return View(model);
        }

        /// <summary>
        /// AllowAnonymous lets unauthenticated requests reach the action, and access to the
        /// specific view is then decided by GetAutomationServiceViewConfig.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        public ActionResult Automation(string projectRouteName, string id = null, string JobId = null)
        {
            // Without an alias there is no service view to show, so the request falls back to the
            // project's status page.
            if (id == null)
                return RedirectToAction("AutomationStatus", new { projectRouteName = projectRouteName });

            IPortalConfig projPortalConfig = WebUtils.GetProjectPortalConfig(projectRouteName);
            LORVIVIO.Configuration.Automation.IAutomationServiceViewConfig automationServiceViewConfig = GetAutomationServiceViewConfig(projPortalConfig, id);
            if (automationServiceViewConfig == null)
            {               
                // Unlike the other actions, a failed lookup sends the user to log in, with the
                // current path as the return URL, since a null can mean an unauthenticated visit
                // to a protected view. An unknown project or alias also lands here.
                return RedirectToAction("Login","Account", new { returnUrl = Request.Url.AbsolutePath });
            }

            // JobId is handed to the model as given and may be null.
            AutomationViewModel model = new AutomationViewModel(projPortalConfig, automationServiceViewConfig, JobId);
            return View(model);
        }

        [HttpGet]
        public ActionResult AutomationGraphs(string projectRouteName, string id)
        {
            IPortalConfig projPortalConfig = WebUtils.GetProjectPortalConfig(projectRouteName);
            LORVIVIO.Configuration.Automation.IAutomationServiceViewConfig automationServiceViewConfig = GetAutomationServiceViewConfig(projPortalConfig, id);
            if (automationServiceViewConfig == null)
            {
                return HttpNotFound();
            }

            AutomationViewModel model = new AutomationViewModel(projPortalConfig, automationServiceViewConfig);
            return View(model);
        }

        [AllowAnonymous]
        [HttpGet]
        public ActionResult AutomationMonitor(string projectRouteName, string id)
        {
            IPortalConfig projPortalConfig = WebUtils.GetProjectPortalConfig(projectRouteName);
            LORVIVIO.Configuration.Automation.IAutomationServiceViewConfig automationServiceViewConfig = GetAutomationServiceViewConfig(projPortalConfig, id);
            if (automationServiceViewConfig == null)
            {
                return HttpNotFound();
            }

            AutomationWrapper automationWrapper = new AutomationWrapper(automationServiceViewConfig);
            // When the service is reported down, the endpoint answers 404 before any consumer call
            // is made.
            if (!automationWrapper.ServiceIsUp)
            {
                return HttpNotFound();
            }

            var taskStatuses = automationWrapper.AutomationConsumer.Monitor();
            var workerStatuses = automationWrapper.AutomationConsumer.Clients();
            // Task statuses and worker statuses come from two separate calls and are merged into
            // one object with the properties TaskStatuses and Workers.
            return Json(new { TaskStatuses = taskStatuses, Workers = workerStatuses }, JsonRequestBehavior.AllowGet);
        }

        public ActionResult AutomationAdmin(string projectRouteName, string id, string actionName, string jobID)
        {
            IPortalConfig projPortalConfig = WebUtils.GetProjectPortalConfig(projectRouteName);
            LORVIVIO.Configuration.Automation.IAutomationServiceViewConfig automationServiceViewConfig = GetAutomationServiceViewConfig(projPortalConfig, id);
            if (automationServiceViewConfig == null)
            {
                return HttpNotFound();
            }

            AutomationWrapper automationWrapper = new AutomationWrapper(automationServiceViewConfig);
            if (!automationWrapper.ServiceIsUp)
            {
                return HttpNotFound();
            }

            JobResponse jobResponse;

            // The action name must exactly match a JobOp member name, case included. For example,
            // "Skip" calls SkipJob, while "skip" falls through to the final 404.
            if (actionName == JobOp.Skip.ToString())
            {
                // A malformed jobID makes new Guid throw here; the same applies to the two
                // branches below.
                jobResponse = automationWrapper.AutomationConsumer.SkipJob(new Guid(jobID));
            }
            else if (actionName == JobOp.Reprocessed.ToString())
            {
                jobResponse = automationWrapper.AutomationConsumer.ReprocessJob(new Guid(jobID));
            }
            else if (actionName == JobOp.Prioritised.ToString())
            {
                jobResponse = automationWrapper.AutomationConsumer.PrioritiseJob(new Guid(jobID));
            }
            else
            {
                // Any other action name returns 404 without touching the job service.
                return HttpNotFound();
            }

            return Json(jobResponse, JsonRequestBehavior.AllowGet);

        }

        public ActionResult AutomationMonitorJobs(string projectRouteName, string id)
        {
            IPortalConfig projPortalConfig = WebUtils.GetProjectPortalConfig(projectRouteName);
            LORVIVIO.Configuration.Automation.IAutomationServiceViewConfig automationServiceViewConfig = GetAutomationServiceViewConfig(projPortalConfig, id);
            if (automationServiceViewConfig == null)
            {
                return HttpNotFound();
            }

            AutomationWrapper automationWrapper = new AutomationWrapper(automationServiceViewConfig);

            // No ServiceIsUp check is made before this call.
            var allMonitorJobs = automationWrapper.GetAllJobsFromMonitor();

            return Json(allMonitorJobs, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// The client-side output cache lets the browser reuse a response under the Cache90Secs
        /// profile, so repeated polls within that window do not reach the server.
        /// </summary>
        [HttpGet]
        [OutputCache(CacheProfile = "Cache90Secs", Location = OutputCacheLocation.Client)]
        [AllowAnonymous]
        public ActionResult AutomationMonitorGroupedJobs(string projectRouteName, string id)
        {
            IPortalConfig projPortalConfig = WebUtils.GetProjectPortalConfig(projectRouteName);
            LORVIVIO.Configuration.Automation.IAutomationServiceViewConfig automationServiceViewConfig = GetAutomationServiceViewConfig(projPortalConfig, id);
            if (automationServiceViewConfig == null)
            {
                return HttpNotFound();
            }

            AutomationWrapper automationWrapper = new AutomationWrapper(automationServiceViewConfig);
            if (!automationWrapper.ServiceIsUp)
            {
                return HttpNotFound();
            }

            AutomationGroupedJobs automationGroupedJobs = automationWrapper.GetAllJobsGrouped();
            // The freshly fetched groups are saved here so that AutomationMonitorGroupedJobsStatic
            // can serve them without querying the service.
            automationWrapper.StoreGroupedJobs(automationGroupedJobs);

            JsonResult result = Json(new { GroupedJobs = automationGroupedJobs }, JsonRequestBehavior.AllowGet);
            // Raising MaxJsonLength to int.MaxValue lifts the serializer's default length limit,
            // which would otherwise make a large grouped-job result throw during serialisation.
            result.MaxJsonLength = int.MaxValue;

            return result;
        }


        [HttpGet]
        [OutputCache(CacheProfile = "Cache1Min", Location = OutputCacheLocation.Client)]
        [AllowAnonymous]
        public ActionResult AutomationMonitorGroupedJobsStatic(string projectRouteName, string id)
        {
            IPortalConfig projPortalConfig = WebUtils.GetProjectPortalConfig(projectRouteName);
            LORVIVIO.Configuration.Automation.IAutomationServiceViewConfig automationServiceViewConfig = GetAutomationServiceViewConfig(projPortalConfig, id);
            if (automationServiceViewConfig == null)
            {
                return HttpNotFound();
            }

            AutomationWrapper automationWrapper = new AutomationWrapper(automationServiceViewConfig);
            // This reads only what StoreGroupedJobs saved, so it needs no ServiceIsUp check.
            AutomationGroupedJobs automationGroupedJobs = automationWrapper.RetrieveGroupedJobs();

            // When nothing has been stored, or the stored copy cannot be retrieved, the endpoint
            // answers 404 rather than an empty result.
            if (automationGroupedJobs == null)
            {
                return HttpNotFound();
            }

            JsonResult result = Json(new { GroupedJobs = automationGroupedJobs }, JsonRequestBehavior.AllowGet);
            result.MaxJsonLength = int.MaxValue;

            return result;
        }

        [HttpGet]
        [AllowAnonymous]
        public ActionResult AutomationJobFullInfo(string projectRouteName, string id, string jobId)
        {
            IPortalConfig projPortalConfig = WebUtils.GetProjectPortalConfig(projectRouteName);
            LORVIVIO.Configuration.Automation.IAutomationServiceViewConfig automationServiceViewConfig = GetAutomationServiceViewConfig(projPortalConfig, id);
            if (automationServiceViewConfig == null)
            {
                return HttpNotFound();
            }

            AutomationWrapper automationWrapper = new AutomationWrapper(automationServiceViewConfig);

            var job = automationWrapper.GetJobFromMonitor(jobId);
            // The cast gives the null literal a type so that the anonymous object below can
            // declare a JobResult property, which is serialised as null.
            var jobResult = (LORVIVIO.Pipeline.Automation.Common.Jobs.IJobResult)null;

            UlogClass ulogClass = new UlogClass(
                new Uri(automationServiceViewConfig.Service.ServerHost).Host);

            // The ULog errors are looked up for the job object just fetched from the monitor and
            // are returned alongside it.
            var ulogErrors = ulogClass.GetErrors(job);
            var jobData = new
            {
                Job = job,
                JobResult = jobResult,
                ULogError = ulogErrors
            };
            return Json(jobData, JsonRequestBehavior.AllowGet);
        }

        public ActionResult AutomationStatisticsPerHost(string projectRouteName, string id)
        {
            IPortalConfig projPortalConfig = WebUtils.GetProjectPortalConfig(projectRouteName);
            LORVIVIO.Configuration.Automation.IAutomationServiceViewConfig automationServiceViewConfig = GetAutomationServiceViewConfig(projPortalConfig, id);
            if (automationServiceViewConfig == null)
            {
                return HttpNotFound();
            }

            AutomationWrapper automationWrapper = new AutomationWrapper(automationServiceViewConfig);

            var serverStatsPerHost = automationWrapper.GetServerStatsPerHost();

            JsonResult result = Json(serverStatsPerHost, JsonRequestBehavior.AllowGet);
            // The length limit is lifted here for the same reason as in the grouped-jobs
            // endpoints, since per-host statistics can be large.
            result.MaxJsonLength = int.MaxValue;

            return result;
        }

        public ActionResult AutomationStatisticsPerHostCSV(string projectRouteName, string id)
        {
            IPortalConfig projPortalConfig = WebUtils.GetProjectPortalConfig(projectRouteName);
            LORVIVIO.Configuration.Automation.IAutomationServiceViewConfig automationServiceViewConfig = GetAutomationServiceViewConfig(projPortalConfig, id);
            if (automationServiceViewConfig == null)
            {
                return HttpNotFound();
            }

            AutomationWrapper automationWrapper = new AutomationWrapper(automationServiceViewConfig);
            string csvData = automationWrapper.GetServerStatsPerHostCSV();
            // The "u" format gives a sortable UTC stamp such as "yyyy-MM-dd HH:mm:ssZ", so the
            // suggested file name contains a space and colons.
            string fileName = id + "-GraphData-" + DateTime.UtcNow.ToString("u") + ".csv";
            // GetBytes emits only the encoded characters, so the download is UTF-8 with no
            // byte-order mark.
            return this.File(new UTF8Encoding().GetBytes(csvData), "text/csv", fileName);
        }

        #region Private Helper Methods

        /// <summary>
        /// Returns the service view config, or null when the project config is missing, the alias
        /// is unknown, or a non-anonymous view is requested by a user who is unauthenticated or in
        /// none of the project's Bugstar roles. Callers treat every null the same way.
        /// </summary>
        private LORVIVIO.Configuration.Automation.IAutomationServiceViewConfig GetAutomationServiceViewConfig
            (IPortalConfig projectPortalConfig, string webAlias)
        {
            LORVIVIO.Configuration.Automation.IAutomationServiceViewConfig automationServiceViewConfig =
                WebUtils.GetProjectAutomationServiceView(projectPortalConfig, webAlias);

            if (projectPortalConfig == null || automationServiceViewConfig == null)
            {
                return null;
            }

            // Views marked AllowAnonymous skip both the authentication check and the role check.
            if(!automationServiceViewConfig.AllowAnonymous)
            {
                // Authentication is tested first, so the role lookup runs only for a signed-in
                // user name.
                if(!this.User.Identity.IsAuthenticated || 
                    !IsUserAuthorised(projectPortalConfig.BugstarConfigs, this.User.Identity.Name))
                {
                    return null;
                }
            }

            return automationServiceViewConfig;
        }

        [Obsolete]
        private bool IsUserAuthorised(string projectId, string userName)
        {
            if (projectId == null || !Roles.RoleExists(projectId) || !Roles.IsUserInRole(userName, projectId))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Grants access when the user belongs to at least one existing role named by a BugstarID.
        /// A null sequence or an empty one returns false.
        /// </summary>
        private bool IsUserAuthorised(IEnumerable<IPortalBugstarConfig> projectIds, string userName)
        {
            bool isAuthorised = false;

            if (projectIds == null)
            {
                return false;
            }
            
            foreach(IPortalBugstarConfig bugstarConfig in projectIds)
            {
                // RoleExists is evaluated before IsUserInRole, so a configured BugstarID with no
                // matching role is simply passed over.
                if (Roles.RoleExists(bugstarConfig.BugstarID) && Roles.IsUserInRole(userName, bugstarConfig.BugstarID))
                {
                    isAuthorised = true;
                    // The loop stops at the first matching role, since one match is enough.
                    break;
                }
            }

            return isAuthorised;
        }

        #endregion
    }
} // LORVIVIO.ToolsPortal.Controllers namespace

using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace LORVIVIO.ToolsPortal
{
    /// <summary>
    /// The portal's web application: the routes to its controllers' actions.
    /// </summary>
    public class MvcApplication : HttpApplication
    {
        /// <summary>
        /// A job's universal log (ulog/Index?serverHost=...&amp;jobId=...), and a project's pages by its route name
        /// (e.g. sample/Automation/assetbuilder), id being the web alias of an automation service view.
        /// </summary>
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapRoute("Ulog", "ulog/{action}", new { controller = "Ulog", action = "Index" });
            routes.MapRoute("Project", "{projectRouteName}/{action}/{id}",
                new { controller = "Project", action = "Index", id = UrlParameter.Optional });
        }

        protected void Application_Start()
        {
            RegisterRoutes(RouteTable.Routes);
        }
    }
} // LORVIVIO.ToolsPortal namespace

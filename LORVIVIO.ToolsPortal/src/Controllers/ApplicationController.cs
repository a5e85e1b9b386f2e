using System.Web.Mvc;

namespace LORVIVIO.ToolsPortal.Controllers
{
    /// <summary>
    /// Base class of the portal's controllers.
    /// </summary>
    public abstract class ApplicationController : Controller
    {
        /// <summary>
        /// JSON result of the data, whose length limit an action may raise.
        /// </summary>
        protected new JsonResult Json(object data, JsonRequestBehavior behavior)
        {
            return new JsonResult() { Data = data, JsonRequestBehavior = behavior };
        }
    }
} // LORVIVIO.ToolsPortal.Controllers namespace

using System.Web.Mvc;

namespace LORVIVIO.ToolsPortal.Controllers
{
    /// <summary>
    /// Base class of the portal's controllers.
    /// </summary>
    public abstract class ApplicationController : Controller
    {
    }
} // LORVIVIO.ToolsPortal.Controllers namespace

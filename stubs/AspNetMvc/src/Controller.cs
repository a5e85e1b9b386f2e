// Stands in for ASP.NET MVC's controller base (System.Web.Mvc.Controller and ControllerContext): the request,
// user and model state of the running action, and the helpers that build action results.
using System.IO;
using System.Security.Principal;

namespace System.Web.Mvc
{
    /// <summary>
    /// The HTTP context an action runs in.
    /// </summary>
    public class ControllerContext
    {
        public ControllerContext() { }

        public ControllerContext(HttpContextBase httpContext)
        {
            this.HttpContext = httpContext;
        }

        public virtual HttpContextBase HttpContext { get; set; }
    }

    /// <summary>
    /// Base class of an MVC controller.
    /// </summary>
    public abstract class Controller
    {
        private readonly ModelStateDictionary _modelState = new ModelStateDictionary();

        public ControllerContext ControllerContext { get; set; }

        public HttpContextBase HttpContext
        {
            get { return this.ControllerContext == null ? null : this.ControllerContext.HttpContext; }
        }

        public HttpRequestBase Request
        {
            get { return this.HttpContext == null ? null : this.HttpContext.Request; }
        }

        public IPrincipal User
        {
            get { return this.HttpContext == null ? null : this.HttpContext.User; }
        }

        public ModelStateDictionary ModelState
        {
            get { return _modelState; }
        }

        protected internal ViewResult View(object model)
        {
            return new ViewResult { Model = model, ModelState = _modelState };
        }

        protected internal HttpNotFoundResult HttpNotFound()
        {
            return new HttpNotFoundResult();
        }

        protected internal JsonResult Json(object data, JsonRequestBehavior behavior)
        {
            return new JsonResult { Data = data, JsonRequestBehavior = behavior };
        }

        protected internal RedirectToRouteResult RedirectToAction(string actionName, object routeValues)
        {
            return RedirectToAction(actionName, null, routeValues);
        }

        protected internal RedirectToRouteResult RedirectToAction(string actionName, string controllerName, object routeValues)
        {
            RedirectToRouteResult result = new RedirectToRouteResult();
            result.RouteValues["action"] = actionName;
            if (controllerName != null)
                result.RouteValues["controller"] = controllerName;
            if (routeValues != null)
            {
                foreach (Reflection.PropertyInfo property in routeValues.GetType().GetProperties())
                    result.RouteValues[property.Name] = property.GetValue(routeValues, null);
            }
            return result;
        }

        protected internal FileContentResult File(byte[] fileContents, string contentType, string fileDownloadName)
        {
            return new FileContentResult(fileContents, contentType) { FileDownloadName = fileDownloadName };
        }

        protected internal FileStreamResult File(Stream fileStream, string contentType, string fileDownloadName)
        {
            return new FileStreamResult(fileStream, contentType) { FileDownloadName = fileDownloadName };
        }
    }
}

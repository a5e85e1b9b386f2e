// Stands in for ASP.NET MVC's action results (ActionResult, ViewResult, JsonResult, HttpNotFoundResult,
// RedirectToRouteResult, FileContentResult, FileStreamResult): each writes its response to an HttpResponseBase.
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

namespace System.Web.Mvc
{
    public enum JsonRequestBehavior
    {
        AllowGet,
        DenyGet
    }

    /// <summary>
    /// The outcome of an action.
    /// </summary>
    public abstract class ActionResult
    {
        public abstract void ExecuteResult(ControllerContext context);
    }

    /// <summary>
    /// A view rendered from a model. Without view files the model is handed on; the result writes nothing.
    /// </summary>
    public class ViewResult : ActionResult
    {
        public string ViewName { get; set; }
        public object Model { get; set; }
        public ModelStateDictionary ModelState { get; set; }

        public override void ExecuteResult(ControllerContext context)
        {
        }
    }

    /// <summary>
    /// A 404 status.
    /// </summary>
    public class HttpNotFoundResult : ActionResult
    {
        public int StatusCode { get { return 404; } }

        public override void ExecuteResult(ControllerContext context)
        {
            context.HttpContext.Response.StatusCode = this.StatusCode;
        }
    }

    /// <summary>
    /// Data serialised to JSON.
    /// </summary>
    public class JsonResult : ActionResult
    {
        public object Data { get; set; }
        public JsonRequestBehavior JsonRequestBehavior { get; set; }
        public int? MaxJsonLength { get; set; }

        private string Serialize()
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            if (this.MaxJsonLength.HasValue)
                serializer.MaxJsonLength = this.MaxJsonLength.Value;
            return serializer.Serialize(this.Data);
        }

        public override void ExecuteResult(ControllerContext context)
        {
            HttpRequestBase request = context.HttpContext.Request;
            if (this.JsonRequestBehavior == JsonRequestBehavior.DenyGet && request != null &&
                string.Equals(request.HttpMethod, "GET", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("JSON is not returned to a GET request unless JsonRequestBehavior is AllowGet.");
            }
            HttpResponseBase response = context.HttpContext.Response;
            response.ContentType = "application/json";
            if (this.Data != null)
                response.Write(Serialize());
        }
    }

    /// <summary>
    /// A redirect to another action.
    /// </summary>
    public class RedirectToRouteResult : ActionResult
    {
        private readonly Dictionary<string, object> _routeValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public IDictionary<string, object> RouteValues { get { return _routeValues; } }

        public override void ExecuteResult(ControllerContext context)
        {
            object controller;
            _routeValues.TryGetValue("controller", out controller);
            string url = "/" + (controller != null ? controller + "/" : "") + _routeValues["action"];
            string query = "";
            foreach (KeyValuePair<string, object> pair in _routeValues)
            {
                if (pair.Key == "action" || pair.Key == "controller" || pair.Value == null)
                    continue;
                query += (query.Length == 0 ? "?" : "&") + HttpUtility.UrlEncode(pair.Key) + "=" + HttpUtility.UrlEncode(pair.Value.ToString());
            }
            context.HttpContext.Response.Redirect(url + query, false);
        }
    }

    /// <summary>
    /// A file sent to the browser.
    /// </summary>
    public abstract class FileResult : ActionResult
    {
        protected FileResult(string contentType)
        {
            this.ContentType = contentType;
        }

        public string ContentType { get; private set; }
        public string FileDownloadName { get; set; }

        public override void ExecuteResult(ControllerContext context)
        {
            HttpResponseBase response = context.HttpContext.Response;
            response.ContentType = this.ContentType;
            if (!string.IsNullOrEmpty(this.FileDownloadName))
                response.AddHeader("Content-Disposition", "attachment; filename=\"" + this.FileDownloadName + "\"");
            WriteFile(response);
        }

        /// <summary>Writes the file's bytes.</summary>
        protected abstract void WriteFile(HttpResponseBase response);
    }

    public class FileContentResult : FileResult
    {
        public FileContentResult(byte[] fileContents, string contentType)
            : base(contentType)
        {
            this.FileContents = fileContents;
        }

        public byte[] FileContents { get; private set; }

        protected override void WriteFile(HttpResponseBase response)
        {
            response.OutputStream.Write(this.FileContents, 0, this.FileContents.Length);
        }
    }

    public class FileStreamResult : FileResult
    {
        public FileStreamResult(Stream fileStream, string contentType)
            : base(contentType)
        {
            this.FileStream = fileStream;
        }

        public Stream FileStream { get; private set; }

        protected override void WriteFile(HttpResponseBase response)
        {
            using (this.FileStream)
                this.FileStream.CopyTo(response.OutputStream);
        }
    }
}

// Stands in for ASP.NET MVC 4's JsonResult, whose MaxJsonLength MVC 3 (the version Mono serves) lacks.
using System.Web.Mvc;
using System.Web.Script.Serialization;

namespace LORVIVIO.ToolsPortal.Controllers
{
    /// <summary>
    /// JSON result whose data may be longer than the serializer's default limit.
    /// </summary>
    public class JsonResult : System.Web.Mvc.JsonResult
    {
        /// <summary>
        /// Longest JSON text written; null for the serializer's default.
        /// </summary>
        public int? MaxJsonLength { get; set; }

        public override void ExecuteResult(ControllerContext context)
        {
            if (!this.MaxJsonLength.HasValue)
            {
                base.ExecuteResult(context);
                return;
            }

            // The base checks the request and sets the content type; without data it writes nothing.
            object data = this.Data;
            this.Data = null;
            base.ExecuteResult(context);
            this.Data = data;
            if (data != null)
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer() { MaxJsonLength = this.MaxJsonLength.Value };
                context.HttpContext.Response.Write(serializer.Serialize(data));
            }
        }
    }
} // LORVIVIO.ToolsPortal.Controllers namespace

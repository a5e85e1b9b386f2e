// Stands in for System.ServiceModel.Web.WebFaultException<T> (System.ServiceModel.Web), which Mono does not have:
// a fault with a detail and the HTTP status code to answer with.
using System.Net;

namespace System.ServiceModel.Web
{
    /// <summary>
    /// A fault whose detail is sent with an HTTP status code.
    /// </summary>
    [Serializable]
    public class WebFaultException<T> : FaultException<T>
    {
        public WebFaultException(T detail, HttpStatusCode statusCode)
            : base(detail, new FaultReason(statusCode.ToString()))
        {
            this.StatusCode = statusCode;
        }

        /// <summary>
        /// HTTP status code of the fault.
        /// </summary>
        public HttpStatusCode StatusCode { get; private set; }
    }
}

using System;
using System.ServiceModel.Description;

namespace LORVIVIO.Services.Configuration
{

    /// <summary>
    /// Thrown when a call to a configured service fails; names the server and endpoint that were
    /// being used.
    /// </summary>
    public class ServiceException : Exception
    {
        #region Constructor(s)
        /// <summary>
        /// Constructor; specifying the message, the failure, the server name and the endpoint.
        /// </summary>
        public ServiceException(String message, Exception innerException, String serverName, ServiceEndpoint endpoint)
            : base(String.Format(message, serverName, endpoint?.Address?.Uri), innerException)
        {
            this.ServerName = serverName;
            this.Endpoint = endpoint;
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Name of the server the call was made to.
        /// </summary>
        public String ServerName { get; private set; }

        /// <summary>
        /// Endpoint the call was made through.
        /// </summary>
        public ServiceEndpoint Endpoint { get; private set; }
        #endregion // Properties
    }

} // LORVIVIO.Services.Configuration namespace

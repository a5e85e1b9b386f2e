using System;

namespace LORVIVIO.Configuration.Bugstar
{
    /// <summary>
    /// Holds the four gateway endpoint URIs. The constructor rejects null for each one, so every
    /// property is non-null after construction.
    /// </summary>
    internal class BugstarGatewayConfig : IBugstarGatewayConfig
    {
        #region Constructor
        public BugstarGatewayConfig(Uri gatewayAttachmentService, Uri gatewayAuthenticationService,
                                    Uri restServiceGatewayV1, Uri restServiceGatewayV2)
        {
            // Each argument is checked on its own, so the exception names exactly which endpoint
            // was missing. The private setters keep the values fixed after construction.
            GatewayAttachmentService = gatewayAttachmentService
                ?? throw new ArgumentNullException("gatewayAttachmentService");
            GatewayAuthenticationService = gatewayAuthenticationService
                ?? throw new ArgumentNullException("gatewayAuthenticationService");
            RESTServiceGatewayV1 = restServiceGatewayV1
                ?? throw new ArgumentNullException("restServiceGatewayV1");
            RESTServiceGatewayV2 = restServiceGatewayV2
                ?? throw new ArgumentNullException("restServiceGatewayV2");
        }
        #endregion // Constructor
        #region Properties
        /// <summary>
        /// Gateway Attachment Service (ASMX API) URI.
        /// </summary>
        public Uri GatewayAttachmentService { get; private set; }

        /// <summary>
        /// Gateway Authentication Service (ASMX API) URI.
        /// </summary>
        public Uri GatewayAuthenticationService { get; private set; }

        /// <summary>
        /// Gateway API (v1.0) URI.
        /// </summary>
        public Uri RESTServiceGatewayV1 { get; private set; }

        /// <summary>
        /// RESTful Gateway API (v2.0) URI.
        /// </summary>
        public Uri RESTServiceGatewayV2 { get; private set; }
        #endregion // Properties
    }

} // LORVIVIO.Configuration.Bugstar namespace

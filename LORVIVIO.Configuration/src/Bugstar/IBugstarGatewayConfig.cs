using System;

namespace LORVIVIO.Configuration.Bugstar
{
    /// <summary>
    /// Bugstar Gateway Configuration
    /// </summary>
    public interface IBugstarGatewayConfig
    {
        /// <summary>
        /// Gateway Attachment Service (ASMX API) URI.
        /// </summary>
        Uri GatewayAttachmentService { get; }

        /// <summary>
        /// Gateway Authentication Service (ASMX API) URI.
        /// </summary>
        Uri GatewayAuthenticationService { get; }

        /// <summary>
        /// Gateway API (v1.0) URI.
        /// </summary>
        Uri RESTServiceGatewayV1 { get; }

        /// <summary>
        /// RESTful Gateway API (v2.0) URI.
        /// </summary>
        Uri RESTServiceGatewayV2 { get; }
    }
} // LORVIVIO.Configuration.Bugstar namespace

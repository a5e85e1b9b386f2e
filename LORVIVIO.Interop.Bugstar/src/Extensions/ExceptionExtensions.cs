/*
 * Turns a WebException into a Bugstar-specific exception for a few HTTP status codes or a DNS
 * failure. Otherwise it returns normally so the caller can rethrow the original.
 */
using System;
using System.Net;
using LORVIVIO.Base.Net;

namespace LORVIVIO.Interop.Bugstar.Extensions
{
    internal static class ExceptionExtensions
    {
        public static void ThrowBugstarSpecificExceptionIfKnown(this WebException ex, Uri serverUri)
        {
            HttpWebResponse response = ex.Response as HttpWebResponse;

            // Response is null when no HTTP response arrived, such as on a DNS failure, so only
            // actual server replies reach the switch.
            if (response?.StatusCode != null)
            {
                // Only 400, 401, 404, 405 and 500 are mapped; any other status, such as 403, falls
                // through.
                switch (response.StatusCode)
                {
	                case HttpStatusCode.BadRequest:
		                throw new BadRequestException("Bad Request");
                    case HttpStatusCode.Unauthorized:
                        throw new InvalidLoginException("The rest login details provided were not valid.");
                    case HttpStatusCode.NotFound:
                        throw new NotFoundException("404 web exception occurred while processing REST command.", ex);
                    case HttpStatusCode.MethodNotAllowed:
                        throw new MethodNotAllowedException("405 web exception occurred while processing REST command.", ex);
                    case HttpStatusCode.InternalServerError:
                        throw new InternalServerException("Internal server exception occurred while processing REST command.", ex);
                }
            }

            //This one doesn't seem to be caught in the StatusCode stuff above.
            if (ex.Status == WebExceptionStatus.NameResolutionFailure)
            {
                // Reached only when the host name could not be resolved; this case has no
                // response, which is why it is checked separately.
                throw new ServerUnavailableException(string.Format("The Bugstar REST service at the URL provided is unavailable or invalid: {0}", serverUri));
            }
        }
    }
} // LORVIVIO.Interop.Bugstar.Extensions namespace

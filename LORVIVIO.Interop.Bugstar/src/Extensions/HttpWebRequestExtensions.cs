using System;
using System.Net;

namespace LORVIVIO.Interop.Bugstar.Extensions
{
    internal static class HttpWebRequestExtensions
    {
        /// <summary>
        /// Add Application details to HTTP headers.
        ///   Normally provided to Bugstar via the Lorvivio.Automation.ProjectCommon.InteropCommon class,
        ///   but we don't up here.
        /// </summary>
        /// <param name="request"></param>
        public static void AddApplicationHeaders(this HttpWebRequest request)
        {
            HttpApplicationHeaders.AddApplicationHeaders(request);
        }

        public static void AddAuthToken(this HttpWebRequest request, string token)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            if (token == null)
                throw new ArgumentNullException("token");

            // Sent as a bearer token in the standard Authorization header; Headers.Add throws if
            // one is already set.
            request.Headers.Add("Authorization", "Bearer " + token);
        }

        /// <param name="request"></param>
        public static void EnableCorrectSecurityProtocols(this HttpWebRequest request)
        {
            // Changes a process-wide setting: TLS 1.2 is added with OR, so protocols that are
            // already enabled stay enabled.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }
    }
} // LORVIVIO.Interop.Bugstar.Extensions namespace

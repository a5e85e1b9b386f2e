using System;
using System.IO;
using System.Net;
using System.Reflection;

namespace LORVIVIO.Interop.Bugstar
{
    /// <summary>
    /// A static class container of logic to correctly configure HttpWebRequest applications headers.
    /// </summary>
    internal static class HttpApplicationHeaders
    {
        #region Constants

        private const string ApplicationNameHeaderName = "ApplicationName";
        private const string ApplicationPathHeaderName = "ApplicationPath";
        private const string UnknownAssemblyPathName = "UNKNOWN";

        #endregion Constants

        #region Private Member Data

        private static readonly Lazy<string> ApplicationName;
        private static readonly Lazy<string> ApplicationPath;

        #endregion Private Member Data

        /// <summary>
        /// Static initialiser.
        /// </summary>
        static HttpApplicationHeaders()
        {
            // ApplicationPath must be created before ApplicationName, since the name factory reads
            // ApplicationPath.Value.
            ApplicationPath = new Lazy<string>(GetApplicationPath);
            ApplicationName = new Lazy<string>(GetApplicationName);
        }

        /// <summary>
        /// Add Application details to HTTP headers.
        ///   Normally provided to Bugstar via the Lorvivio.Automation.ProjectCommon.InteropCommon class,
        ///   but we don't up here.
        /// </summary>
        /// <param name="request"></param>
        public static void AddApplicationHeaders(HttpWebRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // Headers.Add throws if the header is already there, so this must be called only once
            // per request.
            request.Headers.Add(HttpApplicationHeaders.ApplicationPathHeaderName, ApplicationPath.Value);
            request.Headers.Add(HttpApplicationHeaders.ApplicationNameHeaderName, ApplicationName.Value);
        }

        /// <summary>
        /// Attempts to determine and return the process name of the current application.
        /// </summary>
        /// <returns>If successful, returns the name of the current process; returns UNKNOWN on failure.</returns>
        private static string GetApplicationName()
        {
            // Depends on ApplicationPath; when the path is UNKNOWN, the name becomes "UNKNOWN"
            // too.
            string assemblyPath = ApplicationPath.Value;

            if (String.IsNullOrWhiteSpace(assemblyPath))
            {
                return UnknownAssemblyPathName;
            }

            try
            {
                return Path.GetFileNameWithoutExtension(assemblyPath);
            }
            catch (Exception)
            {
                return UnknownAssemblyPathName;
            }
        }

        /// <summary>
        /// Returns the current application's fully qualified path; can return UNKNOWN.
        /// </summary>
        private static string GetApplicationPath()
        {
            try
            {
                Assembly entryAssembly = Assembly.GetEntryAssembly();

                // GetEntryAssembly is null when the process was started from unmanaged code, so no
                // path is available.
                if (entryAssembly is null)
                {
                    return UnknownAssemblyPathName;
                }

                return entryAssembly.Location;
            }
            catch (Exception)
            {
                return UnknownAssemblyPathName;
            }
        }
    }
} // LORVIVIO.Interop.Bugstar namespace

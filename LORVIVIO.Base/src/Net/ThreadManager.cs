using System;
using System.IO;
using System.Net;
using System.Threading;

namespace LORVIVIO.Base.Net
{

    /// <summary>
    /// Serves the requests that <see cref="WebService"/> receives on pool threads: each GET returns
    /// the file under <see cref="WebService.WebRootDir"/> that the URL names (index.html for a
    /// directory), typed through <see cref="WebService.ContentTypeMap"/>.
    /// </summary>
    internal class ThreadManager
    {
        #region Constants
        /// <summary>
        /// File served for a directory.
        /// </summary>
        private const String INDEX_FILE = "index.html";
        #endregion // Constants

        #region Controller Methods
        /// <summary>
        /// Queues a request; it is answered on a pool thread.
        /// </summary>
        public void AddRequest(HttpListenerContext context)
        {
            ThreadPool.QueueUserWorkItem(state => this.ProcessRequest((HttpListenerContext)state), context);
        }
        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Answers a request with the file it names, 404 if there is none, 405 if it is not a GET.
        /// </summary>
        private void ProcessRequest(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                if (!String.Equals(context.Request.HttpMethod, "GET", StringComparison.OrdinalIgnoreCase))
                {
                    response.StatusCode = (int)HttpStatusCode.MethodNotAllowed;
                    return;
                }

                String filename = GetLocalPath(context.Request.Url);
                if (null == filename || !File.Exists(filename))
                {
                    response.StatusCode = (int)HttpStatusCode.NotFound;
                    return;
                }

                response.ContentType = GetContentType(filename);
                byte[] content = File.ReadAllBytes(filename);
                response.ContentLength64 = content.LongLength;
                response.OutputStream.Write(content, 0, content.Length);
            }
            catch (Exception ex)
            {
                WebService.Log.ToolExceptionCtx(WebService.LOG_CTX, ex, "Exception while processing request for '{0}'.", context.Request.Url);
                response.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>
        /// Local file for a URL: its path below the web root, or the index file of a directory;
        /// null for a path that leaves the web root.
        /// </summary>
        private static String GetLocalPath(Uri url)
        {
            String root = Path.GetFullPath(WebService.WebRootDir);
            String relative = Uri.UnescapeDataString(url.AbsolutePath).TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
            String filename = Path.GetFullPath(Path.Combine(root, relative));
            String rootPrefix = root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!filename.StartsWith(rootPrefix, StringComparison.OrdinalIgnoreCase) &&
                !String.Equals(filename.TrimEnd(Path.DirectorySeparatorChar), root.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                return (null);

            if (Directory.Exists(filename))
                filename = Path.Combine(filename, INDEX_FILE);
            return (filename);
        }

        /// <summary>
        /// Mime type of a file from its extension ("html" or ".html" in the map), else the default.
        /// </summary>
        private static String GetContentType(String filename)
        {
            String extension = Path.GetExtension(filename);
            String mimeType;
            if (WebService.ContentTypeMap.TryGetValue(extension, out mimeType) ||
                WebService.ContentTypeMap.TryGetValue(extension.TrimStart('.'), out mimeType))
                return (mimeType);
            return (WebService.DEFAULT_MIME_TYPE);
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Base.Net namespace

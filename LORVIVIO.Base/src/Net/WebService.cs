using System;
using System.Net;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using System.Collections.Generic;

namespace LORVIVIO.Base.Net
{

    /// <summary>
    /// Simple web-serving utility class for statistics gathered by gameless
    /// tools.  See another example of an HTTP server using this approach here:
    ///     http://msdn.microsoft.com/en-us/magazine/cc163814.aspx
    /// The web service will manage the directory listed.  Whenever this service
    /// receives a request it is handed to the thread manager for processing.
    /// By default it will listen on port 8080 on all interfaces.
    /// </summary>
    public class WebService
    {
        #region Constants
        /// <summary>
        /// Controls the web service flushes the log file.
        /// The value dictates how many logs messages are logged before
        /// the file target is flushed.
        /// </summary>
        private const uint LOG_MESSAGE_FLUSH_COUNT = 100;

        /// <summary>
        /// Log context.
        /// </summary>
        internal static readonly String LOG_CTX = "Automation Server Web Service";

        /// <summary>
        /// Name of the content type replacements file.
        /// </summary>
        internal static readonly String REPLACEMENTS_FILE = "content_type_replacements.xml";

        /// <summary>
        /// Default mime-type.
        /// </summary>
        internal static readonly String DEFAULT_MIME_TYPE = "application/octet-stream";
        #endregion // Constants

        #region Static Members
        /// <summary>
        /// Thread manager.
        /// </summary>
        private static ThreadManager m_threadManager;
        #endregion // Static Members

        #region Static Properties
        /// <summary>
        /// Returns true iff the web service is running.
        /// </summary>
        public static bool IsRunning { get; private set; } 

        /// <summary>
        /// Returns or Sets the root directory to serve files from.  Use this 
        /// to set the web-root.
        /// </summary>
        public static String WebRootDir { get; set; }

        /// <summary>
        /// Returns or Sets the web-server port to use.  The default is 8080.
        /// </summary>
        public static UInt32 WebServerPort { get; set; } = 8080;

        /// <summary>
        /// Web service log.
        /// </summary>
        internal static IUniversalLog Log { get; set; } = LogFactory.CreateUniversalLog("Statistics Server Web Service");

        /// <summary>
        /// Web service log file target.
        /// </summary>
        internal static ILogFileTarget LogFileTarget { get; set; } = LogFactory.CreateLogFileTarget(WebService.Log);

        /// <summary>
        /// Web service listener.
        /// </summary>
        private static HttpListener Listener { get; set; }
        #endregion // Static Properties

        #region Static Properties
        /// <summary>
        /// Dictionary mapping file extensions to mime-types.
        /// </summary>
        internal static IDictionary<String, String> ContentTypeMap { get; set; } = new Dictionary<String, String>();
        #endregion // Static Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor
        /// </summary>
        public WebService()
        {
        }
        #endregion // Constructor(s)

        #region Public Static Methods
        /// <summary>
        /// Start the web service
        /// </summary>
        public static void Start()
        {
            // A new thread manager is created on every Start, so requests queued on an earlier
            // manager are not carried over.
            m_threadManager = new ThreadManager();

            // The check runs before the listener opens, so a missing web root fails fast and no
            // port is ever bound.
            System.Diagnostics.Debug.Assert(null != WebRootDir,
                "Web root dir is null!");
            if (null == WebRootDir)
                throw (new ArgumentException("Web root dir is null!"));

            try
            {
                // Start renames the calling thread and then blocks it until the listener stops, so
                // it should be called on a dedicated thread.
                System.Threading.Thread.CurrentThread.Name = "Web Service";

                Listener = new System.Net.HttpListener();
                // The "*" prefix binds every host name on the port. On Windows this usually needs
                // administrator rights or a URL reservation, otherwise Start throws
                // HttpListenerException and logs it.
                Listener.Prefixes.Add(String.Format("http://*:{0}/", WebServerPort));
                Listener.Start();
                Log.MessageCtx(LOG_CTX, "Web Service Start: listening for requests.");
    
                IsRunning = true;
                int count = 0;              
                // The loop only exits through an exception. GetContext blocks, so clearing
                // IsRunning alone does not return until another request arrives.
                while (IsRunning)
                {
                    System.Threading.Thread.Sleep(10);
                    // When Stop closes the listener, this blocking call throws
                    // HttpListenerException, and that ends the loop.
                    HttpListenerContext context = Listener.GetContext();
                    // The request is handed off, so this thread returns straight to GetContext
                    // without waiting for the response.
                    ProcessRequest(context); 

                    // The counter is reset at 100 rather than left to grow, so the flush happens
                    // once every 100 requests, for example after requests 100, 200 and 300.
                    if (++count % WebService.LOG_MESSAGE_FLUSH_COUNT == 0)
                    {
                        WebService.LogFileTarget.Flush();
                        count = 0;
                    }
                }
            }
            catch (HttpListenerException ex)
            {
                // Error code 995 is the one raised when Stop interrupts the pending GetContext. It
                // counts as a normal shutdown and is not logged.
                if (995 != ex.ErrorCode)
                    Log.ToolExceptionCtx(LOG_CTX, ex, "Exception.");
            }
            catch (Exception ex)
            {
                Log.ToolExceptionCtx(LOG_CTX, ex, "Exception.");
            }
        }

        /// <summary>
        /// Stop the web service
        /// </summary>
        public static void Stop()
        {
            // The null check lets Stop be called before Start, or called twice, without throwing.
            if (null != Listener)
            {
                // Stopping the listener is what releases the thread blocked in GetContext inside
                // Start.
                Listener.Stop();
                Listener.Close();
                Listener = null;
            }
            // IsRunning is cleared even when no listener existed, so the flag always reads false
            // after Stop.
            IsRunning = false;
            Log.MessageCtx(LOG_CTX, "Web Service Stopped");
            WebService.LogFileTarget.Flush();
        }

        /// <summary>
        /// Load the content type mappings from the configuration directory.
        /// </summary>
        /// <param name="configRootDir">Root configuration directory.</param>
        public static void SetConfigDir(String configRootDir)
        {
            // The file is expected in a "web" subfolder, for example
            // configRootDir\web\content_type_replacements.xml.
            String contentTypeFile = System.IO.Path.Combine(configRootDir, "web", REPLACEMENTS_FILE);
            System.Diagnostics.Debug.Assert(System.IO.File.Exists(contentTypeFile),
               String.Format("Could not locate the replacements xml file '{0}'.", contentTypeFile));
            if (!System.IO.File.Exists(contentTypeFile))
            {
                throw new System.IO.FileNotFoundException(String.Format("Could not locate the replacements xml file '{0}'.", contentTypeFile));
            }

            // The old mappings are cleared before parsing. If the file fails to load, the map
            // stays empty rather than keeping the previous entries.
            ContentTypeMap.Clear();
            try
            {
                XDocument doc = XDocument.Load(contentTypeFile);
                foreach (XElement elem in doc.XPathSelectElements("/mappings/item"))
                {
                    XAttribute extension = elem.Attribute("ext");
                    XAttribute mimeType = elem.Attribute("mime-type");

                    if (null != extension && null != mimeType)
                    {
                        // Add throws on a duplicate "ext". The outer catch then abandons the rest
                        // of the file, so only entries before the duplicate are kept.
                        ContentTypeMap.Add(extension.Value, mimeType.Value);
                    }
                    else
                    {
                        // An item missing either attribute is skipped with a warning and parsing
                        // continues.
                        Log.WarningCtx(LOG_CTX, "Element in the '{0}' mapping file is missing either the 'ext' or 'mime-type' attribute. Elem: {1}.",
                            REPLACEMENTS_FILE, elem);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ToolExceptionCtx(LOG_CTX, ex, "Exception will parsing content type replacement file.");
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Process a HTTP GET request
        /// </summary>
        /// <param name="context"></param>
        private static void ProcessRequest(HttpListenerContext context)
        {
            m_threadManager.AddRequest(context);
        }
        #endregion
        
    } // WebService class
} // LORVIVIO.Base.Net namespace

/*
 * REST connection to Bugstar that takes its endpoint settings from an IBugstarConfig, logs each
 * query to one log shared by all instances, and can buffer a response into an XDocument. Login is
 * always required. The login query is the projects command under the configured REST service.
 * RunQueryWithXmlResult goes through RunQuery, so those requests are logged as well.
 */
using System;
using System.IO;
using System.Xml.Linq;
using LORVIVIO.Base.Configuration;
using LORVIVIO.Base.Configuration.Bugstar;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Net;

namespace LORVIVIO.Model.Bugstar
{
    public class BugstarConnection : RestConnection
    {
        #region Members
        static readonly string LOG_CTX = "Bugstar REST";
        /// <summary>
        /// Size of each chunk read from the response stream.
        /// </summary>
        static readonly int BUFFER_SIZE = 4096;
        #endregion // Members

        #region Properties
        public IBugstarConfig Config
        {
            get;
            private set;
        }

		public bool IsReadOnly { get; set; }

        protected override bool LoginRequired
        {
            get { return (true); }
        }

        protected override LORVIVIO.Base.Net.IRestQuery LoginQuery
        {
            get
            {
                // This builder is rooted at Config.RESTService, so ToQuery inserts "rest/", giving
                // the service URI followed by "/rest/Projects".
                return new BugstarQueryBuilder(Config)
                {
                    RelativeQuery = LORVIVIO.Model.Bugstar.Common.Commands.BUGSTAR_PROJECTS,
                }.ToQuery();
            }
        }

        /// <summary>
        /// Common static log file for all Bugstar-related operations.
        /// </summary>
        /// There should only be one of these here to prevent file conflicts with
        /// the logging system (it queues file-access).
        internal static IUniversalLog Log { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Default constructor.
        /// </summary>
        public BugstarConnection()
            : this(ConfigFactory.CreateBugstarConfig())
        {
        }

        public BugstarConnection(IBugstarConfig config)
            : base()
        {
            this.Config = config;
            // Every connection starts out writable.
            this.IsReadOnly = false;
        }

        /// <summary>
        /// Runs once, before first use of the type, so every instance shares a single log and log
        /// file.
        /// </summary>
        static BugstarConnection()
        {
            Log = LogFactory.CreateUniversalLog("LORVIVIO.Model.Bugstar");
            LogFactory.CreateUniversalLogFile(Log);
        }
        #endregion // Constructor(s)

        #region Methods
        public override Stream RunQuery(IRestQuery query)
        {
            // The URI and method are logged before the request is sent.
            Log.DebugCtx(LOG_CTX, "{0} [{1}]", query.QueryUri, query.Method);
            return base.RunQuery(query);
        }

        public XDocument RunQueryWithXmlResult(IRestQuery query)
        {
            using (Stream responseStream = RunQuery(query))
            {
                // Callers must check for null, which means no response was read.
                if (null == responseStream)
                {
                    Log.ErrorCtx(LOG_CTX, "Failed to read back XML data.");
                    return (null);
                }

                using (MemoryStream ms = new MemoryStream())
                {
                    // The whole response is copied into memory in 4096-byte chunks.
                    byte[] buffBlock = new byte[BUFFER_SIZE];
                    int bytesRead = 0;
                    int totalBytes = 0;

                    // Buffer all the stream data into our memory stream.
                    while (0 < (bytesRead = responseStream.Read(buffBlock, 0, buffBlock.Length)))
                    {
                        ms.Write(buffBlock, 0, bytesRead);
                        totalBytes += bytesRead;
                    }
                    // The writes leave the position at the end, so without rewinding
                    // XDocument.Load would find no data.
                    ms.Seek(0, SeekOrigin.Begin);

                    // Load the XML document from our memory stream.
                    return (XDocument.Load(ms));
                }
            }
        }
        #endregion // Methods
    }

} // LORVIVIO.Model.Bugstar namespace

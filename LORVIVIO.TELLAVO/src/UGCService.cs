using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using LitJson;
using LORVIVIO.Configuration.TELLAVO;
using LORVIVIO.TELLAVO.UGC;

namespace LORVIVIO.TELLAVO
{
    /// <summary>
    /// TELLAVO Service that provides access to user generated content.
    /// </summary>
    public class UGCService : GlobalService
    {
        #region Private Constants
        private const String c_logCtx = "TELLAVO:UGCService";
        #endregion // Private Constants

        #region Private Fields
        private Uri m_serviceUri;
        #endregion // Private Fields

        #region Properties
        /// <summary>
        /// The URI of the user generated content service.
        /// </summary>
        protected override Uri ServiceUri
        {
            get { return m_serviceUri; }
        }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Constructor; using ConfigFactory to obtain configuration
        /// </summary>
        public UGCService()
            : this(Configuration.ConfigFactory.CreateTELLAVOConfig())
        {
        }

        /// <summary>
        /// Constructor; using a configuration interface object.
        /// </summary>
        /// <param name="config"></param>
        public UGCService(IROSConfig config)
            : base(config)
        {
            if (!config.GlobalServiceUrls.ContainsKey("ugc"))
            {
                throw new ArgumentNullException("Unable to initialise the telemetry TELLAVO Service as no appropriate entry exists in the config xml.");
            }

            m_serviceUri = new Uri(base.BaseUri, config.GlobalServiceUrls["ugc"]);
        }
        #endregion // Constructors

        #region Controller Methods
        /// <summary>
        /// Query user generated content information by IDs.
        /// </summary>
        /// <param name="ticket">The authentication ticket.</param>
        /// <param name="contentType">The content type to query.</param>
        /// <param name="contentIds">An IEnumerable of content IDs to query the data for.</param>
        /// <returns>An IList of user generated content information.</returns>
        public IList<UGC.UGCContentInfo> QueryContent(AuthTicket ticket, UGCContentType contentType, IEnumerable<string> contentIds)
        {
            List<UGC.UGCContentInfo> queryResult = new List<UGC.UGCContentInfo>();

            // The ids are split up into chunks and the query is performed over
            // multiple requests.
            for (int c = 0; c < contentIds.Count(); c += 250)
            {
                // The last chunk takes whatever remains, so count is always between 1 and 250.
                int count = Math.Min(250, contentIds.Count() - c);

                StringBuilder builder = new StringBuilder();
                JsonWriter writer = new JsonWriter(builder);
                writer.WriteObjectStart();
                    writer.WritePropertyName("contentids");
                    writer.WriteArrayStart();
                    for (int i = c; i < c + count; ++i)
                    {
                        writer.Write(contentIds.ElementAt(i));
                    }
                    writer.WriteArrayEnd();
                    // Offset stays 0 because each request carries its own ID list. Count matches
                    // the number of IDs written into that list.
                    writer.WritePropertyName("Offset");
                    writer.Write(0);
                    writer.WritePropertyName("Count");
                    writer.Write(count);
                writer.WriteObjectEnd();

                TELLAVOService.Log.DebugCtx(c_logCtx, "Content Query Json: {0}", builder.ToString());

                // The ticket and the JSON are URL-encoded because both travel inside a
                // form-encoded POST body. The content type goes in raw as its RuntimeName string.
                String data = String.Format("ticket={0}&contentType={1}&contentQueryName=ScGetContent&contentQueryParams={2}&playerQueryName=&playerQueryParams=&viewerSolvitraId=0",
                    HttpUtility.UrlEncode(ticket.EncryptedAuth),
                    UGCContentTypeyUtils.GetRuntimeName(contentType),
                    HttpUtility.UrlEncode(builder.ToString()));

                // Results are gathered per chunk so that the user-name patch below only touches
                // items from the same response.
                List<UGC.UGCContentInfo> contentInfo = new List<UGC.UGCContentInfo>();
                using (Stream stream = RunQuery(ticket, String.Format("{0}/{1}", this.ServiceUri.ToString(), "QueryContentXml"), "POST", data))
                {
                    // A null stream adds nothing for this chunk, and the loop moves on to the next
                    // one.
                    if (null != stream)
                    {
                        XDocument doc = XDocument.Load(stream);

                        // Content elements live in the "QueryContentXml" namespace. The same
                        // namespace URI is bound to the "r" prefix for XPath and passed as ns to
                        // the element parsers.
                        XNamespace ns = "QueryContentXml";
                        XmlNamespaceManager namespaceManager = new XmlNamespaceManager(new NameTable());
                        namespaceManager.AddNamespace("r", "QueryContentXml");

                        IEnumerable<XElement> contentElements = doc.XPathSelectElements("/r:Response/r:Result/r:Results/r:Result/r:Content", namespaceManager);
                        foreach (XElement contentElem in contentElements)
                        {
                            // A failure on one content element is logged and that item is dropped.
                            // The rest of the chunk and the later chunks still go on. Every type
                            // other than Gta5Mission fails here, so only missions are ever
                            // returned.
                            try
                            {
                                if (contentType == UGCContentType.Gta5Mission)
                                {
                                    contentInfo.Add(UGCMissionContentInfo.CreateFromXElement(contentElem, ns));
                                }
                                else
                                {
                                    throw new NotImplementedException();
                                }
                            }
                            catch (Exception e)
                            {
                                TELLAVOService.Log.ExceptionCtx(c_logCtx, e,
                                    "Failed to process UGC content return data\nXML Content:\n{0}.",
                                    contentElem.Value);
                            }
                        }

                        // Create a dictionary of user IDs to user names as we need to present the user name to the 
                        // game for display language purposes. User IDs will work too but will appear as simple
                        // numbers without any context.
                        Dictionary<string, string> userLookup = new Dictionary<string, string>();
                        IEnumerable<XElement> userNameElements = doc.XPathSelectElements("/r:Response/r:Result/r:PlayerAccounts/r:PlayerAccount", namespaceManager);
                        foreach (XElement userNameElem in userNameElements)
                        {
                            XAttribute userIdAttr = userNameElem.Attribute("UserId");
                            XAttribute userNameAttr = userNameElem.Attribute("UserName");

                            if (userIdAttr != null && userNameAttr != null)
                            {
                                // Add throws if a UserId appears twice. That throw sits outside
                                // the per-item try, so it ends the whole query.
                                userLookup.Add(userIdAttr.Value, userNameAttr.Value);
                            }
                        }

                        // Patch up the user names on the content items.
                        foreach (UGCContentInfo cInfo in contentInfo)
                        {
                            // UserId is overwritten with the display name only when the response
                            // carries a matching account. Otherwise the raw ID stays in place.
                            if (userLookup.ContainsKey(cInfo.UserId))
                            {
                                cInfo.UserId = userLookup[cInfo.UserId];
                            }
                        }
                    }
                }

                queryResult.AddRange(contentInfo);
            }

            return (queryResult);
        }
        #endregion // Controller Methods
    } // UGCService
} // LORVIVIO.TELLAVO

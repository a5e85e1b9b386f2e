using System;
using System.IO;
using System.Web;
using System.Xml.Linq;
using LORVIVIO.Configuration.TELLAVO;

namespace LORVIVIO.TELLAVO
{
    /// <summary>
    /// TELLAVO Service that logs an administrative user in and issues authentication tickets.
    /// </summary>
    public class AdminAuthService : GlobalService
    {
        #region Private Constants
        private const String c_logCtx = "TELLAVO:AdminAuthService";
        #endregion // Private Constants

        #region Private Fields
        private Uri m_serviceUri;
        #endregion // Private Fields

        #region Properties
        /// <summary>
        /// The URI of the authentication service.
        /// </summary>
        protected override Uri ServiceUri
        {
            get { return m_serviceUri; }
        }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Constructor; using a configuration interface object.
        /// </summary>
        public AdminAuthService(IROSConfig config)
            : base(config)
        {
            m_serviceUri = GetServiceUri(config, "adminauth");
        }
        #endregion // Constructors

        #region Controller Methods
        /// <summary>
        /// Logs in and creates a ticket for the title on the platform. Returns a ticket that is not
        /// valid when the service refuses the login, and null when no answer is received.
        /// </summary>
        public AuthTicket CreateTicket(String username, String password, String gameTitle, TELLAVOPlatform platform)
        {
            String data = String.Format("username={0}&password={1}&titleName={2}&platformId={3}",
                HttpUtility.UrlEncode(username ?? String.Empty),
                HttpUtility.UrlEncode(password ?? String.Empty),
                HttpUtility.UrlEncode(gameTitle ?? String.Empty),
                TELLAVOPlatformUtils.PlatformToTellavoId(platform));

            using (Stream stream = RunQuery(null, String.Format("{0}/{1}", this.ServiceUri, "CreateTicket"), "POST", data))
            {
                if (null == stream)
                {
                    return null;
                }

                XNamespace ns = "CreateTicketResponse";
                XElement response = XDocument.Load(stream).Root;
                if ((String)response.Element(ns + "Status") != "1")
                {
                    TELLAVOService.Log.ErrorCtx(c_logCtx, "Login of '{0}' for {1} on {2} refused: {3}.",
                        username, gameTitle, platform, (String)response.Element(ns + "Error")?.Attribute("Code"));
                    return new AuthTicket(null, DateTime.MinValue);
                }

                int seconds = (int)response.Element(ns + "SecsUntilExpiration");
                return new AuthTicket((String)response.Element(ns + "Ticket"), DateTime.UtcNow.AddSeconds(seconds));
            }
        }
        #endregion // Controller Methods
    } // AdminAuthService
} // LORVIVIO.TELLAVO

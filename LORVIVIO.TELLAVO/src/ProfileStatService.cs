using System;
using System.IO;
using System.Web;
using LORVIVIO.Configuration.TELLAVO;

namespace LORVIVIO.TELLAVO
{
    /// <summary>
    /// TELLAVO Service that provides the profile stat definitions of the ticket's title and platform.
    /// </summary>
    public class ProfileStatService : GlobalService
    {
        #region Private Fields
        private Uri m_serviceUri;
        #endregion // Private Fields

        #region Properties
        /// <summary>
        /// The URI of the profile stats service.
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
        public ProfileStatService(IROSConfig config)
            : base(config)
        {
            m_serviceUri = GetServiceUri(config, "profilestats");
        }
        #endregion // Constructors

        #region Controller Methods
        /// <summary>
        /// Reads the profile stat definitions (XML in the "ReadMetadataResponse" namespace:
        /// Response/Metadata/Stat with Id, Name, Type, Default and Comment attributes). Null when
        /// no answer is received.
        /// </summary>
        public Stream ReadMetadata(AuthTicket ticket)
        {
            String data = String.Format("ticket={0}", HttpUtility.UrlEncode(ticket.EncryptedAuth));
            return RunQuery(ticket, String.Format("{0}/{1}", this.ServiceUri, "ReadMetadata"), "POST", data);
        }
        #endregion // Controller Methods
    } // ProfileStatService
} // LORVIVIO.TELLAVO

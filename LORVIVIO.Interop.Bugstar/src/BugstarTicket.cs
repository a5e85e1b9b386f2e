using System;
using System.IO;
using System.Net;
using System.Xml.Linq;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Interop.Bugstar
{
    /// <summary>
    /// Represents a Bugstar authentication ticket
    /// </summary>
    public class BugstarTicket
    {
        /// <summary>
        /// These names set the layout of the ticket file; changing one makes earlier saved files
        /// fail to load.
        /// </summary>
        private const string DomainXmlName = "Domain";
        private const string ExpireDateTimeXmlName = "Expires";
        private const string NameXmlName = "Name";
        private const string PathXmlName = "Path";
        private const string RootXmlName = "Cookie";
        private const string ValueXmlName = "Value";
        private readonly Cookie _cookie;
        private readonly DateTime _expirationDateTime;

        /// <summary>
        /// Initialises a new instance of the <see cref="BugstarTicket"/> class.
        /// </summary>
        /// <param name="cookie">Bugstar authentication cookie.</param>
        /// <param name="expirationDateTime">Cookie expiration date/time.</param>
        private BugstarTicket(Cookie cookie, DateTime expirationDateTime)
        {
            // Instances come only through Create, so this check guards every ticket.
            if (cookie == null)
            {
                throw new ArgumentNullException("cookie");
            }

            this._cookie = cookie;
            this._expirationDateTime = expirationDateTime;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsValid => _expirationDateTime > DateTime.UtcNow;

        /// <summary>
        /// Gets the cookie.
        /// </summary>
        internal Cookie Cookie => _cookie;

        /// <summary>
        /// Gets the expiration date and time.
        /// </summary>
        internal DateTime ExpirationDateTime => _expirationDateTime;

        #region Public Methods

        /// <summary>
        /// Tries to load a ticket from a file.
        /// </summary>
        /// <param name="filePath">Path to file.</param>
        /// <param name="loadedTicket">Loaded ticket.</param>
        /// <returns>
        /// True if the ticket was successfully loaded; otherwise false.
        /// </returns>
        public static bool TryLoad(string filePath, out BugstarTicket loadedTicket)
        {
            loadedTicket = null;
            // A missing file is a normal outcome, not an error.
            if (!File.Exists(filePath))
            {
                return false;
            }

            try
            {
                var doc = XDocument.Load(filePath);
                // The expiry is read first so an expired ticket is rejected before the cookie
                // fields are read.
                var expiresDateTime = doc.Root.GetSubElementValue<DateTime>(ExpireDateTimeXmlName);
                // An expiry equal to now passes here but IsValid then reports false, since it
                // needs a strictly later time.
                var isExpired = expiresDateTime < DateTime.UtcNow;
                if (isExpired)
                {
                    return false;
                }

                var cookieValue = doc.Root.GetSubElementValue<string>(ValueXmlName);
                var cookieName = doc.Root.GetSubElementValue<string>(NameXmlName);
                var cookiePath = doc.Root.GetSubElementValue<string>(PathXmlName);
                var cookieDomain = doc.Root.GetSubElementValue<string>(DomainXmlName);
                var cookie = new Cookie(cookieName, cookieValue, cookiePath, cookieDomain);
                loadedTicket = Create(cookie, expiresDateTime);
                return true;
            }
            catch (Exception)
            {
                // Any malformed or unreadable file counts as no ticket, leaving loadedTicket null.
                return false;
            }
        }

        /// <summary>
        /// Saves the ticket to a file.
        /// </summary>
        /// <param name="filePath">Path to file.</param>
        public void Save(string filePath)
        {
            // The cookie value is written in plain text to the file, with no declaration.
            var doc = new XDocument(
                new XElement(RootXmlName,
                    new XElement(NameXmlName, this._cookie.Name),
                    new XElement(ValueXmlName, this._cookie.Value),
                    new XElement(DomainXmlName, this._cookie.Domain),
                    new XElement(PathXmlName, this._cookie.Path),
                    new XElement(ExpireDateTimeXmlName, this._expirationDateTime)));

            doc.Save(filePath);
        }

        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// Creates the specified cookie.
        /// </summary>
        /// <param name="cookie">Bugstar authentication cookie.</param>
        /// <param name="expirationDateTime">Cookie expiration date/time.</param>
        /// <returns>
        /// New instance of the <see cref="BugstarTicket"/> class.
        /// </returns>
        internal static BugstarTicket Create(Cookie cookie, DateTime expirationDateTime)
        {
            return new BugstarTicket(cookie, expirationDateTime);
        }

        #endregion Internal Methods
    }
}

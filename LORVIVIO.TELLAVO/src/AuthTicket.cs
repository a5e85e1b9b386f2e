using System;

namespace LORVIVIO.TELLAVO
{
    /// <summary>
    /// Authentication ticket the online services issue at login; sent with each later request.
    /// </summary>
    public class AuthTicket
    {
        #region Private Fields
        private readonly DateTime m_expiresUtc;
        #endregion // Private Fields

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="encryptedAuth">The ticket text the service issued; null or empty when login failed.</param>
        /// <param name="expiresUtc">When the service stops accepting the ticket.</param>
        public AuthTicket(String encryptedAuth, DateTime expiresUtc)
        {
            this.EncryptedAuth = encryptedAuth;
            m_expiresUtc = expiresUtc;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// The ticket text, as the service issued it.
        /// </summary>
        public String EncryptedAuth { get; private set; }

        /// <summary>
        /// True when the service issued a ticket and it has not expired.
        /// </summary>
        public bool IsValid
        {
            get { return !String.IsNullOrEmpty(this.EncryptedAuth) && DateTime.UtcNow < m_expiresUtc; }
        }
        #endregion // Properties
    } // AuthTicket
} // LORVIVIO.TELLAVO

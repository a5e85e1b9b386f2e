using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace LORVIVIO.Interop.Perforce
{

    /// <summary>
    /// Contains information about a perforce ticket.
    /// </summary>
    public class PerforceTicket
    {
        #region Properties

        /// <summary>
        /// Perforce server port string.
        /// </summary>
        public string Port { get; private set; }

        /// <summary>
        /// String representation of the hostname.
        /// </summary>
        public string UnresolvedHost { get; private set; }

        /// <summary>
        /// If resolvable, host information about the ticket.
        /// </summary>
        public IPHostEntry Host { get; private set; }

        /// <summary>
        /// Perforce username.
        /// </summary>
        public string Username { get; private set; }

        /// <summary>
        /// Perforce ticket on the server.
        /// </summary>
        public string Ticket { get; private set; }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Default constructor.
        /// </summary>
        internal PerforceTicket(string p4port, string user, string ticket)
        {
            if (string.IsNullOrWhiteSpace(p4port))
            {
                throw new ArgumentException("p4port cannot be empty.", "p4port");
            }
            
            if (string.IsNullOrWhiteSpace(user))
            {
                throw new ArgumentException("user cannot be empty.", "user");
            }

            if (string.IsNullOrWhiteSpace(ticket))
            {
                throw new ArgumentException("ticket cannot be empty.", "ticket");
            }

            Port = p4port;
            // The text before the last colon is taken as host, e.g. "server:1666" or "ssl:server:1666" gives "server";
            // a port string with no colon is used whole.
            var portParts = p4port.Split(':');
            UnresolvedHost = portParts.Length > 2 ? portParts[portParts.Length - 2] : portParts.FirstOrDefault();
            Username = user;
            Ticket = ticket;

            // This may fail if there is no connection to the DNS server, thus we need to remove this to provide the
            // appropriate error messages in the start-up controller.
            try
            {
                // A DNS failure is swallowed, leaving Host null; callers must check Host before
                // use while UnresolvedHost stays set.
                Host = Dns.GetHostEntry(UnresolvedHost);
            }
            catch (SocketException)
            {

            }
        }

        #endregion
    }

} // LORVIVIO.Interop.Perforce namespace

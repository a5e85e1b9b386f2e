using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace LORVIVIO.Base.Extensions
{
    /// <summary>
    /// </summary>
    public static partial class IPAddressExtensions
    {
        #region Static Methods

        /// <summary>
        /// Returns this machine's own IPv4 address, or the loopback address when the host name
        /// resolves to no IPv4 address.
        /// </summary>
        /// <returns></returns>
        public static IPAddress GetLocalIPAddress()
        {
            IPAddress[] addresses;
            try
            {
                addresses = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            }
            catch (SocketException)
            {
                return (IPAddress.Loopback);
            }

            IPAddress local = addresses.FirstOrDefault(address =>
                address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address));
            return (local ?? IPAddress.Loopback);
        }

        #endregion Static Methods
    } // IPAddressExtensions
} // LORVIVIO.Base.Extensions

/*
 * Builds an IPEndPoint from "address:port" text. The last colon-separated part is taken as the
 * port and everything before it as the address, so IPv6 addresses with their own colons get
 * through. Create throws ArgumentException on malformed text, and TryCreate turns any exception
 * into a false result.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;

namespace LORVIVIO.Base.Net
{
    /// <summary>
    /// 
    /// </summary>
    public static class IPEndPointFactory
    {
        /// <summary>
        /// Creates an IPEndPoint from a "IPv4:Port" string.
        /// </summary>
        /// <param name="endPoint"></param>
        /// <returns></returns>
        public static IPEndPoint Create(string endPoint)
        {
            string[] ep = endPoint.Split(':');
            if (ep.Length < 2) throw new ArgumentException(
                "Endpoint must contain at least one ':' to separate IPv4 and port.", "endPoint");
            IPAddress address;
            // Three or more parts mean the address itself holds colons: "::1:80" splits into "",
            // "", "1", "80", the first three rejoin as "::1", and 80 becomes the port.
            if (ep.Length > 2)
            {
                string ipv6Address = string.Join(":", ep, 0, ep.Length - 1);
                if (!IPAddress.TryParse(ipv6Address, out address))
                {
                    throw new ArgumentException(
                        string.Format("Endpoint specifies invalid IPv6 address: '{0}'.", ipv6Address),
                        "endPoint");
                }
            }
            else
            {
                if (!IPAddress.TryParse(ep[0], out address))
                    throw new ArgumentException(
                        String.Format("Endpoint specifies invalid IPv4 address: '{0}'.", ep[0]),
                        "endPoint");
            }

            int port;
            if (!Int32.TryParse(ep.Last(), NumberStyles.None,
                NumberFormatInfo.CurrentInfo, out port))
            {
                throw new ArgumentException(
                    String.Format("Endpoint specifies invalid port: '{0}'.", ep.Last()),
                    "endPoint");
            }
            return (new IPEndPoint(address, port));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="endPointStr"></param>
        /// <param name="endPoint"></param>
        /// <returns></returns>
        public static bool TryCreate(String endPointStr, out IPEndPoint endPoint)
        {
            // Catching every exception also covers a null string, which fails at Split, and
            // out-of-range ports.
            try
            {
                endPoint = Create(endPointStr);
                return true;
            }
            catch (Exception)
            {
                endPoint = null;
                return false;
            }
        }
    }
}

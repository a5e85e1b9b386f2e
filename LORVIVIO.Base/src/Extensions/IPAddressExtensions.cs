using System.Net;
using System.Net.Sockets;

namespace LORVIVIO.Base.Extensions
{
    /// <summary>
    /// </summary>
    public static partial class IPAddressExtensions
    {
        #region Extensions

        /// <summary>
        /// Returns the network address for a given subnet mask.
        /// </summary>
        /// <param name="ipNetAddr"></param>
        /// <param name="subnetMask"></param>
        /// <returns></returns>
        public static IPAddress GetNetworkAddress(this IPAddress ipNetAddr, IPAddress subnetMask)
        {
            // Both addresses must be the same family: a shorter mask array throws IndexOutOfRange,
            // a longer one is partly ignored.
            byte[] networkNetAddrAry = ipNetAddr.GetAddressBytes();
            byte[] snMaskAry = subnetMask.GetAddressBytes();

            for (int i = 0; i < networkNetAddrAry.Length; ++i)
            {
                networkNetAddrAry[i] &= snMaskAry[i];
            }

            return new IPAddress(networkNetAddrAry);
        }

        #endregion Extensions
    } // IPAddressExtensions
} // LORVIVIO.Base.Extensions

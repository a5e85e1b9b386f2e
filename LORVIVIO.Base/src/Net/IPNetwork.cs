/*
 * Holds an IP network parsed from CIDR text. Addresses are tested for membership by masking them
 * with the subnet mask and comparing the result with the stored network address.
 */
using System;
using System.Collections.Generic;
using System.Net;
using LORVIVIO.Base.Extensions;


namespace LORVIVIO.Base.Net
{
    /// <summary>
    /// </summary>
    public class IPNetwork
    {
        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public IPAddress Network
        {
            get { return this._network; }
        }

        /// <summary>
        /// 
        /// </summary>
        public IPAddress SubnetMask
        {
            get { return _subnetMask; }
        }

        #endregion

        #region Member Data
        IPAddress _network;
        IPAddress _subnetMask;

        #endregion

        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="cidrNotation"></param>
        public IPNetwork(String cidrNotation)
        {
            // Fully qualified because inside this class the name SubnetMask resolves to the
            // property, not the type.
            KeyValuePair<IPAddress, IPAddress> subnetMaskPair = LORVIVIO.Base.Net.SubnetMask.Create(cidrNotation);
            this._subnetMask = subnetMaskPair.Value;
            IPAddress networkIp = subnetMaskPair.Key;
            this._network = networkIp.GetNetworkAddress(this._subnetMask);
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// 
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public bool ContainsAddress(IPAddress address)
        {
            return address.GetNetworkAddress(this.SubnetMask).Equals(this.Network);
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Net;

namespace LORVIVIO.Base.Net
{
    /// <summary>
    /// Subnet masks from CIDR notation.
    /// </summary>
    public static class SubnetMask
    {
        #region Public Static Methods
        /// <summary>
        /// Parses CIDR notation ("10.0.0.0/8", IPv4 or IPv6) into the address and its subnet mask.
        /// An address without a prefix length gets the full-length mask (a single host).
        /// </summary>
        /// <exception cref="FormatException">If the address or prefix length is invalid.</exception>
        public static KeyValuePair<IPAddress, IPAddress> Create(String cidrNotation)
        {
            if (null == cidrNotation)
                throw (new ArgumentNullException("cidrNotation"));

            String[] parts = cidrNotation.Trim().Split('/');
            IPAddress address;
            if (parts.Length > 2 || !IPAddress.TryParse(parts[0], out address))
                throw (new FormatException(String.Format("'{0}' is not a valid CIDR notation.", cidrNotation)));

            int maskBits = address.GetAddressBytes().Length * 8;
            int prefixLength = maskBits;
            if (2 == parts.Length && (!Int32.TryParse(parts[1], out prefixLength) || prefixLength < 0 || prefixLength > maskBits))
                throw (new FormatException(String.Format("'{0}' has an invalid prefix length.", cidrNotation)));

            byte[] mask = new byte[maskBits / 8];
            for (int bit = 0; bit < prefixLength; ++bit)
                mask[bit / 8] |= (byte)(0x80 >> (bit % 8));

            return (new KeyValuePair<IPAddress, IPAddress>(address, new IPAddress(mask)));
        }
        #endregion // Public Static Methods
    }

} // LORVIVIO.Base.Net namespace

using System;
using System.Collections.Generic;

namespace LORVIVIO.Base.ConfigParser
{
    public partial class ConfigCoreView
    {
        /// <summary>
        /// The addresses that get mailed log errors; null when none are configured.
        /// </summary>
        public unsafe List<String> GetLogMailAddresses()
        {
            sbyte* addresses = m_pView->GetLogMailAddresses();
            if (addresses == null)
                return null;
            return new List<String>(new String(addresses).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}

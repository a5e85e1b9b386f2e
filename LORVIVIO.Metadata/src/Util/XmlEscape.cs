/*
 * Removes colons from a scoped type name: all leading colons are stripped when it starts with
 * "::", then every remaining colon becomes an underscore, so "::ns::Type" becomes "ns__Type".
 */
using System;

namespace LORVIVIO.Metadata.Util
{
    /// <summary>
    /// 
    /// </summary>
    public static class XmlEscape
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="datatype"></param>
        /// <returns></returns>
        public static String EscapeDataTypeString(String datatype)
        {
            String result = (datatype.Clone() as String);
            if (result.StartsWith("::"))
                result = result.TrimStart(new char[] { ':' });
            result = result.Replace(":", "_");
            return (result);
        }
    }

} // LORVIVIO.Metadata.Util

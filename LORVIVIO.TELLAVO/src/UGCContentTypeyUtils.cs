using System;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.TELLAVO
{
    /// <summary>
    /// Conversions for <see cref="UGCContentType"/>.
    /// </summary>
    public static class UGCContentTypeyUtils
    {
        /// <summary>
        /// The name the online services know the content type by (its RuntimeName).
        /// </summary>
        public static String GetRuntimeName(UGCContentType contentType)
        {
            return contentType.GetRuntimeName();
        }
    } // UGCContentTypeyUtils
} // LORVIVIO.TELLAVO

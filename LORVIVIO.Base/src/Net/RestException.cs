using System;

namespace LORVIVIO.Base.Net
{

    /// <summary>
    /// A REST request that failed: no answer, or an HTTP error status.
    /// </summary>
    public class RestException : Exception
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public RestException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

} // LORVIVIO.Base.Net namespace

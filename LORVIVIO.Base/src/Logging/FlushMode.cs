using System;

namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Log flush mode flags.
    /// </summary>
    [FlagsAttribute]
    public enum FlushMode
    {
        /// <summary>
        /// Flags are combined with bitwise OR, e.g. Error | Warning is 3.
        /// </summary>
        Never = 0,  // Never flush on a message
        Error = 1,  // Write log on Error message
        Warning = 2, // Write log on Warning message
        Info  = 4,  // Write log on Message message
        Profile = 8, // Write log to profile messages
        Debug   = 16, // Write log on debug messages.
        /// <summary>
        /// 65535 sets the low 16 bits, covering every current flag and leaving room for more.
        /// </summary>
        Always = 65535, // Write on any message type.
        /// <summary>
        /// By default only error messages cause a flush.
        /// </summary>
        Default = Error
    } // FlushMode
} // End of namespace

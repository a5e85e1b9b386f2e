using Perforce.P4;

namespace LORVIVIO.Interop.Perforce.Extensions
{
    /// <summary>
    /// Splits the packed fields out of a library error code. For example, code 0x20060402 gives
    /// severity 2, generic 6 and subsystem 1.
    /// </summary>
    public static class P4ClientErrorExtensions
    {
        #region Methods

        /// <summary>
        /// Return whether this error is a P4 usage error.
        /// </summary>
        public static bool IsUsageError(this P4ClientError clientError)
        {
            return (GetGenericError(clientError).Equals(ErrorGeneric.EV_USAGE));
        }

        /// <summary>
        /// Return the generic error from a P4ClientError's ErrorCode.
        /// </summary>
        public static ErrorGeneric GetGenericError(this P4ClientError clientError)
        {
            // Bits 16 to 23 hold the generic error.
            return (ErrorGeneric)((clientError.ErrorCode >> 16) & 0xff);
        }

        /// <summary>
        /// Return the generic error code from an error code.
        /// </summary>
        public static ErrorGeneric GetGenericError(int errorCode)
        {
            return (ErrorGeneric)((errorCode >> 16) & 0xff);
        }

        /// <summary>
        /// Return the ErrorSeverity code from an error code.
        /// </summary>
        public static ErrorSeverity GetErrorSeverity(int errorCode)
        {
            // The top four bits hold the severity; a negative code shifts in sign bits and gives a
            // negative value.
            return (ErrorSeverity)(errorCode >> 28);
        }

        /// <summary>
        /// Return the subsystem from a P4ClientError's ErrorCode.
        /// </summary>
        public static ErrorSubsystem GetErrorSubsystem(this P4ClientError clientError)
        {
            // Bits 10 to 15 hold the subsystem.
            return (ErrorSubsystem)((clientError.ErrorCode >> 10) & 0x3f);
        }

        /// <summary>
        /// Return the error subsystem from an ErrorCode.
        /// </summary>
        public static ErrorSubsystem GetErrorSubsystem(int errorCode)
        {
            return (ErrorSubsystem)((errorCode >> 10) & 0x3f);
        }

        /// <summary>
        /// Return whether an ErrorCode corresponds to a P4 MsgOs_Sys error.
        /// </summary>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        public static bool IsGenericSysError(int errorCode)
        {
            // Operating-system and network failures are grouped here under one check.
            return (errorCode == P4ClientError.MsgOs_Sys ||
                errorCode == P4ClientError.MsgOs_Sys2 ||
                errorCode == P4ClientError.MsgOs_SysUn ||
                errorCode == P4ClientError.MsgOs_SysUn2 ||
                errorCode == P4ClientError.MsgOs_Net);
        }

        /// <summary>
        /// Returns whether an ErrorCode corresponds to a P4 MsgRpc_NameResolve error.
        /// </summary>
        public static bool IsHostUnknownError(int errorCode)
        {
            return (errorCode == P4ClientError.MsgRpc_NameResolve);
        }
        #endregion // Methods
    }
} // LORVIVIO.Interop.Perforce.Extensions namespace

using System;

namespace LORVIVIO.Base.Logging.CallbackService
{
    /// <summary>
    /// XML namespace shared by the log callback service contract, its behaviour and the data it
    /// sends, so client and service agree on the message shapes.
    /// </summary>
    public static class LogCallbackServiceNamespace
    {
        /// <summary>
        /// Namespace of the log callback service and its data contracts.
        /// </summary>
        public const String Namespace = "urn:LORVIVIO.Base.Logging.CallbackService";
    } // LogCallbackServiceNamespace
} // LORVIVIO.Base.Logging.CallbackService namespace

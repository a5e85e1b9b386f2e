using System;

namespace LORVIVIO.Services.Configuration.Resources
{

    /// <summary>
    /// Error message texts; {0} is the server name and {1} the endpoint address.
    /// </summary>
    internal static class ErrorStringTable
    {
        /// <summary>
        /// Message of a failed client call.
        /// </summary>
        internal static String ExecuteClientActionExceptionMessage
        {
            get { return "Error executing a call on the '{0}' server ({1})."; }
        }

        /// <summary>
        /// Message of a failed asynchronous client call.
        /// </summary>
        internal static String ExecuteAsyncClientActionExceptionMessage
        {
            get { return "Error executing an asynchronous call on the '{0}' server ({1})."; }
        }
    }

} // LORVIVIO.Services.Configuration.Resources namespace

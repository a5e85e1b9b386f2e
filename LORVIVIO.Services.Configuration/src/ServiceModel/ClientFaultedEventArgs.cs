namespace LORVIVIO.Services.Configuration.ServiceModel
{
    using System;

    /// <summary>
    /// ClientFaultedEventHandler.
    /// </summary>
    public delegate void ClientFaultedEventHandler(object sender, ClientFaultedEventArgs e);

    /// <summary>
    /// ClientFaultedEventArgs.
    /// </summary>
    public class ClientFaultedEventArgs : EventArgs
    {
        #region Fields
        /// <summary>
        /// Private field for the exception that was thrown.
        /// </summary>
        private readonly Exception _exception;

        /// <summary>
        /// Private field for the server name where the client is trying to 
        /// connect to.
        /// </summary>
        private readonly String _serverName;

        /// <summary>
        /// Private field for the binding name that was used to instanciate
        /// the client.
        /// </summary>
        private readonly String _bindingName;

        /// <summary>
        /// Private field for the URI that was used to instanciate the client.
        /// </summary>
        private readonly Uri _uri;
        #endregion // Fields
        
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="serverName"></param>
        /// <param name="bindingName"></param>
        /// <param name="uri"></param>
        public ClientFaultedEventArgs(Exception exception, 
            String serverName, 
            String bindingName, 
            Uri uri)
        {
            // Every value is stored exactly as given, with no null checks. Any of the four can be
            // null, so a handler should test them before use, for example Exception or Uri.
            _exception = exception;
            _serverName = serverName;
            _bindingName = bindingName;
            _uri = uri;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Binding name the faulted client was built with; handlers can use it with ServerName to
        /// find the failing endpoint.
        /// </summary>
        public String BindingName
        {
            get { return _bindingName; }
        }

        /// <summary>
        /// Exception raised when the client faulted; null if the raiser passed none.
        /// </summary>
        public Exception Exception
        {
            get { return _exception; }
        }

        /// <summary>
        /// Name of the server the client was trying to reach.
        /// </summary>
        public String ServerName
        {
            get { return _serverName; }
        }

        /// <summary>
        /// Endpoint address used to build the client.
        /// </summary>
        public Uri Uri
        {
            get { return _uri; }
        }
        #endregion // Properties
    } // ClientFaultedEventArgs
} // LORVIVIO.Services.Configuration.ServiceModel

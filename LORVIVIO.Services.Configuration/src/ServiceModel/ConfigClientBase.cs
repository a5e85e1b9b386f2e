using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading.Tasks;
using LORVIVIO.Base.Logging;

#pragma warning disable 1591

namespace LORVIVIO.Services.Configuration.ServiceModel
{

    /// <summary>
    /// Provides a strongly typed version of the ClientBase class which exposes the ServiceEndpoint object used to 
    /// communicate with this services interface.
    /// </summary>
    /// <typeparam name="TChannel">
    /// Service interface to create the ClientBase interface channel object for (<see cref="ClientBase&lt;TChannel&gt;"/>).
    /// </typeparam>
    public abstract class ConfigClientBase<TChannel> : IDisposable where TChannel : class
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigClientBase{TChannel}"/> class.
        /// </summary>
        /// <param name="server">Config server to communicate with.</param>
        /// <param name="uriScheme">URI scheme that should be used.</param>
        /// <param name="log">Log to write messages to.</param>
        protected ConfigClientBase(IServer server, String uriScheme, ILog log)
        {
            // Server is not checked here; a null server throws NullReferenceException inside the
            // dispatcher constructor.
            if (uriScheme == null)
                throw new ArgumentNullException(nameof(uriScheme));        
            if (log == null)
                throw new ArgumentNullException(nameof(log));

            _operationDispatcher = new ChannelFactoryDispatcher<TChannel>(server, uriScheme, log);
            _serverName = server.Name;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// ServiceEndpoint Property.
        /// </summary>
        public ServiceEndpoint ServiceEndpoint
        {
            // Returns the live endpoint of the factory, so changes made to it affect channels
            // created later.
            get { return (_operationDispatcher.ChannelFactory.Endpoint); }
        }
        #endregion // Properties

        #region Overridden Methods
        /// <summary>
        /// Custom ToString() implementation to be able to tell the user which server this client is attempting to connect to.
        /// </summary>
        /// <returns>
        /// The name of the WCF server.
        /// </returns>
        public override string ToString()
        {
            return _serverName;
        }
        #endregion // Overridden Methods

        #region IDisposable Implementation
        /// <summary>
        /// Every channel is created and closed per call, so only the shared factory needs
        /// disposing.
        /// </summary>
        public void Dispose()
        {
            this._operationDispatcher.Dispose();
        }
        #endregion

        #region Controller Methods
        /// <summary>
        /// Creates a new channel and asynchronously dispatches the request to the service.
        /// </summary>
        protected Task ExecuteAsyncClientAction(Func<TChannel, Task> action)
        {
            return this._operationDispatcher.DispatchOperationAsync(action);
        }

        /// <summary>
        /// Creates a new channel and asynchronously dispatches the request to the service.
        /// </summary>
        protected Task<TResult> ExecuteAsyncClientAction<TResult>(Func<TChannel, Task<TResult>> action)
        {
            return this._operationDispatcher.DispatchOperationAsync<TResult>(action);
        }

        /// <summary>
        /// Creates a new channel and dispatches the request to the service.
        /// </summary>
        protected void ExecuteClientAction(Action<TChannel> action)
        {
            _operationDispatcher.DispatchOperation(action);
        }

        /// <summary>
        /// Creates a new channel and dispatches the request to the service.
        /// </summary>
        protected TResult ExecuteClientAction<TResult>(Func<TChannel, TResult> action)
        {
            return this._operationDispatcher.DispatchOperation<TResult>(action);
        }
        #endregion // Controller Methods

        #region Private Fields
        private readonly ChannelFactoryDispatcher<TChannel> _operationDispatcher;

        private readonly String _serverName;

        #endregion // Private Fields
    } // ConfigClientBase<TChannel> {Class}
} // LORVIVIO.Services.Configuration.ServiceModel {Namespace}

using System;
using System.ServiceModel;
using System.Threading.Tasks;
using LORVIVIO.Base.Logging;
using LORVIVIO.Services.Configuration.Resources;

namespace LORVIVIO.Services.Configuration.ServiceModel
{
    /// <summary>
    /// Represents a WCF channel dispatcher.
    /// </summary>
    public sealed class ChannelFactoryDispatcher<TChannel> : IOperationDispatcher<TChannel>, IDisposable where TChannel : class
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelFactoryDispatcher{TChannel}"/> class.
        /// </summary>
        /// <param name="server">
        /// Config server to create channel against.
        /// </param>
        /// <param name="uriScheme">
        /// URI scheme that should be used.
        /// </param>
        /// <param name="log">
        /// Log to write messages to.
        /// </param>
        public ChannelFactoryDispatcher(IServer server, String uriScheme, ILog log)
        {
            // The factory is built before the log is checked, so a null log still throws only
            // after the factory exists; a null server throws NullReferenceException here.
            _channelFactory = server.CreateChannelFactory<TChannel>(uriScheme, log);
            _log = log ?? throw new ArgumentNullException("log");
            _serverName = server.Name;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the endpoint URI that the channel factory is connected to.
        /// </summary>
        public Uri EndpointUri
        {
            // ListenUri is reported as the endpoint address used by this dispatcher.
            get { return _channelFactory.Endpoint.ListenUri; }
        }

        /// <summary>
        /// Gets the underlying <see cref="ChannelFactory{TChannel}"/> instance.
        /// </summary>
        internal ChannelFactory<TChannel> ChannelFactory
        {
            get { return _channelFactory; }
        }

        #endregion

        #region Dispatcher Members

        /// <summary>
        /// Creates a new channel and dispatches the request to the service.
        /// </summary>
        public void DispatchOperation(Action<TChannel> action)
        {
            // Kept outside the try so that finally can close a channel that was created even when
            // the action throws.
            TChannel channel = null;
            try
            {
                channel = _channelFactory.CreateChannel();
                action(channel);
            }
            catch (Exception e)
            {
                // Every failure, including channel creation, is wrapped with the server name and
                // endpoint so the message shows which service failed.
                throw new ServiceException(ErrorStringTable.ExecuteClientActionExceptionMessage, e, _serverName, _channelFactory.Endpoint);
            }
            finally
            {
                (channel as IClientChannel)?.CloseOrAbort(_log);
            }
        }

        /// <summary>
        /// Creates a new channel and dispatches the request to the service.
        /// </summary>
        public TResult DispatchOperation<TResult>(Func<TChannel, TResult> action)
        {
            TChannel channel = null;
            try
            {
                channel = _channelFactory.CreateChannel();
                // The result is returned only after finally has closed or aborted the channel.
                return action(channel);
            }
            catch (Exception e)
            {
                throw new ServiceException(ErrorStringTable.ExecuteClientActionExceptionMessage, e, _serverName, _channelFactory.Endpoint);
            }
            finally
            {
                (channel as IClientChannel)?.CloseOrAbort(_log);
            }
        }

        /// <summary>
        /// Creates a new channel and asynchronously dispatches the request to the service.
        /// </summary>
        public async Task DispatchOperationAsync(Func<TChannel, Task> action)
        {
            TChannel channel = null;
            try
            {
                channel = _channelFactory.CreateChannel();
                // The channel is closed only once the awaited task completes, not when the task is
                // first handed back.
                await action(channel);
                return;
            }
            catch (Exception e)
            {
                throw new ServiceException(ErrorStringTable.ExecuteAsyncClientActionExceptionMessage, e, _serverName, _channelFactory.Endpoint);
            }
            finally
            {
                (channel as IClientChannel)?.CloseOrAbort(_log);
            }
        }

        /// <summary>
        /// Creates a new channel and asynchronously dispatches the request to the service.
        /// </summary>
        public async Task<TResult> DispatchOperationAsync<TResult>(Func<TChannel, Task<TResult>> action)
        {
            TChannel channel = null;
            try
            {
                channel = _channelFactory.CreateChannel();
                // Awaiting inside the try means async faults are wrapped too, not only synchronous
                // throws.
                return await action(channel);
            }
            catch (Exception e)
            {
                throw new ServiceException(ErrorStringTable.ExecuteAsyncClientActionExceptionMessage, e, _serverName, _channelFactory.Endpoint);
            }
            finally
            {
                (channel as IClientChannel)?.CloseOrAbort(_log);
            }
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Disposing the factory ends every channel built from it, so the dispatcher must not be
        /// used afterwards.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)_channelFactory)?.Dispose();
        }

        #endregion

        #region Fields

        private readonly ChannelFactory<TChannel> _channelFactory;

        private readonly ILog _log;

        private readonly string _serverName;

        #endregion
    }
}

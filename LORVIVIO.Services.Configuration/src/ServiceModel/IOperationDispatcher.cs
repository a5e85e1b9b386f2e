using System;
using System.Threading.Tasks;

namespace LORVIVIO.Services.Configuration.ServiceModel
{

    /// <summary>
    /// Dispatches operations to a service over a channel of type <typeparamref name="TChannel"/>.
    /// </summary>
    public interface IOperationDispatcher<TChannel> where TChannel : class
    {
        /// <summary>
        /// Endpoint URI the operations are sent to.
        /// </summary>
        Uri EndpointUri { get; }

        /// <summary>
        /// Dispatches an operation to the service.
        /// </summary>
        void DispatchOperation(Action<TChannel> action);

        /// <summary>
        /// Dispatches an operation to the service and returns its result.
        /// </summary>
        TResult DispatchOperation<TResult>(Func<TChannel, TResult> action);

        /// <summary>
        /// Asynchronously dispatches an operation to the service.
        /// </summary>
        Task DispatchOperationAsync(Func<TChannel, Task> action);

        /// <summary>
        /// Asynchronously dispatches an operation to the service and returns its result.
        /// </summary>
        Task<TResult> DispatchOperationAsync<TResult>(Func<TChannel, Task<TResult>> action);
    }

} // LORVIVIO.Services.Configuration.ServiceModel namespace

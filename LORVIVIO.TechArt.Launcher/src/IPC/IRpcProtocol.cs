/*
 * Declares an RPC layer built on an ITransport, which the Transport property exposes. Local
 * delegates are registered under method names. Remote calls are described by an RpcCallDefinition
 * and sent as tasks of three kinds: untyped, with a typed result, or as notifications.
 */
namespace LORVIVIO.TechArt.Launcher.IPC
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Custom RPC wrapper.
    /// </summary>
    public interface IRpcProtocol
    {
        #region Properties
        bool IsConnected { get; }

        /// <summary>
        /// IPC transport object.
        /// </summary>
        ITransport Transport { get; }
        #endregion

        #region Methods
        bool AddImplementation(String methodName, Delegate methodDelegate);

        Task CallRemoteAsync(RpcCallDefinition rpcCallDef);

        Task<TResult> CallRemoteAsync<TResult>(RpcCallDefinition rpcCallDef);

        void Initialise();

        Task NotifyRemoteAsync(RpcCallDefinition rpcCallDef);

        void Shutdown();
        #endregion // Methods
    }

} // LORVIVIO.TechArt.Launcher.IPC namespace

/*
 * Shares one IRpcProtocol between subclasses and forwards the Initialise and Shutdown lifecycle
 * calls to it. IsConnected reports false while no protocol was given. Initialise and Shutdown need
 * a non-null protocol.
 */
namespace LORVIVIO.TechArt.Launcher.IPC
{
    public class LauncherRpcBase
    {

        public virtual bool IsConnected
        {
            get { return (RpcProtocol != null && RpcProtocol.IsConnected); }
        }

        public virtual int DefaultRpcTimeout { get; set; } = 2500;
        
        public IRpcProtocol RpcProtocol { get; }

        public LauncherRpcBase(IRpcProtocol rpcProtocol)
        {
            RpcProtocol = rpcProtocol;
        }

        public virtual void Initialise()
        {
            RpcProtocol.Initialise();
        }

        public virtual void Shutdown()
        {
            RpcProtocol.Shutdown();
        }

    }

}

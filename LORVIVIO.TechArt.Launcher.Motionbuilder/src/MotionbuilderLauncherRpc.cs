#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LORVIVIO.TechArt.Launcher.IPC;

#endregion // using Directives

namespace LORVIVIO.TechArt.Launcher.Motionbuilder
{
    /// <summary>
    /// The Motionbuilder specific extension of the LauncherRpcBase.
    /// </summary>
    internal class MotionbuilderLauncherRpc : LauncherRpcBase
    {
        /// <summary>
        /// The Motionbuilder specific launcher rpc version.
        /// </summary>
        public const string VERSION = "1.0.0";

        /// <summary>
        /// The motionbuilder specific launcher we are rpc'ing with.
        /// </summary>
        private MotionbuilderLauncherCore MobuLauncher { get; }

        /// <summary>
        /// Construct an instance of this class.
        /// </summary>
        /// <param name="rpcProtocol">The communication protocol to be used for this Launcher RPC.</param>
        /// <param name="mobuLauncher">The Motionbuilder launcher to be communicated with.</param>
        public MotionbuilderLauncherRpc(IRpcProtocol rpcProtocol, MotionbuilderLauncherCore mobuLauncher)
            : base(rpcProtocol)
        {
            // Back-reference used by the handlers to reach launcher state and UI.
            this.MobuLauncher = mobuLauncher;
        }

        /// <summary>
        /// Register all of the RPC call implementations from this class.
        /// </summary>
        public override void Initialise()
        {
            
            // Register all of the Remote procedure calls that are available.
            this.RpcProtocol.AddImplementation("GetLocalToolsVersion", new Func<String>(GetLocalToolsVersion_Impl));
            this.RpcProtocol.AddImplementation("GetLatestToolsVersion", new Func<String>(GetLatestToolsVersion_Impl));
            this.RpcProtocol.AddImplementation("ShowBalloonTip", new Action<String, String>(ShowBalloonTip_Impl));
            this.RpcProtocol.AddImplementation("SendLogsToTechArt", new Action(SendLogsToTechArt_Impl));
            base.Initialise();
        }

        /// <summary>
        /// Flush current Motionbuilder's ULog, gather up all log files, and returns list of filepaths.
        /// </summary>
        public async Task<IList<string>> FlushAndGetAllLogs()
        {
            RpcCallDefinition definition = new RpcCallDefinition()
            {
                Timeout = DefaultRpcTimeout,
                MethodName = "FlushAndGetAllLogs"
            };
            // Uses the default timeout; a timeout or remote error propagates to the caller, which
            // logs it as a warning.
            return await this.RpcProtocol.CallRemoteAsync<IList<string>>(definition);
        }

        /// <summary>
        /// Returns the latest version of the tools known to the launcher.
        /// </summary>
        protected String GetLatestToolsVersion_Impl()
        {
            // Returns null when no session info or latest version is known.
            return this.MobuLauncher.DbSessionInfo?.ToolsVersionLatest?.ToString();
        }

        /// <summary>
        /// Returns the local version of the tools post sync.
        /// </summary>
        protected String GetLocalToolsVersion_Impl()
        {
            return this.MobuLauncher.DbSessionInfo?.ToolsVersionLocal?.ToString();
        }

        /// <summary>
        /// Send Logs To TechArt RPC function.  Starts the launcher's
        /// send logs handler.
        /// </summary>
        protected void SendLogsToTechArt_Impl()
        {
            // The handler is async void, so this returns immediately without waiting for the email
            // dialog; exceptions from it are not seen by the RPC caller.
            MobuLauncher.OnSendLogsToTechArt(null);
        }

        /// <summary>
        /// ShowBalloonTip RPC function.  Shows a balloon message on the
        /// launcher's tray icon.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        protected void ShowBalloonTip_Impl(string title, string message)
        {
            MobuLauncher.ShowBalloonTip(title, message);
        }

    }
}

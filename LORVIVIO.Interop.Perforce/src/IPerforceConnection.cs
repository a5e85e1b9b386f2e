using System;
using Perforce.P4;

namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// Base interface for external Perforce connection.
    /// </summary>
    /// <remarks>
    /// This class turns of client/workspace and exception handling on 
    /// on the underlying Connection object.
    /// </remarks>
    public interface IPerforceConnection : 
        IDisposable
    {
        #region Properties
        ServerAddress Port { get; }
        bool Connected { get; }
        ServerState State { get; }
        Repository Repository { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// The second overload supplies a password for logging in.
        /// </summary>
        bool Connect();
        bool Connect(String password);
        bool Disconnect();
        bool IsConnectionValid();

        /// <summary>
        /// Run returns tagged output and RunUntagged returns plain text; both have a string form
        /// and a P4CommandOp form.
        /// </summary>
        P4CommandResult Run(String cmd, params string[] arguments);
        P4CommandResult RunUntagged(String cmd, params string[] arguments);

        P4CommandResult Run(P4CommandOp cmd, params string[] arguments);
        P4CommandResult RunUntagged(P4CommandOp cmd, params string[] arguments);
        #endregion // Methods
    }

} // LORVIVIO.Interop.Perforce namespace

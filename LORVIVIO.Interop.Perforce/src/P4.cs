using System;
using Perforce.P4;

namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// Perforce connection over P4API.NET: a Repository and its Connection, with a password login
    /// callback used when the server wants a login.
    /// </summary>
    public class P4 : IPerforceConnection
    {
        #region Member Data
        /// <summary>
        /// Called when the server asks for a login; returns true when it logged in.
        /// </summary>
        private readonly Func<P4, bool> _passwordLogin;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Constructor; server, user and client from P4CONFIG, the environment or the registry.
        /// </summary>
        public P4(Func<P4, bool> passwordLogin)
            : this(passwordLogin, PerforceServiceOptionsBase.DefaultCommandTimeout)
        {
        }

        /// <summary>
        /// Constructor; with a command timeout.
        /// </summary>
        public P4(Func<P4, bool> passwordLogin, TimeSpan commandTimeout)
            : this(passwordLogin, null, null, commandTimeout)
        {
        }

        /// <summary>
        /// Constructor; server, user and client from a P4CONFIG file (unset values as above).
        /// </summary>
        public P4(Func<P4, bool> passwordLogin, String applicationName, P4Config config, TimeSpan commandTimeout)
        {
            _passwordLogin = passwordLogin;
            this.ApplicationName = applicationName;
            this.Repository = new Repository(new Server(new ServerAddress(null != config ? config.Port : null)));
            this.Connection.CommandTimeout = commandTimeout;
            if (null != config)
            {
                this.Connection.UserName = config.User;
                this.Connection.Client = new Client { Name = config.Client };
                this.Connection.CurrentWorkingDirectory = config.Directory;
            }
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Name of the program using the connection.
        /// </summary>
        public String ApplicationName { get; private set; }

        public Repository Repository { get; private set; }

        public Connection Connection
        {
            get { return this.Repository.Connection; }
        }

        public ServerAddress Port
        {
            get { return this.Repository.Server.Address; }
        }

        public ServerState State
        {
            get { return this.Repository.Server.State; }
        }

        public bool Connected
        {
            get { return ConnectionStatus.Connected == this.Connection.Status; }
        }

        public Client Client
        {
            get { return this.Connection.Client; }
        }

        public String ClientName
        {
            get { return (null != this.Connection.Client) ? this.Connection.Client.Name : null; }
        }

        public String Username
        {
            get { return this.Connection.UserName; }
        }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Connects; when the server wants a login the password login callback is asked. False when the
        /// server cannot be reached or no login was made.
        /// </summary>
        public bool Connect()
        {
            try
            {
                this.Connection.Connect(null);
            }
            catch (P4Exception ex)
            {
                throw new PerforceException(String.Format("Failed to connect to Perforce server '{0}'.", this.Port), ex);
            }
            if (this.IsLoggedIn())
                return true;
            return (null != _passwordLogin && _passwordLogin(this));
        }

        /// <summary>
        /// Connects and logs in with the password unless the ticket is still valid.
        /// </summary>
        public bool Connect(String password)
        {
            try
            {
                this.Connection.Connect(null);
            }
            catch (P4Exception ex)
            {
                throw new PerforceException(String.Format("Failed to connect to Perforce server '{0}'.", this.Port), ex);
            }
            return (this.IsLoggedIn() || this.Login(password));
        }

        /// <summary>
        /// Makes a new changelist this connection's: its owner is the user and its client the workspace.
        /// </summary>
        public void InitialiseChangeList(Changelist changelist)
        {
            changelist.OwnerName = this.Username;
            changelist.ClientId = this.ClientName;
        }

        /// <summary>
        /// Logs in with the password; throws P4Exception when the password is refused.
        /// </summary>
        public bool Login(String password)
        {
            return (null != this.Connection.Login(password));
        }

        public bool Disconnect()
        {
            return this.Connection.Disconnect();
        }

        /// <summary>
        /// True when connected and logged in.
        /// </summary>
        public bool IsConnectionValid()
        {
            return (this.Connected && this.IsLoggedIn());
        }

        public P4CommandResult Run(String cmd, params String[] arguments)
        {
            return new P4Command(this.Connection, cmd, true, arguments).Run();
        }

        public P4CommandResult RunUntagged(String cmd, params String[] arguments)
        {
            return new P4Command(this.Connection, cmd, false, arguments).Run();
        }

        public P4CommandResult Run(P4CommandOp cmd, params String[] arguments)
        {
            return this.Run(cmd.ToString().ToLower(), arguments);
        }

        public P4CommandResult RunUntagged(P4CommandOp cmd, params String[] arguments)
        {
            return this.RunUntagged(cmd.ToString().ToLower(), arguments);
        }

        public void Dispose()
        {
            this.Disconnect();
        }

        private bool IsLoggedIn()
        {
            try
            {
                this.Run(P4CommandOp.Login, "-s");
                return true;
            }
            catch (P4Exception)
            {
                return false;
            }
        }
        #endregion // Methods
    }
} // LORVIVIO.Interop.Perforce namespace

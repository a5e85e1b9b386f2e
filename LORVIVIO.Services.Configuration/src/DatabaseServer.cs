/*
 * Describes a database server as a Server plus four settings: command timeout, connection string,
 * debug mode and read-only flag. The XML constructor reads them from sub-elements of the server
 * element after the base Server has parsed its part. The other constructors copy them from an
 * existing IDatabaseServer while the base takes a new address, hostname, or hostname and port. The
 * fields are readonly, so each instance keeps the values fixed at construction.
 */
using System;
using System.Xml.Linq;
using LORVIVIO.Base;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Services.Configuration
{
    /// <summary>
    /// Database <see cref="IServer"/> class.
    /// </summary>
    public class DatabaseServer : Server, IDatabaseServer
    {
        #region Member Data
        private readonly uint _commandTimeout;
        private readonly string _connectionString;
        private readonly bool _debugMode;
        private readonly bool _readOnly;
        #endregion // Member Data

        #region Constructor(s)
        
        /// <summary>
        /// Database server constructor.
        /// </summary>
        public DatabaseServer(XElement serverElement, XElement servicesElement, IWcfConfigProvider wcfConfigProvider, IEnvironment environment = null)
            : base(serverElement, servicesElement, wcfConfigProvider, environment)
        {
            this._commandTimeout = GetSubElementValue<uint>(serverElement, "CommandTimeout");
            this._connectionString = GetSubElementValue<string>(serverElement, "ConnectionString");
            // Substitution touches only the connection string, and only when an environment is
            // given; the timeout and flags are used as read.
            if (null != environment)
            {
                this._connectionString = environment.Subst(this._connectionString);
            }
            this._debugMode = GetSubElementValue<bool>(serverElement, "DebugMode");
            this._readOnly = GetSubElementValue<bool>(serverElement, "ReadOnly");
        }

        /// <summary>
        /// Public copy constructor.
        /// </summary>
        public DatabaseServer(IDatabaseServer template, Uri address)
            : base(template, address)
        {
            // The template's connection string is taken as is, with no substitution.
            this._connectionString = template.ConnectionString;
            this._commandTimeout = template.CommandTimeout;
            this._debugMode = template.DebugMode;
            this._readOnly = template.ReadOnly;
        }

        /// <summary>
        /// Delegates to the four-argument constructor with the template's connection string, so the
        /// environment reaches only the base Server and not the connection string.
        /// </summary>
        public DatabaseServer(IDatabaseServer template, string hostname, IEnvironment environment = null)
            : this(template, hostname, template.ConnectionString, environment)
        {
        }

        /// <summary>
        /// This is the same copy as the Uri variant, but the base receives a hostname and port
        /// instead of a Uri.
        /// </summary>
        public DatabaseServer(IDatabaseServer template, String hostname, int port)
            : base(template, hostname, port)
        {
            this._connectionString = template.ConnectionString;
            this._commandTimeout = template.CommandTimeout;
            this._debugMode = template.DebugMode;
            this._readOnly = template.ReadOnly;
        }

        /// <summary>
        /// Public copy constructor.
        /// </summary>
        public DatabaseServer(IDatabaseServer template, string hostname, string connectionString, IEnvironment environment)
            : base(template, hostname, environment)
        {
            // This is stored without calling Subst even when environment is non-null, so the
            // caller must pass the string already expanded.
            this._connectionString = connectionString;
            this._commandTimeout = template.CommandTimeout;
            this._debugMode = template.DebugMode;
            this._readOnly = template.ReadOnly;
        }
        #endregion // Constructor(s)

        #region IDatabaseServer Methods
        /// <summary>
        /// Database query command execution timeout.
        /// </summary>
        public uint CommandTimeout
        {
            get { return (this._commandTimeout); }
        }

        /// <summary>
        /// Database connection string.
        /// </summary>
        public String ConnectionString
        {
            get { return (this._connectionString); }
        }

        /// <summary>
        /// Debug mode.
        /// </summary>
        public bool DebugMode
        {
            get { return (this._debugMode); }
        }

        /// <summary>
        /// Read only flag.
        /// </summary>
        public bool ReadOnly
        {
            get { return (this._readOnly); }
        }        
        #endregion // IDatabaseServer Methods
    } // DatabaseServer
} // LORVIVIO.Services.Configuration

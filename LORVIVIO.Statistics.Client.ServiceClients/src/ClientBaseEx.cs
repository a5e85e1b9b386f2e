using System;
using LORVIVIO.Statistics.Common.Config;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Windows;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Statistics.Client.ServiceClients
{

    /// <summary>
    /// Extends the behaviour of ClientBase including setting certain parameters on the client for general usage
    /// </summary>
    /// <typeparam name="TChannel">The channel that will be used by the client</typeparam>
    public abstract class ClientBaseEx<TChannel> : ClientBase<TChannel>
        where TChannel : class
    {
        #region Fields
        /// <summary>
        /// When true a message box will be displayed if the endpoint for the service cannot be found.
        /// </summary>
        private bool m_displayMessageBox;

        /// <summary>
        /// Cached server address
        /// </summary>
        private static readonly string c_serverAddress;

        /// <summary>
        /// Cached server address port
        /// </summary>
        private static readonly uint c_serverPort;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="ClientBaseEx{T}"/> class.
        /// </summary>
        public ClientBaseEx()
            : this(false)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ClientBaseEx{T}"/> class.
        /// </summary>
        /// <param name="displayMessageBox">
        /// When true a message box will be displayed if the endpoint for the service cannot be found.
        /// </param>
        public ClientBaseEx(bool displayMessageBox)
        {
            // The endpoint address comes from the client configuration and is rewritten here, so
            // the configured address acts only as a template for the real server.
            string uri = this.Endpoint.Address.Uri.ToString();
            // Every occurrence of the placeholder host is swapped for the cached default server
            // address; if the configured address lacks that host text, it is left unchanged.
            uri = uri.Replace("127.0.0.1", ClientBaseEx<TChannel>.c_serverAddress);
            // This is a plain text replace, so any "8080" anywhere in the address, including the
            // path, is replaced with the configured port, not just the port segment.
            uri = uri.Replace("8080", ClientBaseEx<TChannel>.c_serverPort.ToString());
            // The rewritten string must form a valid absolute URI, or building the EndpointAddress
            // throws here, before the message box flag is stored.
            this.Endpoint.Address = new EndpointAddress(uri);
            // This raises the serializer's object graph limit on every operation of the contract,
            // so large result lists and bundles don't fail on item count.
            foreach (OperationDescription operation in this.Endpoint.Contract.Operations)
            {
                // An operation without a data contract serializer behaviour, such as one using
                // another serializer, is skipped and keeps its default limit.
                DataContractSerializerOperationBehavior contract = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (contract != null)
                {
                    contract.MaxItemsInObjectGraph = Int32.MaxValue;
                }
            }
            // The contract's known types (the reports' results) travel with every operation.
            LORVIVIO.Statistics.Common.Report.ReportKnownTypesBehavior.Apply(this.Endpoint);
            // This is set last, so commands only run on a fully constructed client that has its
            // address and serializer limits already applied.
            m_displayMessageBox = displayMessageBox;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ClientBaseEx{T}"/> class that talks to the
        /// given statistics server instead of the configured default one.
        /// </summary>
        /// <param name="server">
        /// The server whose address and port replace the placeholder host and port of the
        /// configured endpoint.
        /// </param>
        public ClientBaseEx(IServer server)
        {
            string uri = this.Endpoint.Address.Uri.ToString();
            uri = uri.Replace("127.0.0.1", server.Address);
            uri = uri.Replace("8080", server.Port.ToString());
            this.Endpoint.Address = new EndpointAddress(uri);
            foreach (OperationDescription operation in this.Endpoint.Contract.Operations)
            {
                DataContractSerializerOperationBehavior contract =
                    operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (contract != null)
                {
                    contract.MaxItemsInObjectGraph = Int32.MaxValue;
                }
            }
            // The contract's known types (the reports' results) travel with every operation.
            LORVIVIO.Statistics.Common.Report.ReportKnownTypesBehavior.Apply(this.Endpoint);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientBaseEx{TChannel}"/> class that connects to the specified
        /// service endpoint using specified endpoint configuration information the specified remote service endpoint,
        /// and the specified client binding.
        /// </summary>
        /// <param name="binding">
        /// The binding to use for the specified endpoint based on information contained in the configuration file.
        /// </param>
        /// <param name="remoteAddress">
        /// The address of the service the client is connecting to.
        /// </param>
        /// <param name="displayMessageBox">
        /// When true a message box will be displayed if the endpoint for the service cannot be found.
        /// </param>
        public ClientBaseEx(Binding binding, EndpointAddress remoteAddress, bool displayMessageBox)
            : base(binding, remoteAddress)
        {
            // This constructor keeps the given binding and address exactly as passed: no host or
            // port rewrite and no serializer limit change happens on this path.
            m_displayMessageBox = displayMessageBox;
            // The contract's known types (the reports' results) travel with every operation.
            LORVIVIO.Statistics.Common.Report.ReportKnownTypesBehavior.Apply(this.Endpoint);
        }

        /// <summary>
        /// Static constructor
        /// </summary>
        static ClientBaseEx()
        {
            // This runs once per closed generic type, before its first instance, so each service
            // client type reads the configuration once and shares the cached address and port.
            IStatisticsConfig conf = new StatisticsConfig();
            c_serverAddress = conf.DefaultServer.Address;
            c_serverPort = conf.DefaultServer.Port;
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Runs a command, logging and optionally reporting any endpoint not found exceptions before rethrowing them.
        /// </summary>
        /// <param name="command">
        /// The command to execute.
        /// </param>
        protected void ExecuteCommand(Action command)
        {
            // Only EndpointNotFoundException is handled here; every other fault or communication
            // error passes through untouched and is not logged.
            try
            {
                command();
            }
            catch (EndpointNotFoundException)
            {
                string message = "The statistics server is currently down for maintenance.  " +
                    "Please retry your request in a few minutes.";
                // The warning is logged whether or not a message box is shown, so unattended tools
                // still record the outage.
                Log.Log__Warning(message);
                if (m_displayMessageBox)
                {
                    // MessageBox.Show blocks the calling thread until the user dismisses it, so a
                    // background caller stalls here.
                    ShowServerDown(message);
                }
                // A bare throw keeps the original stack trace; callers still have to handle the
                // exception after the user is notified.
                throw;
            }
        }

        /// <summary>
        /// Runs a command, logging and optionally reporting any endpoint not found exceptions before rethrowing them.
        /// </summary>
        /// <typeparam name="T">The type of item that will be returned from the command.</typeparam>
        /// <param name="command">
        /// The command to execute.
        /// </param>
        /// <returns>
        /// The return type of the command.
        /// </returns>
        protected T ExecuteCommand<T>(Func<T> command)
        {
            // This is the same handling as the void overload, but it returns the command's result,
            // which may be null.
            try
            {
                return command();
            }
            catch (EndpointNotFoundException)
            {
                string message = "The statistics server is currently down for maintenance.  " +
                    "Please retry your request in a few minutes.";
                Log.Log__Warning(message);
                if (m_displayMessageBox)
                {
                    ShowServerDown(message);
                }
                // The exception is always rethrown, so no default value is ever returned in place
                // of a result.
                throw;
            }
        }

        /// <summary>
        /// Shows the server-down message in a message box. The box is shown from this method only,
        /// so the WPF assembly is loaded when a box is wanted, not whenever a command runs.
        /// </summary>
        private static void ShowServerDown(string message)
        {
            MessageBox.Show(message, "Statistics Server Down", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
        #endregion // Methods
    } // ClientBaseEx
} // LORVIVIO.Statistics.Client.ServiceClients

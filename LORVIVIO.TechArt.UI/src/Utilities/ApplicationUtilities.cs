using System.ServiceModel;
using System.Windows;
using JetBrains.Annotations;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Configuration;
using LORVIVIO.Editor;
using IConfigProvider = LORVIVIO.Configuration.IConfigProvider;
using LORVIVIO.Editor.Controls;
using LORVIVIO.Editor.Controls.Settings;
using LORVIVIO.TechArt.Data;
using LORVIVIO.TechArt.Data.Generic;
using LORVIVIO.TechArt.Interop.Perforce;
using LORVIVIO.TechArt.UI.Service;

namespace LORVIVIO.TechArt.UI.Utilities
{
    /// <summary>
    /// Utility methods for the <see cref="Application"/> class
    /// </summary>
    [UsedImplicitly]
    public static class ApplicationUtilities
    {
        #region Fields

        /// <summary>
        /// Backing field for the <see cref="Perforce"/> property.
        /// </summary>
        [UsedImplicitly]
        private static PerforceSession _perforce;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the command options for the current application
        /// </summary>
        public static CommandOptions CommandOptions => Current?.CommandOptions;

        /// <summary>
        /// Gets the configuration provider for this application instance
        /// </summary>
        public static IConfigProvider ConfigProvider => Current?.GetService<IConfigProvider>();

        /// <summary>
        /// Gets the application that is currently running
        /// </summary>
        public static RsApplication Current => Application.Current as RsApplication;

        /// <summary>
        /// Gets the log to use for logging messages that are application related, rather
        /// than from a specific module within tools.
        /// </summary>
        public static IUniversalLog Log => Base.Logging.LogFactory.ApplicationLog;

        /// <summary>
        /// Gets the message box service for this application
        /// </summary>
        public static IMessageBoxService MessageBoxService => Current?.GetService<IMessageBoxService>();

        /// <summary>
        /// Gets the Perforce session used.
        /// </summary>
        public static PerforceSession Perforce
            => Current is Application application
                ? application.Perforce
                : _perforce ?? (_perforce = PerforceClient.CreateSession(Log));

        /// <summary>
        /// Gets the Perforce client that can be invoked.
        /// </summary>
        public static PerforceClient PerforceClient
        {
            get
            {
                if (Current is Application application)
                {
                    return application.GetService<PerforceClient>();
                }
                else
                {
                    // Outside an Application, a new client is made on every get. Current being
                    // null throws here.
                    return new PerforceClient(CommandOptions.Config, Current.ProductName);
                }
            }
        }

        /// <summary>
        /// Gets the settings store for the current application. This can be null.
        /// </summary>
        public static ISettingsStore SettingsStore => (Current as Application)?.SettingsStore;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Send message to another tools application for that application to action
        /// </summary>
        /// <param name="destinationProject">
        /// The name of the project to send the data to.
        /// </param>
        /// <param name="message">
        /// The data contract to send to the project.
        /// </param>
        /// <param name="action">
        /// If present, the sent over to the destination application as the operation
        /// they should carry out.
        /// </param>
        /// <returns>
        /// True if message was successfully sent, otherwise False
        /// </returns>
        public static bool SendMessage(string destinationProject, IData message, string action = "")
        {
            try
            {
                // The pipe address is the destination project name, so the receiving application
                // must host its service under exactly that name.
                var channelFactory = new ChannelFactory<IApplicationService>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + destinationProject));
                // The message's runtime type is registered as known on every operation so the
                // serializer can send a derived IData. Otherwise the call fails.
                channelFactory.Endpoint.Contract.Operations.ForEach(x => x.KnownTypes.Add(message.GetType()));
                IApplicationService channel = channelFactory.CreateChannel();
                // If the call is one-way, success only means the message was handed to the pipe,
                // not that it was processed.
                channel.ReceiveMessage(action, message);
                channelFactory.Close();
                return true;
            }
            catch
            {
                // Every failure becomes false, including a missing listener or a null message, and
                // the exception is discarded.
                return false;
            }
        }
        #endregion Methods
    }
}

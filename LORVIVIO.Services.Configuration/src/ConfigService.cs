using LORVIVIO.Base.Logging;

namespace LORVIVIO.Services.Configuration
{

    /// <summary>
    /// Base for services that are built from their server alone (a constructor taking only the
    /// <see cref="IServer"/>); they log to the application log.
    /// </summary>
    public abstract class ConfigService : ServiceModel.ConfigService<IServer>
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="ConfigService"/> class.
        /// </summary>
        /// <param name="server">The server configuration.</param>
        protected ConfigService(IServer server)
            : base(server, LogFactory.ApplicationLog)
        {
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Services.Configuration namespace

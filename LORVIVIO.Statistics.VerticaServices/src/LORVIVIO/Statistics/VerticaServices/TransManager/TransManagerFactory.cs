using LORVIVIO.Statistics.Common.Config;

namespace LORVIVIO.Statistics.VerticaServices.TransManager
{
    /// <summary>
    /// Creates the transaction managers that the services run their commands through.
    /// </summary>
    internal class TransManagerFactory
    {
        #region Properties
        /// <summary>
        /// The one factory.
        /// </summary>
        public static TransManagerFactory Instance { get; } = new TransManagerFactory();
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Creates a manager with its own connection to the server's database. Vertica sessions
        /// make no difference between read-only and read-write work, so both get the same kind.
        /// </summary>
        public ITransManager CreateManager(IVerticaServer server, bool readOnly)
        {
            return new TransManager(server);
        }
        #endregion // Methods
    } // TransManagerFactory
} // LORVIVIO.Statistics.VerticaServices.TransManager

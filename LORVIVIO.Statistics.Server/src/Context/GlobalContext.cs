using System;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Domain.Config;
using LORVIVIO.Statistics.Server.TransManager;
using Thread = System.Threading.Thread;

namespace LORVIVIO.Statistics.Server.Context
{
    public class GlobalContext : IGlobalContext
    {
        /// <summary>
        /// A private static reference to a single instance of this class.
        /// </summary>
        private static IGlobalContext s_instance;

        private static IServer s_server;

        /// <summary>
        /// Returns a reference to the single instance of this class.
        /// </summary>
        public static IGlobalContext Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new GlobalContext();
                }
                return s_instance;
            }
        }

        public IDomainConfig DomainConfig { get; private set; }

        public ITransManagerFactory TransManagerFactory { get; private set; }

        /// <summary>
        /// Initialise private internal members; ensuring that we have a valid instance
        /// of this object.
        /// </summary>
        private GlobalContext()
        {
            // Initialise must run before the first read of Instance. Otherwise this throws,
            // s_instance stays null, and a later read after Initialise builds the instance.
            if (s_server == null)
            {
                throw new ArgumentNullException("Trying to create a GlobalContext object when the class hasn't yet been initialised with the server config object.");
            }
            DomainConfig = new DomainConfig(s_server);

            // The factory is built from DomainConfig, so DomainConfig must be assigned first.
            TransManagerFactory = new TransManagerFactory(DomainConfig);
        }

        /// <summary>
        /// This only affects an instance not yet built. Calling it after the first Instance read
        /// leaves both properties unchanged.
        /// </summary>
        public static void Initialise(IServer server)
        {
            s_server = server;
        }
    }

} // LORVIVIO.Statistics.Server.Context namespace

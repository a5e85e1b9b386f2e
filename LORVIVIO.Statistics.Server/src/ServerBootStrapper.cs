using System;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Server.Context;

namespace LORVIVIO.Statistics.Server
{
    /// <summary>
    /// Readies the server's shared state before its first service runs.
    /// </summary>
    public static class ServerBootStrapper
    {
        #region Member Variables
        private static readonly object s_lock = new object();
        private static bool s_initialised;
        #endregion // Member Variables

        #region Static Methods
        /// <summary>
        /// Hands the server to the global context and installs the object mappings, once unless
        /// forced.
        /// </summary>
        public static void Initialise(IServer server, bool force)
        {
            lock (s_lock)
            {
                if (s_initialised && !force)
                {
                    return;
                }

                GlobalContext.Initialise(server);
                AutoMapperConfiguration.Install();
                s_initialised = true;
            }
        }
        #endregion // Static Methods
    } // ServerBootStrapper
} // LORVIVIO.Statistics.Server namespace

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace LORVIVIO.Configuration.IgnoredConnectionSources
{
    /// <summary>
    /// Represenation of the ignored connection sources config for the project.
    /// </summary>
    internal class IgnoredConnectionSourcesConfig : IIgnoredConnectionSourcesConfig
    {
        #region Fields
        /// <summary>
        /// The list of IP Addresses to ignore connections from keyed by a description of their source
        /// </summary>
        private readonly IDictionary<string, IPAddress> _ignoredConnectionSources;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="IgnoredConnectionSourcesConfig"/> class
        /// </summary>
        /// <param name="ignoredConnectionSources"> A dictionary of ip addresses that should be ignored by description of their source</param>
        public IgnoredConnectionSourcesConfig(IDictionary<string, IPAddress> ignoredConnectionSources)
        {
            // A null dictionary is rejected here so the lookup never has to check for one.
            if (ignoredConnectionSources == null)
            {
                throw new ArgumentNullException("ignoredConnectionSources");
            }

            // The dictionary is kept by reference, not copied, so later changes by the caller show
            // up in lookups.
            _ignoredConnectionSources = ignoredConnectionSources;
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Checks if connections from the specified address should be ignored
        /// </summary>
        /// <param name="address"> The address to check if connections should be ignored from</param>
        /// <returns>True if the specified address is marked as one to ignore connections from, false otherwise</returns>
        public bool ShouldIgnoreConnectionsFrom(IPAddress address)
        {
            // Matches on the address values only; the description keys play no part, so two
            // sources with the same address both count as one match.
            return _ignoredConnectionSources.Values.Contains(address);
        }
        #endregion
    }
} // LORVIVIO.Configuration.IgnoredConnectionSources namespace

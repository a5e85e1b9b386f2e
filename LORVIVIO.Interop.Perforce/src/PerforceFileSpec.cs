using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// Plain file specification holding the client, depot and local paths of one file.
    /// </summary>
    public class PerforceFileSpec : IPerforceFileSpec
    {
        #region Constructor(s)
        /// <summary>
        /// Creates a file spec from its three paths; any of them may be null.
        /// </summary>
        public PerforceFileSpec(String clientPath, String depotPath, String localPath)
        {
            this.ClientPath = clientPath;
            this.DepotPath = depotPath;
            this.LocalPath = localPath;
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Client view path of the file, or null.
        /// </summary>
        public String ClientPath { get; private set; }

        /// <summary>
        /// Depot path of the file, or null.
        /// </summary>
        public String DepotPath { get; private set; }

        /// <summary>
        /// Local path of the file, or null.
        /// </summary>
        public String LocalPath { get; private set; }
        #endregion // Properties

        #region Static Methods
        /// <summary>
        /// Creates one spec per local path, with only the local path set.
        /// </summary>
        /// <param name="localPaths">Local paths of the files.</param>
        public static IList<IPerforceFileSpec> LocalSpecList(IEnumerable<String> localPaths)
        {
            return localPaths.Select(path => (IPerforceFileSpec)new PerforceFileSpec(null, null, path)).ToList();
        }
        #endregion // Static Methods
    }

} // LORVIVIO.Interop.Perforce namespace
